/*
 * Implements the shared behaviour of a 1C label-printer component for TSC printers. Every public
 * method except Dispose, GetLastError and the State getter first resets the last-error state and
 * then lazily initialises the component before doing its work. Failure is reported to the caller
 * as an empty string, null or false, with the State readable through GetLastError or State.
 * Initialisation loads two embedded XML resources, settings and additional actions, validates each
 * against its embedded XSD, deserialises it, and caches both the object and the raw XML.
 * SetParameter edits the current parameters, which Open and DeviceTest turn into
 * ConnectionSettings; Close, GetPrinter and Dispose work on printers the repository already holds.
 * A StateException raised along the way is caught either in Init or in the public method and
 * stored as the current State.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using NLog;
using BraroLin.TSC.Actions;
using BraroLin.TSC.Exceptions;
using BraroLin.TSC.Logging;
using BraroLin.TSC.Printer;
using BraroLin.TSC.Settings;

namespace BraroLin.TSC.Components
{
	/// <summary>
	/// Виртуальная 1С-компонента для печати этикеток на принтерах TSC.
	/// </summary>
	// Не обязательно try-finally в методах Dispose()
	// ReSharper disable once RedundantDefaultClassConstructor.Global : Необходим, т.к. определен явно.
	public abstract class BaseComponent : IDisposable
	{
        #region Nested classes

		/// <summary>
		/// Универсальная информация об 1С-компоненте.
		/// </summary>
		public struct DescriptionInfo
		{
			/// <summary>
			/// Название 1С-компоненты.
			/// </summary>
			public string Name { get; set; }

			/// <summary>
			/// Описание 1С-компоненты.
			/// </summary>
			public string Description { get; set; }

			/// <summary>
			/// Тип 1С-компоненты для сопоставления с драйвером устройства.
			/// Например, "ОплатаБанковскойКартой" или "Сканер штрихкода" и т.п
			/// </summary>
			public string EquipmentType { get; set; }

			/// <summary>
			/// Ревизия интерфейса.
			/// </summary>
			public int InterfaceRevision { get; set; }

			/// <summary>
			/// Одна булевская переменная: true
			/// (true, если компонента - интеграционная)
			/// </summary>
			/// <remarks>
			/// Интеграционные библиотеки - библиотеки, в которых производится начальная инициализация оборудования.
			/// </remarks>
			public bool IsIntegrationLibrary { get; set; }

			/// <summary>
			/// Одна булевская переменная
			/// (false, если для установки драйвера необходимо выполнять установку основного драйвера)
			/// </summary>
			public bool IsMainDriverInstalled { get; set; }

			/// <summary>
			/// Одна строковая переменная: строка, содержащая ссылку для скачивания инсталлера теущей версии драйвера.
			/// </summary>
			public string DownloadURL { get; set; }

			/// <summary>
			/// <see cref="object.ToString"/>
			/// </summary>
			public override string ToString()
			{
				// Doubled braces are escapes in string.Format, so the result is wrapped in literal
				// braces, e.g. DescriptionInfo={Name=..., Description=..., ...}.
				return string.Format("DescriptionInfo={{Name={0}, Description={1}, EquipmentType={2}, InterfaceRevision={3}, IsIntegrationLibrary={4}, IsMainDriverInstalled={5}, DownloadURL={6}}}",
					Name, Description, EquipmentType, InterfaceRevision, IsIntegrationLibrary, IsMainDriverInstalled, DownloadURL);
			}
		}

		/// <summary>
		/// Результат выполнения команды DeviceTest.
		/// См. http://v8.1c.ru/edi/edi_stnd/131/#T3058 .
		/// </summary>
		public class DeviceTestResult
		{
            /// <summary>
			/// Конструктор.
			/// </summary>
			/// <param name="description">Описание устройства (например, модель и версия для оборудования; адреса серверов и название библиотеки для драйвера 1С)</param>
			/// <param name="demoModeIsActivated">Признак демо-режима работы драйвера ("истина", "ложь", пустая строка)</param>
			public DeviceTestResult(string description, string demoModeIsActivated)
			{
				Description = description;
				DemoModeIsActivated = demoModeIsActivated;
			}

			/// <summary>
			/// Описание устройства (например, модель и версия для оборудования; адреса серверов и название библиотеки для драйвера 1С).
			/// </summary>
			public string Description { get; private set; }

			/// <summary>
			/// Признак демо-режима работы драйвера ("истина", "ложь", пустая строка).
			/// </summary>
			public string DemoModeIsActivated { get; private set; }
		}

        #endregion

		#region Fields

		/// <summary>
		/// Set by Dispose(bool) so that repeated Dispose calls close the printers only the first
		/// time.
		/// </summary>
		private bool disposed;
		/// <summary>
		/// Last error of the most recent call; public methods reset it to Ok on entry, so it
		/// describes only the latest operation. Protected so derived components can record their
		/// own errors.
		/// </summary>
		protected State _currentState = State.Ok;
		/// <summary>
		/// Stays null until LabelPrinterRepo is first read; Dispose only closes printers when the
		/// repository has been obtained.
		/// </summary>
		private LabelPrinterRepository _labelPrinterRepository;

		/// <summary>
		/// Becomes true only after both XML resources have loaded, so a failed Init is retried in
		/// full on the next call.
		/// </summary>
		private bool _isInitialized;
		private string _appVersion;
		private Actions.Actions _additionalActions;
		private Settings.Settings _settings;
		/// <summary>
		/// Left empty when the actions file deserialises to no actions, so GetAdditionalActions
		/// then reports none.
		/// </summary>
		private string _additionalActionsXmlString;
		/// <summary>
		/// Raw Settings.xml text; a non-null value also marks that the settings part of Init has
		/// succeeded.
		/// </summary>
		private string _parametersXmlString;

		/// <summary>
		/// Конфигурация (параметры для TSC принтера), которая установлена в данный момент времени.
		/// </summary>
		/// <remarks>
		/// Параметры устанавливаются методом <see cref="SetParameter"/>, сбрасываются к значениям по умолчанию методом <see cref="Init()"/>.
		/// </remarks>
		private Parameters _currentParameters = Singleton<Parameters>.Instance;

		#endregion

		#region Methods (constructors)

		/// <summary>
		/// With only an internal constructor, the abstract class can be derived only inside this
		/// assembly or its friend assemblies.
		/// </summary>
		internal BaseComponent()
		{
		}

		#endregion

		#region Methods (public)

		// Не обязательно try-finally
		// ReSharper disable once RedundantOverload.Global : Метод унаследован и имеет аналогичную сигнатуру, но разную имплементацию.
		/// <summary>
		/// <see cref="IDisposable.Dispose"/>
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// All cleanup has already run with disposing true, so finalization is suppressed.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// <see cref="ApplicationInterfaces.IInitDone.GetVersion"/>
		/// </summary>
		public string GetVersion(string integrationLibVersion)
		{
			// Resetting the error before Init makes any failure the caller sees come from this
			// call. Init catches StateException itself, hence no try block here.
			_currentState = State.Ok;
			if (! Init())
			{
				return string.Empty;
			}

			return string.Format("{0}/{1}", integrationLibVersion, AppVersion);
		}

		/// <summary>
		/// <see cref="ApplicationInterfaces.IInitDone.GetDescription"/>
		/// </summary>
		public DescriptionInfo? GetDescription()
		{
			_currentState = State.Ok;
			if (! Init())
			{
				// The nullable return lets the caller tell a failed initialisation apart from a
				// valid description.
				return null;
			}

			return new DescriptionInfo {Name = "1С-компонента для принтеров этикеток TSC",
										Description = "Данная 1С-компонента позволяет производить печать этикеток на принтерах TSC",
										EquipmentType = "ПринтерЭтикеток",
										InterfaceRevision = 1002,
										IsIntegrationLibrary = true,
										IsMainDriverInstalled = true,
										DownloadURL = "http://labels.example/catalog/593/15672/"};
		}

        /// <summary>
		/// <see cref="ApplicationInterfaces.IInitDone.GetLastError"/>
		/// </summary>
		public State GetLastError()
		{
			// Returns the state left by the last call without resetting it.
			return _currentState;
		}

		/// <summary>
		/// <see cref="ApplicationInterfaces.IInitDone.GetParameters"/>
		/// </summary>
		public string GetParameters()
		{
			try
			{
				_currentState = State.Ok;
				if (!Init())
				{
					return string.Empty;
				}

				// The validated Settings.xml text, returned exactly as read.
				return _parametersXmlString;
			}
			catch (StateException e)
			{
				_currentState = e.State;
				return string.Empty;
			}
		}

		/// <summary>
		/// <see cref="ApplicationInterfaces.IInitDone.SetParameter"/>
		/// </summary>
		public bool SetParameter(string name, object value)
		{
			try
			{
				_currentState = State.Ok;
				if (!Init())
				{
					return _currentState.IsOk;
				}

				ParameterName parameterName;
				// Enum.TryParse ignores case and also accepts numeric strings such as "99".
				// IsDefined therefore rejects numbers that match no member, while "baudrate" is
				// still accepted as BaudRate.
				if (!Enum.TryParse(name, true, out parameterName) ||
					!Enum.IsDefined(typeof(ParameterName), parameterName))
				{
					_currentState = State.GetMethodArgValueInvalidError(string.Format(
						"Параметр 'Name' метода SetParameter имеет неверное значение '{0}'. Доступные значения: {1}.",
						name, string.Join(", ", Enum.GetNames(typeof(ParameterName)))));

					return _currentState.IsOk;
				}

				// Every parameter except PrinterName must arrive as a boxed int exactly; a long or
				// a numeric string fails this check and leaves the parameters unchanged.
				if (parameterName != ParameterName.PrinterName && value.GetType() != typeof(int))
				{
					_currentState = State.GetMethodArgValueInvalidError(string.Format(
					    "Параметр 'Value' метода SetParameter имеет неверный тип '{0}'. Необходимый тип: {1}.",
					    value.GetType(),
					    typeof(int)));

					return _currentState.IsOk;
				}

				// Values are stored without range checks and take effect only on the next Open or
				// DeviceTest that builds ConnectionSettings from them.
				switch (parameterName)
				{
					case ParameterName.PortNumber:
						_currentParameters.PortNumber = (int)value;
						break;
					case ParameterName.BaudRate:
						_currentParameters.BaudRate = (int)value;
						break;
					case ParameterName.Parity:
						_currentParameters.Parity = (int)value;
						break;
					case ParameterName.DataBits:
						_currentParameters.DataBits = (int)value;
						break;
					case ParameterName.StopBits:
						_currentParameters.StopBits = (int)value;
						break;
					case ParameterName.PrinterName:
						_currentParameters.PrinterName = (string)value;
						break;
					default:
						// Reached only for a defined ParameterName member that none of the cases
						// above handle.
						_currentState = State.GetOtherError(string.Format("Неизвестный параметр '{0}' в методе SetParameter.", parameterName));
						return _currentState.IsOk;
				}
			}
			catch (StateException e)
			{
				_currentState = e.State;
			}

			return _currentState.IsOk;
		}

		/// <summary>
		/// <see cref="ApplicationInterfaces.IInitDone.Open"/>
		/// </summary>
		public string Open()
		{
			try
			{
				_currentState = State.Ok;
				if (!Init())
				{
					return string.Empty;
				}

				// The printer is opened with ConnectionSettings built from the current parameters.
				// Its DeviceId is the handle later passed to Close and GetPrinter.
				var printer = LabelPrinterRepo.Open(new ConnectionSettings(_currentParameters));
				return printer.DeviceId;
			}
			catch (StateException e)
			{
				_currentState = e.State;
				return string.Empty;
			}
		}

		/// <summary>
		/// <see cref="ApplicationInterfaces.IInitDone.Close"/>
		/// </summary>
		public bool Close(string deviceID)
		{
			try
			{
				_currentState = State.Ok;
				if (!Init())
				{
					return false;
				}

				// The repository returns null when no printer with this id is open, and that is
				// reported as a not-opened error rather than as success.
				var printer = LabelPrinterRepo.Close(deviceID);
				if (printer == null)
				{
					_currentState = State.GetPrinterIsNotOpenedError(deviceID);
				}
			}
			catch (StateException e)
			{
				_currentState = e.State;
			}

			return _currentState.IsOk;
		}

		/// <summary>
		/// <see cref="ApplicationInterfaces.IInitDone.DeviceTest"/>
		/// </summary>
		public DeviceTestResult DeviceTest()
		{
			try
			{
				_currentState = State.Ok;
				if (!Init())
				{
					return null;
				}

				// Records whether this call opened the printer, so that only a printer opened here
				// is closed again.
				var needClosePrinter = false;
				// A printer already open with the same connection settings is reused and left open
				// afterwards.
				var printer = LabelPrinterRepo.GetByConnectionSettings(new ConnectionSettings(_currentParameters));
				if (printer == null)
				{
					printer = LabelPrinterRepo.Open(new ConnectionSettings(_currentParameters));
					needClosePrinter = true;
				}

				string result;
				try
				{
					result = printer.Test();
				}
				finally
				{
					// The finally block closes a temporary printer even when Test throws; the
					// StateException still reaches the catch below.
					if (needClosePrinter)
					{
						LabelPrinterRepo.Close(printer.DeviceId);
					}
				}

				// The demo-mode flag is passed as an empty string, one of its three allowed
				// values.
				return new DeviceTestResult(result, string.Empty);
			}
			catch (StateException e)
			{
				_currentState = e.State;
				return null;
			}
		}

		/// <summary>
		/// <see cref="ApplicationInterfaces.IInitDone.GetAdditionalActions"/>
		/// </summary>
		public string GetAdditionalActions()
		{
			try
			{
				_currentState = State.Ok;
				if (!Init())
				{
					return string.Empty;
				}

				return _additionalActionsXmlString;
			}
			catch (StateException e)
			{
				_currentState = e.State;
				return string.Empty;
			}
		}

		/// <summary>
		/// <see cref="ApplicationInterfaces.IInitDone.DoAdditionalAction"/>
		/// </summary>
		public bool DoAdditionalAction(string actionName)
		{
			try
			{
				_currentState = State.Ok;
				if (!Init())
				{
					return false;
				}

				// With a null action list no name can match, so every request is reported as an
				// unknown action.
				if (_additionalActions.Action == null)
				{
					_currentState = State.GetUnknownActionError(actionName);
					return _currentState.IsOk;
				}

				// Each action's Name is rendered as text and compared with actionName
				// case-insensitively using the invariant culture; the first match wins.
				var action = _additionalActions.Action.FirstOrDefault(a => string.Compare(a.Name.ToString(), actionName, StringComparison.InvariantCultureIgnoreCase) == 0);
				if (action == null)
				{
					_currentState = State.GetUnknownActionError(actionName);
					return _currentState.IsOk;
				}

				// The matched action's Name, not the caller's spelling, is what gets dispatched.
				ActionDispatcher.Do(action.Name);
			}
			catch (StateException e)
			{
				_currentState = e.State;
			}

			return _currentState.IsOk;
		}

		#endregion

		#region Properties (public)

		/// <summary>
		/// <see cref="ApplicationInterfaces.IInitDone.State"/>
		/// </summary>
		public State State
		{
			get { return _currentState; }
		}

		#endregion

		#region Methods (protected virtual)

		/// <summary>
		/// Освобождение и закрытие всех используемых ресурсов.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Guarded by the disposed flag, so a second call does nothing.
			if (!disposed)
			{
				// With disposing false no managed objects are touched; only an explicit Dispose
				// closes every printer in the repository.
				if (disposing && _labelPrinterRepository != null)
				{
					_labelPrinterRepository.CloseAll();
					_labelPrinterRepository = null;
				}

				disposed = true;
			}
		}

		#endregion

		#region Methods (protected)

		/// <summary>
		/// Инициализирует внутреннее состояние экземпляра компоненты.
		/// требуется только однократно и автоматически при первом обращении к любому методу или свойству.
		/// </summary>
		protected virtual bool Init()
		{
			try
			{
				if (_isInitialized)
				{
					return true;
				}

				// Settings must load first, because SetDefaults reads the deserialised _settings.
				if (!InitParametersXmlString())
				{
					return false;
				}

				// Сбрасываем параметры к значениям по умолчанию из файла Settings.xml.
				_currentParameters.SetDefaults(_settings);

				// The assignment inside the && runs only when the actions load, and it evaluates
				// to true. On a retry after an actions failure, the cached settings are skipped
				// but SetDefaults runs again.
				return InitAdditionalActions() && (_isInitialized = true);
			}
			catch (StateException e)
			{
				_currentState = e.State;
				return false;
			}
		}

		#endregion

		#region Methods (private)

		private bool InitParametersXmlString()
		{
			// Cached text means an earlier call fully succeeded; a failed attempt leaves it null,
			// so the whole load is repeated.
			if (_parametersXmlString != null)
			{
				return true;
			}

			string xmlString;
			var assembly = Assembly.GetExecutingAssembly();
			using (var str = assembly.GetManifestResourceStream("BraroLin.TSC.Settings.Settings.xml"))
			using (var sr = new StreamReader(str))
			{
				xmlString = sr.ReadToEnd();
			}

			var xDocument = XDocument.Parse(xmlString);

			using (var schemaStream = assembly.GetManifestResourceStream("BraroLin.TSC.Settings.Settings.xsd"))
			using (var reader = XmlReader.Create(schemaStream))
			{
				var schemas = new XmlSchemaSet();
				// The schema is added with an empty target namespace, so the document's elements
				// are validated as belonging to no namespace.
				schemas.Add("", reader);

				var validationErrors = new List<ValidationEventArgs>();
				// Passing a handler makes Validate collect errors instead of throwing; false skips
				// adding schema info to the tree.
				xDocument.Validate(schemas, (o, e) => validationErrors.Add(e), false);
				if (validationErrors.Count > 0)
				{
					var validationErrorNum = 1;
					// The message is built inside a lambda and composed only when the logger
					// evaluates it. Errors are numbered from 1 and joined by new lines, e.g. two
					// errors give "InitParametersXmlString: ValidationError1=..." followed by
					// "InitParametersXmlString: ValidationError2=...".
					Singleton<LoggingService>.Instance.Log
						.Error(() => validationErrors
							.Select(e => e.Exception.ToString())
							.Aggregate(string.Empty, (workingSentence, next) => workingSentence +
								(string.IsNullOrEmpty(workingSentence) ? string.Empty : Environment.NewLine) + "InitParametersXmlString: ValidationError" + (validationErrorNum++) + "=" + next));

					_currentState = State.GetOtherError("Ошибка инициализации списка параметров.");
					return false;
				}
			}

			Exception deserializeException;
			Settings.Settings settings;
			// Deserialize reports failure through its return value and the out exception instead
			// of throwing.
			if (Settings.Settings.Deserialize(xmlString, out settings, out deserializeException))
			{
				_settings = settings;
				// The text is cached only after both validation and deserialisation have
				// succeeded.
				_parametersXmlString = xmlString;

				return true;
			}

			var exceptions = new List<Exception>();
			// Walks the InnerException chain from the outer exception inward, so each level is
			// logged under its own number.
			for (var ex = deserializeException; ex != null; ex = ex.InnerException)
			{
				exceptions.Add(ex);
			}
			var deserializeExceptionNum = 1;
			Singleton<LoggingService>.Instance.Log
				.Error(() => exceptions
					.Select(ex => ex.ToString())
					.Aggregate(string.Empty, (workingSentence, next) => workingSentence + (string.IsNullOrEmpty(workingSentence) ? string.Empty : Environment.NewLine) + "InitParametersXmlString: DeserializeException" + (deserializeExceptionNum++) + "=" + next));

			_currentState = State.GetOtherError("Ошибка инициализации списка параметров.");
			return false;
		}

		private bool InitAdditionalActions()
		{
			// Same caching rule as the settings: a non-null object means an earlier load
			// succeeded.
			if (_additionalActions != null)
			{
				return true;
			}

			string xmlString;
			var assembly = Assembly.GetExecutingAssembly();
			using (var str = assembly.GetManifestResourceStream("BraroLin.TSC.Actions.Actions.xml"))
			using (var sr = new StreamReader(str))
			{
				xmlString = sr.ReadToEnd();
			}

			var xDocument = XDocument.Parse(xmlString);

			using (var schemaStream = assembly.GetManifestResourceStream("BraroLin.TSC.Actions.Actions.xsd"))
			using (var reader = XmlReader.Create(schemaStream))
			{
				var schemas = new XmlSchemaSet();
				schemas.Add("", reader);

				var validationErrors = new List<ValidationEventArgs>();
				// Errors are collected here the same way as for the settings schema, so one bad
				// element does not throw.
				xDocument.Validate(schemas, (o, e) => validationErrors.Add(e), false);
				if (validationErrors.Count > 0)
				{
					var validationErrorNum = 1;
					Singleton<LoggingService>.Instance.Log
						.Error(() => validationErrors
							.Select(e => e.Exception.ToString())
							.Aggregate(string.Empty, (workingSentence, next) => workingSentence +
								(string.IsNullOrEmpty(workingSentence) ? string.Empty : Environment.NewLine) + "InitAdditionalActions: ValidationError" + (validationErrorNum++) + "=" + next));
					_currentState = State.GetOtherError("Ошибка инициализации дополнительных действий.");

					return false;
				}
			}

			Exception deserializeException;
			Actions.Actions actions;
			if (Actions.Actions.Deserialize(xmlString, out actions, out deserializeException))
			{
				_additionalActions = actions;
				// When the list is null or empty the cached string is empty instead of the XML, so
				// callers see that no additional actions exist.
				_additionalActionsXmlString = (_additionalActions.Action != null && _additionalActions.Action.Count > 0) ? xmlString : string.Empty;

				return true;
			}

			var exceptions = new List<Exception>();
			// Collects the outer exception first, then each inner one, for numbered logging below.
			for (var ex = deserializeException; ex != null; ex = ex.InnerException)
			{
				exceptions.Add(ex);
			}
			var deserializeExceptionNum = 1;
			Singleton<LoggingService>.Instance.Log
				.Error(() => exceptions
					.Select(ex => ex.ToString())
					.Aggregate(string.Empty, (workingSentence, next) => workingSentence +
						(string.IsNullOrEmpty(workingSentence) ? string.Empty : Environment.NewLine) + "InitAdditionalActions: DeserializeExceptionMessage" + (deserializeExceptionNum++) + "=" + next));

			_currentState = State.GetOtherError("Ошибка инициализации дополнительных действий.");

			return false;
		}

		#endregion

		#region Properties (private)

		private LabelPrinterRepository LabelPrinterRepo
		{
			// Fetched from Singleton<LabelPrinterRepository>.Instance on first use and cached.
			// After Dispose clears the field, a later access fetches it again.
			get { return _labelPrinterRepository ?? (_labelPrinterRepository = Singleton<LabelPrinterRepository>.Instance); }
		}

		private string AppVersion
		{
			get
			{
				if (string.IsNullOrEmpty(_appVersion))
				{
					_appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				}
				return _appVersion;
			}
		}

		#endregion

		#region Methods (protected internal)

		/// <summary>
		/// Возвращает принтер с указанными id.
		/// </summary>
		/// <exception cref="BraroLin.TSC.Exceptions.StateException">Принтер не инициализирован.</exception>
		protected internal ILabelPrinter GetPrinter(string deviceId)
		{
			// Unlike the public methods, this throws instead of setting the state. Callers must
			// catch StateException or let it reach a public method's catch block.
			var printer = LabelPrinterRepo.Get(deviceId);
			if (printer == null)
			{
				throw State.GetPrinterIsNotOpenedError(deviceId).ToException();
			}

			return printer;
		}

		#endregion
	}
}
