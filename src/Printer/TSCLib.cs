using System.Runtime.InteropServices;
using BraroLin.TSC.Printer;

namespace BraroLin.TSC.Printer
{
	/// <remarks>
    /// This wrapper is incomplete - not all methods of tsclib.dll have been implemented.
	/// </remarks>
    internal static class TSCLib
    {
        /// <summary>
        /// Get TSC dll version
        /// </summary>
        /// <returns></returns>
        [DllImport("TSCLIB.dll", EntryPoint = "dllversion")]
        public static extern string dllversion();
    }
}
