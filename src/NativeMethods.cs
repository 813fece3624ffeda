/*
 * Declares entry points of the native TSCLIB.dll library for platform invoke, with each managed
 * name mapped to an exported function through EntryPoint. The library is only loaded when one of
 * these methods is first called, so a missing DLL shows up as an exception at that call rather
 * than at startup.
 */
using System;
using System.Runtime.InteropServices;
using BraroLin.TSC.Logging;

namespace BraroLin.TSC
{
    /// <summary>
    /// Declaration of TSCLIB.DLL methods
    /// </summary>
    [CLSCompliant(false)]
    public static class NativeMethods
    {
        /// <summary>
        /// Returns a raw native pointer, not a string, so the caller must convert it to text
        /// itself.
        /// </summary>
        [DllImport("TSCLIB.dll", EntryPoint = "usbprintername", CharSet = CharSet.Ansi)]
        internal static extern IntPtr UsbPrinterName();

        [DllImport("TSCLIB.dll", EntryPoint = "dllversion", CharSet = CharSet.Ansi)]
        internal static extern IntPtr DllVersion();

        [DllImport("TSCLIB.dll", EntryPoint = "clearbuffer")]
        internal static extern int ClearBuffer();
        
        [DllImport("TSCLIB.dll", EntryPoint = "about")]
        internal static extern int About();

        [DllImport("TSCLIB.dll", EntryPoint = "openport")]
        internal static extern int OpenPort(string printerName);

        /// <summary>
        /// The command must already be encoded as bytes; the native side receives only a pointer to
        /// the array and no length.
        /// </summary>
        [DllImport("TSCLIB.dll", EntryPoint = "sendcommand")]
        public static extern int SendCommand(byte[] printercommand);

        /// <summary>
        /// Unlike SendCommand, the byte count is passed explicitly in length.
        /// </summary>
        [DllImport("TSCLIB.dll", EntryPoint = "sendBinaryData")]
        internal static extern int SendBinaryData(byte[] data, int length);

        /// <summary>
        /// Both arguments are passed as strings, which are marshalled as ANSI by default.
        /// </summary>
        [DllImport("TSCLIB.dll", EntryPoint = "printlabel")]
        public static extern int PrintLabel(string set, string copy);

        [DllImport("TSCLIB.dll", EntryPoint = "closeport")]
        internal static extern int ClosePort();

        /// <summary>
        /// Like the other IntPtr results here, this pointer must be converted by the caller.
        /// </summary>
        [DllImport("TSCLIB.dll", EntryPoint = "usbprinterdpi")]
        public static extern IntPtr UsbPrinterDpi();

        [DllImport("TSCLIB.dll", EntryPoint = "usbprinterserial")]
        public static extern IntPtr UsbPrinterSerial();

        [DllImport("TSCLIB.dll", EntryPoint = "usbprinterstatus")]
        public static extern IntPtr UsbPrinterStatus();

        [DllImport("TSCLIB.dll", EntryPoint = "usbprintercompletestatus")]
        public static extern IntPtr UsbPrinterCompleteStatus();
    }
}
