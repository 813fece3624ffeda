using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BraroLin.TSC.Exceptions;
using Xunit;

// Parameters and LabelPrinterRepository are singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraroLin.TSC.Tests
{
    /// <summary>
    /// Runs the stand-in TSC printer (stubs/tsc-printer) on COM1 in the working folder.
    /// </summary>
    public sealed class StandInPrinter : IDisposable
    {
        private readonly Process _process;

        public StandInPrinter()
        {
            // A link left by an earlier run would let WaitFor return before the new pty exists;
            // deleting a missing file does not throw.
            File.Delete("COM1");
            _process = Process.Start(new ProcessStartInfo("python3", "tsc_printer.py 1") { UseShellExecute = false });
            WaitFor("COM1");
        }

        /// <summary>
        /// Waits up to five seconds for a started pty to link its port name in the working folder.
        /// </summary>
        public static void WaitFor(string portLink)
        {
            // 100 polls of 50 ms make the five seconds; after that it returns without an error.
            for (var i = 0; i < 100 && !File.Exists(portLink); i++)
            {
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            _process.Kill();
            // Waiting for exit keeps the next test from overlapping this process.
            _process.WaitForExit();
            File.Delete("COM1");
        }
    }

    public static class StateErrors
    {
        public static ErrorCode Of(Action action)
        {
            // Assert.Throws matches StateException exactly, not a derived type.
            return Assert.Throws<StateException>(action).State.ErrorCode;
        }
    }
}
