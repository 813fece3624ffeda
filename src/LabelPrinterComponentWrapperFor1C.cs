/*
 * Forwards the two printer calls to the inherited _baseComponentInstance and passes its boolean
 * result back to the COM caller. The component turns StateException into its own state, so any
 * exception reaching these catch blocks is of some other type. Such an exception is logged under
 * the method's name, stored as an unknown-error state and reported as false.
 */
using System;
using System.Security.Permissions;

namespace BraroLin.TSC.Components.WrappersFor1C
{
    using BraroLin.TSC.Components;

    /// <summary>
    /// Обертка для компоненты принтера штрихкодов при работе через COM
    /// </summary>
    public class LabelPrinterComponentWrapperFor1C : BaseComponentWrapperFor1C<LabelPrinterComponent>
    {
        #region Конструкторы и методы

        public bool InitializePrinter(string deviceID)
        {
            try
            {
                ClearInternalState();
                return _baseComponentInstance.InitializePrinter(deviceID);
            }
            catch (Exception exc)
            {
                // The exception's details go only to the log, while the stored state keeps the
                // generic unknown-error text.
                LogException("InitializePrinter", exc);
                _currentInternalState = State.GetUnknownError();
                return false;
            }
        }

        public bool PrintLabels(string deviceID, string labelsTable, string packageStatus)
        {
            try
            {
                ClearInternalState();
                return _baseComponentInstance.PrintLabels(deviceID, labelsTable, packageStatus);
            }
            catch (Exception exc)
            {
                LogException("PrintLabels", exc);
                _currentInternalState = State.GetUnknownError();
                return false;
            }
        }

        #endregion
    }
}
