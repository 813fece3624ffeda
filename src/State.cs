/*
 * Describes an operation's outcome as an error code plus a readable description. Factory methods
 * pair each code with its message: some use fixed text, others take text from the caller.
 * ToException wraps a state in a StateException so it can be thrown through the call chain. A
 * catch block then reads exc.State back, as LabelPrinterComponent does.
 */
using System;
using BraroLin.TSC.Exceptions;

namespace BraroLin.TSC
{
    public class State
    {
        #region Фабричные методы

        public static State GetOtherError(string message)
        {
            return new State(ErrorCode.Others, message);
        }

        public static State GetUnknownError()
        {
            return new State(ErrorCode.Unknown, "Неизвестная ошибка. Подробности в логе.");
        }

        /// <summary>
        /// Callers supply the whole message here, which is stored unchanged.
        /// </summary>
        public static State GetCommunicationError(string message)
        {
            return new State(ErrorCode.CommunicationError, message);
        }

        public static State GetWrongAnswerError()
        {
            return new State(ErrorCode.WrongAnswer, "Неверный ответ от принтера.");
        }

        public static State GetMethodArgValueInvalidError(string message)
        {
            return new State(ErrorCode.MethodArgValueInvalid, message);
        }

        public static State GetXmlInvalidError(string message)
        {
            return new State(ErrorCode.XmlInvalid, message);
        }

        public static State GetFormattingInvalidError(string message)
        {
            return new State(ErrorCode.FormattingInvalid, message);
        }

        public static State GetImageInvalidError(string message)
        {
            return new State(ErrorCode.ImageInvalid, message);
        }

        public static State GetLabelInvalidError(string message)
        {
            return new State(ErrorCode.LabelInvalid, message);
        }

        /// <summary>
        /// The device identifier is inserted into the message so the caller can tell which printer
        /// was not opened.
        /// </summary>
        public static State GetPrinterIsNotOpenedError(string deviceId)
        {
            return new State(ErrorCode.PrinterIsNotOpened, string.Format("Принтер '{0}' не был подключен методом Open", deviceId));
        }

        public static State GetUnknownActionError(string actionName)
        {
            return new State(ErrorCode.UnknownAction, string.Format("Неизвестное действие '{0}'", actionName));
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Both properties have private setters, so a state keeps its code and description after
        /// construction.
        /// </summary>
        public ErrorCode ErrorCode { get; private set; }
        public string ErrorDescription { get; private set; }
        /// <summary>
        /// IsOk ignores the description and checks only the error code.
        /// </summary>
        public bool IsOk { get { return ErrorCode == ErrorCode.Ok; } }        

        #endregion

        #region Конструкторы и методы

        public State(ErrorCode errorCode, String errorDescription)
        {
            ErrorCode = errorCode;
            ErrorDescription = errorDescription;
        }

        public StateException ToException()
        {
            return new StateException(this);
        }

        /// <summary>
        /// The state's description becomes the exception message, so Message and
        /// State.ErrorDescription hold the same text.
        /// </summary>
        public StateException ToException(Exception innerException)
        {
            return new StateException(this, ErrorDescription, innerException);
        }

        public override string ToString()
        {
            // The format prints the enum name and then its numeric value. The doubled braces are
            // written out as literal braces.
            return String.Format("State = {{ErrorCode = {0}/{0:D}, ErrorDescription = '{1}'}}", ErrorCode, ErrorDescription);
        }

        #endregion

        #region Константы

        /// <summary>
        /// This shared instance has an empty description, and the component resets its current
        /// state to it at the start of each call.
        /// </summary>
        public static State Ok = new State(ErrorCode.Ok, string.Empty);

        #endregion
    }
}
