using BraroLin.TSC.Printer.Labels;
using BraroLin.TSC.Printer;

namespace BraroLin.TSC.Printer
{
	/// <summary>
	/// Represents a label printer
	/// </summary>
	public interface ILabelPrinter
    {
        /// <summary>
        /// Get printer identifier
        /// </summary>
        string DeviceId { get; }

        /// <summary>
        /// Get physical or network port number on which device is connected
        /// </summary>
        int PortNumber { get; }

        /// <summary>
        /// Initialize connection to the printer
        /// </summary>
        void Initialize();

        /// <summary>
        /// Initializes label printer settings
        /// </summary>
        /// <param name="labelsTable">Xml labels</param>
        /// <param name="packageStatus">is it a first, regular, or last package of labels.</param>
        void PrintLabels(string labelsTable, LabelsPackageStatus packageStatus);

        /// <summary>
        /// Print test label to label printer
        /// </summary>
		string Test();

		/// <summary>
		/// Closes the connection to the printer
		/// </summary>
		void Close();
	}
}
