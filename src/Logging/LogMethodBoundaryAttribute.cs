/*
 * PostSharp aspect that logs entry, exit and exceptions of a decorated method to the shared
 * LoggingService logger, at a level chosen by name. OnException logs the exception and stores it
 * in MethodExecutionTag. OnExit then reads that tag to report either an abnormal finish or the
 * return value. Logged exceptions are marked in their Data dictionary so enclosing methods with
 * the same aspect skip them.
 */
using System;
using System.Text;
using NLog;
using PostSharp.Aspects;

namespace BraroLin.TSC.Logging
{
    /// <summary>
    /// Атрибут для логирования времени и этапов выполнения метода
    /// </summary>
    [Serializable]
    public class LogMethodBoundaryAttribute : OnMethodBoundaryAspect
    {
        /// <summary>
        /// The level defaults to Debug and is parsed by LogLevel.FromString on every call rather
        /// than once here.
        /// </summary>
        public LogMethodBoundaryAttribute()
        {
            LogLevelString = "Debug";
        }

        /// <summary>
        /// Уровень логирования:	Trace,	Debug,	Info,	Warn,	Error,	Fatal
        /// </summary>         
        public string LogLevelString { get; set; }

        /// <summary>
        /// Метод, вызываемый при входе в метод
        /// </summary>
        /// <param name="args">Параметры метода</param>
        public sealed override void OnEntry(MethodExecutionArgs args)
        {
            // The message is built only when the logger has this level enabled, so a disabled
            // level costs just the IsEnabled check.
            if (Singleton<LoggingService>.Instance.Log.IsEnabled(LogLevel.FromString(LogLevelString)))
            {
                var sb = new StringBuilder();
                sb.Append(">>> Вызван метод " + args.Method.DeclaringType.Name + "." + args.Method.Name + "...");
                // A parameterless method logs only the header line.
                var arguments = args.Arguments.ToArray();
                if (arguments != null && arguments.Length > 0)
                {
                    sb.AppendLine();
                    sb.Append("Параметры метода: ");
                    for (int i = 0; i < arguments.Length; i++)
                    {
                        // Arguments are paired with GetParameters() by position.
                        var parameterInfo = args.Method.GetParameters()[i];
                        sb.AppendLine();
                        if (
                            (arguments[i] == null))
                        {
                            // A null argument prints as its declared type and name, e.g. '\tString
                            // name = <null>'.
                            sb.Append(String.Format("\t{0} = <null>", parameterInfo.ParameterType.Name + " " +
                                                                      parameterInfo.Name));
                        }
                        else
                        {
                            // Strings are quoted so empty or whitespace values stay visible, e.g.
                            // String name = 'abc'. Other values are formatted with their ToString.
                            sb.Append(String.Format("\t{0} = {1}",
                                                    parameterInfo.ParameterType.Name + " " + parameterInfo.Name,
                                                    ((arguments[i] is string)
                                                         ? "'" + arguments[i] + "'"
                                                         : arguments[i])));
                        }
                    }
                }
                var loggingEvent = new LogEventInfo(LogLevel.FromString(LogLevelString), Singleton<LoggingService>.Instance.Log.Name, sb.ToString());
                Singleton<LoggingService>.Instance.Log.Log(loggingEvent);
            }
            base.OnEntry(args);
        }

        /// <summary>
        /// Ведет запись в лог при выходе из метода
        /// </summary>
        /// <param name="args">Параметры метода</param>
        public sealed override void OnExit(MethodExecutionArgs args)
        {
            //только в случае, если требуемый уровень логирования задан в настройках
            if (Singleton<LoggingService>.Instance.Log.IsEnabled(LogLevel.FromString(LogLevelString)))
            {
                string returnValue;
                // A null return value prints a fixed placeholder instead of a value.
                if (args.ReturnValue == null)
                    returnValue = "отсутствует";
                else
                {
                    returnValue = args.ReturnValue.ToString();
                    // Arrays get their length appended because Array.ToString gives only the type
                    // name, e.g. 'System.Int32[] (Length = 3)'.
                    if (args.ReturnValue.GetType().IsArray)
                        returnValue += " (Length = " + ((Array)args.ReturnValue).Length + ")";
                }

                // OnExit also runs after an exception. The tag set in OnException switches the
                // text to the abnormal-finish form.
                var loggingEvent = new LogEventInfo(LogLevel.FromString(LogLevelString),
                                                    Singleton<LoggingService>.Instance.Log.Name,
                                                    String.Format("<<< Метод {0}.{1} завершен{2}",
                                                        args.Method.DeclaringType.Name,
                                                        args.Method.Name,
                                                        args.MethodExecutionTag is Exception
                                                            ? " аварийно."
                                                            : ". Возвращаемое значение: " + returnValue
                                                        )
                                                    );
                Singleton<LoggingService>.Instance.Log.Log(loggingEvent);
            }
            base.OnExit(args);
        }

        /// <summary>
        /// Ведет запись в лог при выбросе исключения из метода
        /// </summary>
        /// <param name="args">Параметры метода</param>
        public sealed override void OnException(MethodExecutionArgs args)
        {
            // The tag is set before the checks, so OnExit reports the abnormal finish even if this
            // level is disabled or the exception was already logged.
            args.MethodExecutionTag = args.Exception;
            // An exception already marked with WasLoggedKey, e.g. by an inner method with this
            // aspect, is not logged again as it propagates.
            if (!args.Exception.Data.Contains(Exceptions.Utils.WasLoggedKey) && Singleton<LoggingService>.Instance.Log.IsEnabled(LogLevel.FromString(LogLevelString)))
            {
                var info = new LogEventInfo(LogLevel.FromString(LogLevelString), Singleton<LoggingService>.Instance.Log.Name, System.Globalization.CultureInfo.CurrentCulture,
                    "!!! Метод {0}.{1} выбросил исключение.", new object[] { args.Method.DeclaringType.Name, args.Method.Name }, args.Exception);
                Singleton<LoggingService>.Instance.Log.Log(info);
                // The mark is added only after logging, and the Contains check keeps Data.Add from
                // meeting a duplicate key.
                args.Exception.Data.Add(Exceptions.Utils.WasLoggedKey, true);
            }
            base.OnException(args);
        }
    }
}
