namespace BraroLin.TSC.Components
{
    using System.Reflection;
    using Exceptions;
    using Printer;
    using Printer.Labels;

    public class LabelPrinterComponent : BaseComponent
    {
        #region Конструкторы и методы
        #pragma warning disable PC002
        public LabelPrinterComponent()
        {
        }

        /// <param name="deviceID">Например, "TSC TDP-244/343"</param>
		public bool InitializePrinter(string deviceID)
        {
            try
            {
                _currentState = State.Ok;

                if (!Init())
                    return false;

                var printer = GetPrinter(deviceID);
                printer.Initialize();
            }
            catch (StateException exc)
            {
                _currentState = exc.State;
            }

            return _currentState.IsOk;
        }

        /// <param name="deviceID">Например, "TSC TDP-244/343"</param>
        /// <param name="labelsTable">Таблица штрихкодов для печати</param>
        /// <param name="packageStatus">
        /// Перечисляет варианты печати этикетки:
        /// - 'Объединенный' - у данной этикетки есть и другие этикетки-спутники в составе пакета, и мы сейчас печатаем ВСЕ ЭТИКЕТКИ какого-то пакета;
        /// - 'Локальный' - данная этикетка одиночная или мы намерены напечатать только одну этикетку пакета, а не всю группу.
        /// </param>
        public bool PrintLabels(string deviceID, string labelsTable, string packageStatus)
        {
            try
            {
                _currentState = State.Ok;

                if (!Init())
                    return false;

                var printer = GetPrinter(deviceID);

                LabelsPackageStatus lablesPackageStatus;
                if (!System.Enum.TryParse(packageStatus, true, out lablesPackageStatus) || !System.Enum.IsDefined(typeof(LabelsPackageStatus), lablesPackageStatus))
                {
                    _currentState = State.GetMethodArgValueInvalidError(string.Format("Параметр 'СтатусПакета' метода PrintLabels имеет неверное значение '{0}'. Доступные значения: {1}.", packageStatus, string.Join(", ", System.Enum.GetNames(typeof(LabelsPackageStatus)))));
                    return _currentState.IsOk;
                }

                printer.PrintLabels(labelsTable, lablesPackageStatus);
            }
            catch (StateException exc)
            {
                _currentState = exc.State;
            }

            return _currentState.IsOk;
        }
        #pragma warning restore PC002

        #endregion
    }
}
