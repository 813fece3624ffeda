/*
 * Bundles the message, warning and error parts of a printer's advanced status.
 */
namespace BraroLin.TSC.Printer {
    class PrinterAdvancedStatus {
        public PrinterAdvancedStatusMessage Message { get; set; }
        public PrinterAdvancedStatusWarning Warning { get; set; }
        public PrinterAdvancedStatusError Error { get; set; }
    }
}
