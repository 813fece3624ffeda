using System;
using System.Collections.Generic;
using System.Linq;
using BraroLin.TSC.Logging;
using PostSharp.Aspects;

namespace BraroLin.TSC.Components.WrappersFor1C
{
	/// <summary>
	/// Родительский класс прослоек для оборудования.
	/// </summary>
	/// <typeparam name="TComponent">Тип класса оборудования.</typeparam>
	public abstract class BaseComponentWrapperFor1C<TComponent> : IDisposable
		where TComponent: BaseComponent, new()
	{
		#region Поля и методы класса, которые не реагируют на исключения

		/// <summary>
		/// Класс результата, возвращаемого из внутренних методов класса.
		/// </summary>
		/// <remarks>
		/// Вынужденная мера для хранения результата COM-метода (<see langword="true" /> - если 
		/// метод выполнен функционирующим в штатном режиме внутреннего класса; 
		/// <see langword="false" /> - в противном случае), а также значений выходных параметров метода.
		/// </remarks>
		internal class MethodResult
		{
			/// <summary>
			/// Holds the value placed first in the array passed back to the host.
			/// </summary>
			private Object _returnValue;
			private List<Object> _outputParams = new List<Object>();

			/// <summary>
			/// Конструктор класса результата.
			/// </summary>
			/// <param name="returnValue">Результат метода.</param>
			public MethodResult(object returnValue)
			{
				_returnValue = returnValue;
			}

			/// <summary>
			/// Добавить в результат выходной параметр метода.
			/// </summary>
			/// <param name="outputParam">Выходной параметр.</param>
			/// <returns>Результат.</returns>
			public MethodResult AddOutputParam(Object outputParam)
			{
				_outputParams.Add(outputParam);
				return this;
			}

			/// <summary>
			/// Получить результат метода в виде последовательности, состоящей из самого результата
			/// и последующих выходных параметров метода (если таковые имеются).
			/// </summary>
			/// <returns>Последовательность объектов.</returns>
			public Object[] ToArray()
			{
				// Element 0 is the return value, followed by the output parameters in the order
				// they were added. For example, new MethodResult(true).AddOutputParam("id") gives
				// [true, "id"].
				return
					Enumerable.Repeat(_returnValue, 1).
						Concat(_outputParams).ToArray();
			}
		}

		/// <summary>
		/// Внутренний объект прослойки.
		/// </summary>
		protected TComponent _baseComponentInstance;

		/// <summary>
		/// Текущее внутреннее состояние прослойки.
		/// </summary>
		protected State _currentInternalState;

		/// <summary>
		/// Конструктор класса.
		/// </summary>
		internal BaseComponentWrapperFor1C()
		{
			// Starts in the Ok state, so GetLastError reports the component's own state until a
			// wrapper call fails.
			_currentInternalState = State.Ok;

			// The new() constraint on TComponent allows the component to be created here. Each
			// wrapper owns its own instance.
			_baseComponentInstance = GetTargetInstance();
		}

		/// <summary>
		/// Очистить текущее внутреннее состояние.
		/// </summary>
		[LogMethodBoundary(AttributeExclude = true)]
		protected void ClearInternalState()
		{
			_currentInternalState = State.Ok;
		}

		/// <summary>
		/// Создание объекта внутреннего класса.
		/// </summary>
		/// <returns>Объект внутреннего класса оборудования.</returns>
		[LogMethodBoundary(AttributeExclude = true)]
		private TComponent GetTargetInstance()
		{
			return new TComponent();
		}

		/// <summary>
		/// Перехват записи в журнал исключения.
		/// </summary>
		/// <param name="methodName">Имя метода.</param>
		/// <param name="ex">Экземпляр исключения.</param>
		[LogMethodBoundary(AttributeExclude = true)]
		protected void LogException(string methodName, Exception ex)
		{
			// Checked first so that nothing is written when the Fatal level is disabled.
			if (Singleton<LoggingService>.Instance.Log.IsFatalEnabled)
			{
				Singleton<LoggingService>.Instance.Log.Fatal("Возникло исключение в методе " + methodName + ".", ex);
			}
		}

		#region Реализация интерфейса IDisposable

		/// <summary>
		/// Признак того, что вызов метода <see cref="Dispose" /> завершен.
		/// </summary>
		private bool disposed = false;

		/// <summary>
		/// Освобождение ресурсов (закрытие драйвера).
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Освобождение ресурсов (закрытие драйвера), если завершение работы с прослойкой не выполнялось.
		/// </summary>
		/// <param name="disposing">Признак того, что метод вызван пользователем, а не GC.</param>
		[LogMethodBoundary(AttributeExclude = true)]
		protected virtual void Dispose(bool disposing)
		{
			// On a second call the field is already null, so it is never dereferenced again.
			if (!disposed)
			{
				if (disposing)
				{
					_baseComponentInstance.Dispose();

					_baseComponentInstance = null;
				}
			}

			disposed = true;
		}

		#endregion

		#endregion

		#region Методы класса, реагирующие на возникающие исключения: формируем внутреннее состояние функционирования

		/// <summary>
		/// Получить информацию о версии драйвера оборудования.
		/// </summary>
		/// <param name="integrationLibVersion">Версия внешней компоненты.</param>
		/// <returns>Информация о версии.</returns>
		/// <remarks>
		/// Предназначен для использования из внешних приложений.
		/// В случае возникновения исключительных ситуаций внутреннее состояние компонента
		/// изменится, а для наборов параметров возвращены значения по умолчанию.
		/// </remarks>
		public String GetVersion(String integrationLibVersion)
		{
			try
			{
				// Cleared before delegating so that a stale wrapper error does not hide the
				// component's result for this call.
				ClearInternalState();

				return _baseComponentInstance.GetVersion(integrationLibVersion);
			}
			catch (Exception ex)
			{
				LogException("GetVersion", ex);

				_currentInternalState = State.GetUnknownError();

				return String.Empty;
			}
		}

		/// <summary>
		/// Получить информацию о драйвере оборудования.
		/// </summary>
		/// <returns>Коллекция значений: <b>Имя драйвера</b>, <b>Описание драйвера</b>, <b>Тип драйвера</b>,
		/// <b>Текущая редакция интерфейса прослойки</b>, <b>Признак того, что драйвер является интеграционной компонентой</b>.</returns>
		/// <remarks>
		/// Предназначен для использования из внешних приложений.
		/// В случае возникновения исключительных ситуаций внутреннее состояние компонента
		/// изменится, а для наборов параметров возвращены значения по умолчанию.
		/// </remarks>
		public Object[] GetDescription()
		{
			try
			{
				ClearInternalState();

				var description = _baseComponentInstance.GetDescription();

				// The host reads these values by position: success flag, Name, Description,
				// EquipmentType, InterfaceRevision, IsIntegrationLibrary, IsMainDriverInstalled,
				// DownloadURL. Keep the order and count.
				return
					new MethodResult(description != null).
						AddOutputParam(description != null ? description.Value.Name : String.Empty).
						AddOutputParam(description != null ? description.Value.Description : String.Empty).
						AddOutputParam(description != null ? description.Value.EquipmentType : String.Empty).
						AddOutputParam(description != null ? description.Value.InterfaceRevision : 0).
						AddOutputParam(description != null ? description.Value.IsIntegrationLibrary : false).
						AddOutputParam(description != null ? description.Value.IsMainDriverInstalled : false).
						AddOutputParam(description != null ? description.Value.DownloadURL : String.Empty).
						ToArray();
			}
			catch (Exception ex)
			{
				LogException("GetDescription", ex);

				_currentInternalState = State.GetUnknownError();

				// Same eight elements and types as the success path, so the host sees one fixed
				// layout.
				return
					new MethodResult(false).
						AddOutputParam(String.Empty).
						AddOutputParam(String.Empty).
						AddOutputParam(String.Empty).
						AddOutputParam(0).
						AddOutputParam(false).
						AddOutputParam(false).
						AddOutputParam(String.Empty).
						ToArray();
			}
		}

		/// <summary>
		/// Получить информацию о последней ошибке в прослойке.
		/// </summary>
		/// <returns>Коллекция значений: <b>Код последней ошибки</b>, <b>Текст последней ошибки</b>.</returns>
		/// <remarks>
		/// В случае отсуствия ошибок <b>код ошибки</b> принимается равным <b>0</b>, 
		/// а <b>текст ошибки</b> - <see langword="null" />.
		/// </remarks>
		public Object[] GetLastError()
		{
			try
			{
				// A wrapper-level error takes priority over the component's state. It is reported
				// once and then cleared.
				if (!_currentInternalState.IsOk)
				{
					var returnValue = new MethodResult((int)_currentInternalState.ErrorCode);
					returnValue.AddOutputParam(_currentInternalState.ErrorDescription);

					ClearInternalState();

					return returnValue.ToArray();
				}

				ClearInternalState();

				// The component's state is not cleared here. It stays until that component's next
				// call resets it.
				var lastError = _baseComponentInstance.GetLastError();

				var result = new MethodResult((int)lastError.ErrorCode);
				result.AddOutputParam(lastError.ErrorDescription);

				return result.ToArray();
			}
			catch (Exception ex)
			{
				LogException("GetLastError", ex);

				_currentInternalState = State.GetUnknownError();

				// The unknown error stays in _currentInternalState, so the next GetLastError
				// reports it again and then clears it.
				return new MethodResult((int)_currentInternalState.ErrorCode).
							AddOutputParam(_currentInternalState.ErrorDescription).
							ToArray();
			}
		}

		/// <summary>
		/// Получить значения параметров работы с устройством.
		/// </summary>
		/// <returns>Коллекция значений всех параметров работы с устройством.</returns>
		public Object[] GetParameters()
		{
			try
			{
				ClearInternalState();

				var result = _baseComponentInstance.GetParameters();

				// The flag only tells null from non-null, so an empty string counts as success
				// here. Open, by contrast, tests for an empty value.
				return
					new MethodResult(result != null).
						AddOutputParam(result).
						ToArray();
			}
			catch (Exception ex)
			{
				LogException("GetParameters", ex);

				_currentInternalState = State.GetUnknownError();

				return
					new MethodResult(false).
						AddOutputParam(null).
						ToArray();
			}
		}

		/// <summary>
		/// Установить значение параметра работы с устройством.
		/// </summary>
		/// <param name="name">Имя параметра</param>
		/// <param name="value">Значение параметра</param>
		/// <returns>Признак того, что методом получено значение параметра.</returns>
		public Boolean SetParameter(String name, Object value)
		{
			try
			{
				ClearInternalState();

				// Component failures come back as false. The caller then reads the cause through
				// GetLastError.
				return _baseComponentInstance.SetParameter(name, value);
			}
			catch (Exception ex)
			{
				LogException("SetParameter", ex);

				_currentInternalState = State.GetUnknownError();

				return false;
			}
		}

		/// <summary>
		/// Открыть драйвер устройства.
		/// </summary>
		/// <returns>Коллекция значений: <b>Идентификатор устройства</b>.</returns>
		public Object[] Open()
		{
			try
			{
				ClearInternalState();

				var result = _baseComponentInstance.Open();

				// The component returns an empty id on failure, so an empty or null id sets the
				// flag to false.
				return
					new MethodResult(!String.IsNullOrEmpty(result)).
						AddOutputParam(result).
						ToArray();
			}
			catch (Exception ex)
			{
				LogException("Open", ex);

				_currentInternalState = State.GetUnknownError();

				return
					new MethodResult(false).
						AddOutputParam(String.Empty).
						ToArray();
			}
		}

		/// <summary>
		/// Закрыть драйвер устройства.
		/// </summary>
		/// <param name="deviceID">Идентификатор устройства.</param>
		/// <returns>Признак того, что методом передано ожидаемое значение идентификатора драйвера.</returns>
		public Boolean Close(String deviceID)
		{
			try
			{
				ClearInternalState();

				return _baseComponentInstance.Close(deviceID);
			}
			catch (Exception ex)
			{
				LogException("Close", ex);

				_currentInternalState = State.GetUnknownError();

				return false;
			}
		}

		/// <summary>
		/// Выполнить тестирование драйвера устройства.
		/// </summary>
		/// <returns>Коллекция значений: <b>Признак того, что методом получено значение тестирования драйвера</b>,
		/// <b>Строковое описание результата поведения устройства при тестировании драйвера</b>,
		/// <b>Демонстрационный режим работы драйвера устройства</b>.</returns>
		public Object[] DeviceTest()
		{
			try
			{
				ClearInternalState();

				var result = _baseComponentInstance.DeviceTest();

				// A null result means the component failed. Three elements are returned in every
				// case.
				return
					new MethodResult(result != null).
						AddOutputParam(result != null ? result.Description : String.Empty).
						AddOutputParam(result != null ? result.DemoModeIsActivated : String.Empty).
						ToArray();
			}
			catch (Exception ex)
			{
				LogException("DeviceTest", ex);

				_currentInternalState = State.GetUnknownError();

				return
					new MethodResult(false).
						AddOutputParam(String.Empty).
						AddOutputParam(String.Empty).
						ToArray();
			}
		}

		/// <summary>
		/// Получить дополнительные действия устройства.
		/// </summary>
		/// <returns>Коллекция значений с отформатированными данными, содержащими дополнительные действия устройства.</returns>
		public Object[] GetAdditionalActions()
		{
			try
			{
				ClearInternalState();

				var result = _baseComponentInstance.GetAdditionalActions();

				return
					new MethodResult(result != null).
						AddOutputParam(result).
						ToArray();
			}
			catch (Exception ex)
			{
				LogException("GetAdditionalActions", ex);

				_currentInternalState = State.GetUnknownError();

				return
					new MethodResult(false).
						AddOutputParam(null).
						ToArray();
			}
		}

		/// <summary>
		/// Выполнить дополнительное действие устройства.
		/// </summary>
		/// <param name="actionName">Имя дополнительного действия устройства.</param>
		/// <returns>Признак того, что методу передан ожидаемый тип устройства.</returns>
		public Boolean DoAdditionalAction(String actionName)
		{
			try
			{
				ClearInternalState();

				return _baseComponentInstance.DoAdditionalAction(actionName);
			}
			catch (Exception ex)
			{
				LogException("DoAdditionalAction", ex);

				_currentInternalState = State.GetUnknownError();

				return false;
			}
		}

		#endregion
	}
}
