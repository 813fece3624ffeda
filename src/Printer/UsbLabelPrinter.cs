/*
 * Drives a label printer through native port functions. The constructor opens the port.
 * PrintLabels validates and deserializes an XML label table, turns it into TSPL through a label
 * template and writes it to the port. A multi-call job shares one template: First builds it from
 * the table's Formatting section and stores it, Regular reuses it, and Last reuses it and then
 * clears it. Last builds a one-off template when no First came before. Close and Dispose release
 * the port once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using BraroLin.TSC.Logging;
using BraroLin.TSC.Printer.Labels;
using BraroLin.TSC.Printer.Labels.Templates;
using BraroLin.TSC.Printer.TSPL;

namespace BraroLin.TSC.Printer
{
    /// <summary>
    /// Класс, содержащий операции над принтером этикеток через DLL-библиотеку от производителя
    /// </summary>
    public class UsbLabelPrinter : ILabelPrinter, IDisposable
    {
	    /// <summary>
	    /// Set by Dispose(bool), so repeated Close or Dispose calls close the port only once.
	    /// </summary>
	    private bool disposed;

        /// <summary>
        /// Параметры коммуникации
        /// </summary>
        private ConnectionSettings _connectionSettings;
        
        /// <summary>
        /// Инициализирована ли коммуникация
        /// </summary>
        private bool _commInitialized = false;

	    /// <summary>
	    /// Устройство вывода, связанное с принтером
	    /// </summary>
	    private string _deviceId;

		/// <summary>
		/// XSD для валидации ТСД
		/// </summary>
		private static XmlSchemaSet _labelsPackageSchemaSet;

		/// <summary>
		/// Шаблон совокупности этикеток, полностью сформированный. Может быть null до первого вывода.
		/// </summary>
		private LabelTemplate _currentLabelTemplate;

	    /// <summary>
        /// Создает подключение к принтеру с заданными параметрами коммуникации
        /// </summary>
        public UsbLabelPrinter(ConnectionSettings connectionSettings)
        {
            _connectionSettings = connectionSettings;
            // The primary init derives the device id, closes the port, then opens it. Any failure
            // is raised as a communication error that wraps the cause.
            InitCommunication(true);
        }

		void ILabelPrinter.Initialize()
		{
		    
		}

		void ILabelPrinter.PrintLabels(string labelsTable, LabelsPackageStatus packageStatus)
		{
			// Printer info is read on every call, and its Dpi is used both to build the template
			// and to generate the TSPL.
			var sysInfo = GetSysInfo();
			var labelsPackage = GetLabelsPackage(labelsTable);
			var formatting = labelsPackage.GetFormatting();
			// Holds a template built during this call only.
			LabelTemplate currentLabelTemplate = null;

			switch (packageStatus)
			{
				case LabelsPackageStatus.First:
					// A second First without a Last in between is rejected, because the stored
					// template is still set.
					if (_currentLabelTemplate != null)
						throw State.GetMethodArgValueInvalidError("Метод уже был вызван со статусом пакета 'First'.").ToException();
					
					if (formatting == null)
						throw State.GetFormattingInvalidError("При вызове метода со статусом пакета 'First' в таблице этикеток должна присутствовать секция описания форматирования шаблона этикетки (Formatting)").ToException();

					currentLabelTemplate = LabelTemplate.Create(sysInfo.Dpi, null, formatting);
					break;
				case LabelsPackageStatus.Regular:
					if (_currentLabelTemplate == null)
						throw State.GetMethodArgValueInvalidError("Метод ещё не был вызван cо статусом пакета 'First'").ToException();

					// Regular calls and a closing Last carry only labels, because the First call
					// fixed the formatting.
					if (formatting != null)
						throw State.GetFormattingInvalidError(
							"При вызове метода со статусом пакета 'Regular' в таблице этикеток не может присутствовать секция описания форматирования шаблона этикетки (Formatting)").
							ToException();

					break;
				case LabelsPackageStatus.Last:
					// Last with no stored template is a single-call job, so it needs its own
					// Formatting and builds a template just for this call.
					if (_currentLabelTemplate == null)
					{
						if (formatting == null)
							throw State.GetFormattingInvalidError("При единственном вызове метода со статусом пакета 'Last' в таблице этикеток должна присутствовать секция описания форматирования шаблона этикетки (Formatting)").ToException();

						currentLabelTemplate = LabelTemplate.Create(sysInfo.Dpi, null, formatting);
					}
					else
					{
						if (formatting != null)
							throw State.GetFormattingInvalidError(
								"При завершающем вызове метода со статусом пакета 'Last' в таблице этикеток не может присутствовать секция описания форматирования шаблона этикетки (Formatting)").
								ToException();
					}
					break;
				default:
					throw State.GetMethodArgValueInvalidError("Неизвестный статус пакета " + packageStatus).ToException();
			}

			// The stored template wins, otherwise the one built in this call is used. E.g. First:
			// the stored one is null, so the local one is used. Regular: the stored one is used.
			var tspl = (_currentLabelTemplate??currentLabelTemplate).GetLabelsTspl(sysInfo.Dpi, labelsPackage.GetLabels());
			Print(tspl);

			// The template is stored only after Print returns, so if printing throws on a First
			// call, a later First call is still accepted.
			if (packageStatus == LabelsPackageStatus.First)
				_currentLabelTemplate = currentLabelTemplate;

			// Clearing also happens only after Print returns, and it lets the next job start with
			// First.
			if (packageStatus == LabelsPackageStatus.Last)
				_currentLabelTemplate = null;
		}

		string ILabelPrinter.Test()
		{
			var sysInfo = GetSysInfo();
			return string.Format("Тест выполнен успешно на принтере {0} с прошивкой версии {1}.", sysInfo.Model, sysInfo.FwVersion);
		}

		void ILabelPrinter.Close()
		{
		    Close();
		}

		/// <summary>
		/// Закрытие соединения с принтером
		/// </summary>
		public void Close()
		{
		    // Close, Dispose and ILabelPrinter.Close all end here. Dispose(true) closes the port,
		    // and SuppressFinalize follows the standard dispose pattern.
		    Dispose(true);
		    GC.SuppressFinalize(this);
		}

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public void Dispose()
        {
            Close();
        }

		string ILabelPrinter.DeviceId
		{
			get { return _deviceId; }
		}

		int ILabelPrinter.PortNumber
		{
			get { return _connectionSettings.PortNumber; }
		}

		/// <summary>
		/// Инициализация коммуникации
		/// </summary>
		private void InitCommunication(bool primaryInit)
		{
			try
			{
				// Only the primary call derives the device id and closes the port first, so
				// OpenPort starts from a closed port.
				if (primaryInit)
				{
					_deviceId = GetDeviceId(_connectionSettings.PrinterName);
					CloseCommunication();
				}

				NativeMethods.OpenPort(_connectionSettings.PrinterName);
			}
			catch (Exception ex)
			{
				// Any failure here, including GetDeviceId on a null printer name, becomes a
				// communication error and leaves _commInitialized as it was.
				throw State.GetCommunicationError("Ошибка открытия порта").ToException(ex);
			}
			_commInitialized = true;
		}

		/// <summary>
		/// Узнает по имени драйвера устройства ID, с которым связываются шаблоны
		/// </summary>
		private static string GetDeviceId(string printerName)
		{
			// Spaces become underscores, e.g. 'Label Printer 1' gives 'Device@Label_Printer_1'.
			return "Device@" + printerName.Replace(' ', '_');
		}

		/// <summary>
		/// Поместить в порт принтера массив байт для отправки на выполнение
		/// </summary>
		private void WriteComm (string data)
		{
			// A zero byte is appended to the text before encoding with TsplHelper.Encoding.
			var comBuffer = TsplHelper.Encoding.GetBytes(data + '\0');
			// Data is sent in chunks of at most 65000 bytes, e.g. 150000 bytes go out as 65000,
			// 65000 and 20000.
			const int comBufferMaxLength = 65000;
			var ptr = 0;
			while (comBuffer.Length - ptr > 0)
			{
				var len = comBuffer.Length - ptr;
				var curBuf = new byte[len > comBufferMaxLength ? comBufferMaxLength : len];
				Array.Copy(comBuffer, ptr, curBuf, 0, curBuf.Length);
				NativeMethods.SendBinaryData(curBuf, curBuf.Length);
				ptr += curBuf.Length;
			}
			// Each write ends by closing the port, reopening it and clearing its buffer.
			NativeMethods.ClosePort();
			NativeMethods.OpenPort(_connectionSettings.PrinterName);
			NativeMethods.ClearBuffer();
		}

		/// <summary>
		/// Выполняет команду Reset (сброс) принтера
		/// </summary>
		private void Reset ()
		{
			WriteComm('\x1b' + "!R");
		}

		/// <summary>
		/// Возвращает ошибку для статуса, когда он не равен Status_Ok, и равен PRINTERADVANCEDSTATUS_Ok, но и не равен PRINTERADVANCEDSTATUS_WithMsg
		/// </summary>
		private string GetErrorMessagePrinterAdvancedStatus (byte[] answer, PrinterAdvancedStatusPacketByte advStatus, int index)
		{
			// Answer bytes are listed as hex, e.g. {0x01, 0xAF} gives '0x01, 0xAF'. The index must
			// lie within the answer, or the indexer throws.
			return string.Format(
				"Ошибка получения статуса принтера {0} (answer=[{1}], answer[{2}]=0x{3:X2})",
				advStatus,
				answer.Aggregate(string.Empty, (workingSentence, next) => workingSentence + (string.IsNullOrEmpty(workingSentence) ? string.Empty : ", ") + "0x" + next.ToString("X2")),
				index,
				answer[index]
				);
		}

		/// <summary>
		/// Возвращает ошибку для статуса, когда он не равен Status_Ok, и не равен PRINTERADVANCEDSTATUS_Ok, и равен PRINTERADVANCEDSTATUS_WithMsg
		/// </summary>
		private string GetErrorMessagePrinterAdvancedStatusMessage (byte[] answer, string answerType, int index)
		{
			return string.Format(
				"Ошибка получения статуса принтера {0} (answer=[{1}], answer[{2}]=0x{3:X2})",
				answerType,
				answer.Aggregate(string.Empty, (workingSentence, next) => workingSentence + (string.IsNullOrEmpty(workingSentence) ? string.Empty : ", ") + "0x" + next.ToString("X2")),
				index,
				answer[index]
				);
		}

		/// <summary>
		/// Возвращает ошибку для статуса, когда он не равен Status_Ok, и не равен PRINTERADVANCEDSTATUS_Ok, и не равен PRINTERADVANCEDSTATUS_WithMsg, и равен MASK_ErrorOnDevice
		/// </summary>
		private string GetErrorMessagePrinterAdvancedStatusErrorByte(byte[] answer, int index)
		{
			// Also shows the byte with bit 0x40 cleared, e.g. 0x45 gives 05.
			return string.Format(
				"Ошибка получения статуса принтера ErrorByte{0} (answer=[{1}], answer[{0}]=0x{2:X2}, answer[{0}] & (~0x40)={3:X2})",
				index,
				answer.Aggregate(string.Empty, (workingSentence, next) => workingSentence + (string.IsNullOrEmpty(workingSentence) ? string.Empty : ", ") + "0x" + next.ToString("X2")),
				answer[index],
				answer[index] & (~0x40)
				);
		}


		/// <summary>
		/// Возвращает информацию о принтера в объекте типа SysInfo
		/// </summary>
		private SysInfo GetSysInfo ()
		{
			return new SysInfo ()
			{
				Dpi = UInt16.Parse(Marshal.PtrToStringAnsi(NativeMethods.UsbPrinterDpi())),
				SerialNumber = Marshal.PtrToStringAnsi(NativeMethods.UsbPrinterSerial()),
				Model = Marshal.PtrToStringAnsi(NativeMethods.UsbPrinterName()),
				FwVersion = ""
			};
		}

		/// <summary>
		/// Освобождение коммуникации
		/// </summary>
		private void CloseCommunication()
		{
			NativeMethods.ClosePort();
			_commInitialized = false;
		}
    #region Вспомогательные

		/// <summary>
		/// Десериализация таблицы этикеток
		/// </summary>
		private static Labels.Data GetLabelsPackage(string labelsTable)
		{
			// The schema is loaded once. The table must then parse, validate and deserialize in
			// that order, and each step throws an XML-invalid error on failure.
			InitSchema();
			ValidateXml(labelsTable);

			return DeserializeLabelsPackage(labelsTable);
		}

		/// <summary>
		/// Инициализация схемы валидации XML при необходимости
		/// </summary>
		private static void InitSchema()
		{
			// The schema comes from an embedded resource and is cached in a static field shared by
			// every printer instance.
			if (_labelsPackageSchemaSet == null)
			{
				const string xsdResourceName = "BraroLin.TSC.Printer.Labels.LabelsPackage.xsd";
				var executingAssembly = Assembly.GetExecutingAssembly();
				using (var xsdStream = executingAssembly.GetManifestResourceStream(xsdResourceName))
				{
					using (var schemaReader = XmlReader.Create(xsdStream))
					{
						_labelsPackageSchemaSet = new XmlSchemaSet();
						_labelsPackageSchemaSet.Add(string.Empty, schemaReader);
					}
				}
			}
		}

		/// <summary>
		/// Проверка ТСД на валидность XML
		/// </summary>
		private static void ValidateXml(string labelsTable)
		{
			XDocument xDoc = null;
			try
			{
				xDoc = XDocument.Parse(labelsTable);
			}
			catch (System.Xml.XmlException xmlEx)
			{
				// The parser's exception is logged but not attached to the error that is thrown.
				LoggingService.Instance.Log.Error("Ошибка формата таблицы этикеток при парсинге: ", xmlEx);
				throw State.GetXmlInvalidError("Ошибка формата таблицы этикеток").ToException();
			}
			ValidationEventArgs validationError = null;
			// With a handler, warnings reach it as well as errors. Only the last reported problem
			// is kept and logged, and any problem fails the check.
			xDoc.Validate(_labelsPackageSchemaSet, (o, e) =>
				{
					validationError = e;
				});

			if (validationError != null)
			{
				LoggingService.Instance.Log.Error("Ошибка формата таблицы этикеток при валидации: " + validationError.Message);
				throw State.GetXmlInvalidError("Ошибка формата таблицы этикеток").ToException();
			}
		}

		/// <summary>
		/// Десериализация ТСД
		/// </summary>
		private static Labels.Data DeserializeLabelsPackage(string labelsTable)
		{
			Exception exception;
			Labels.Data labelsPackage;
			if (!Labels.Data.Deserialize(labelsTable, out labelsPackage, out exception))
			{
				var allExceptions = new List<Exception>();
				// Walks the InnerException chain so that the message from every level is logged.
				for (var ex = exception; ex != null; ex = ex.InnerException)
				{
					allExceptions.Add(ex);
				}

				var deserializeExceptionNum = 1;
				// Messages are numbered and joined by newlines, e.g.
				// 'DeserializeExceptionMessage1=...' then 'DeserializeExceptionMessage2=...'.
				LoggingService.Instance.Log.Error("Ошибка десериализации таблицы этикеток: " + allExceptions.Select(ex=>ex.Message).Aggregate(string.Empty, (workingSentence, next) => workingSentence + (string.IsNullOrEmpty(workingSentence) ? string.Empty : Environment.NewLine) + string.Format("DeserializeExceptionMessage{0}=", deserializeExceptionNum++) + next));
				throw State.GetXmlInvalidError("Ошибка формата таблицы этикеток").ToException();
			}

			return labelsPackage.ProcessNestedMembers();
		}

		/// <summary>
		/// Отсылка на печать сгенерированного TSPL-кода
		/// </summary>
		private void Print(string tsplCode)
		{
			WriteComm(tsplCode);
		}

		protected virtual void Dispose(bool disposing)
		{
		    // The flag makes disposal run once, and the port is closed only when disposing is
		    // true, as it is from Close.
		    if(!disposed)
		    {
		        if(disposing)
		        {
					CloseCommunication();
		        }

		        disposed = true;
		    }
		}

		#endregion
	}
}
