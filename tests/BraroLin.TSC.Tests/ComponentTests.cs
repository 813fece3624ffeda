/*
 * Drives the component's wrapper end to end through the same methods the host calls, against the
 * device the class fixture puts on COM1 and the tsclib library. Each test makes its own wrapper in
 * a using block, sets parameters with SetParameter, opens a printer with Open, and then checks
 * both the returned array and the code that GetLastError reports for that call. Open must come
 * before InitializePrinter, PrintLabels and Close for a device id. The Parameters and
 * LabelPrinterRepository singletons are read and written directly to check state the wrapper does
 * not return. StartMutePty builds extra ports that accept data but never answer, for the failure
 * paths.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using BraroLin.TSC.Components.WrappersFor1C;
using BraroLin.TSC.Printer;
using BraroLin.TSC.Printer.Labels.Templates;
using BraroLin.TSC.Settings;
using Xunit;

namespace BraroLin.TSC.Tests
{
    /// <summary>
    /// The jobs, through the wrapper as 1C calls it, with the stand-in printer on COM1 and libTSCLIB.so.
    /// </summary>
    public class ComponentTests : IClassFixture<StandInPrinter>
    {
        /// <summary>
        /// DeviceTest's expected message for the COM1 device; the model and firmware in it come
        /// from the device's answers, as the tsclib case shows with its empty firmware version.
        /// </summary>
        private const string TestResult = "Тест выполнен успешно на принтере TTP-244 Pro с прошивкой версии V1.0.";

        private static void AssertLastError(LabelPrinterComponentWrapperFor1C component, ErrorCode expected)
        {
            // GetLastError returns {code, message}; only the numeric code is compared, so the enum
            // is cast to int.
            Assert.Equal((int)expected, component.GetLastError()[0]);
        }

        [Fact]
        public void GetVersionGivesTheIntegrationAndComponentVersions()
        {
            using (var component = new LabelPrinterComponentWrapperFor1C())
            {
                Assert.Equal("8.3/" + typeof(LabelPrinterComponentWrapperFor1C).Assembly.GetName().Version, component.GetVersion("8.3"));
            }
        }

        [Fact]
        public void GetDescriptionDescribesALabelPrinterDriver()
        {
            using (var component = new LabelPrinterComponentWrapperFor1C())
            {
                var description = component.GetDescription();
                // Only elements 0 and 3 to 6 of the description are checked; 1 and 2 are left
                // free.
                Assert.Equal(new object[] { true, "ПринтерЭтикеток", 1002, true, true }, new[] { description[0], description[3], description[4], description[5], description[6] });
            }
        }

        [Fact]
        public void GetParametersGivesTheSixParameters()
        {
            using (var component = new LabelPrinterComponentWrapperFor1C())
            {
                var result = component.GetParameters();
                Assert.Equal(true, result[0]);
                var names = XDocument.Parse((string)result[1]).Root.Elements("Parameter").Select(p => (string)p.Attribute("Name"));
                // Assert.Equal on sequences also compares order, so the XML must list the
                // parameters in the enum's declared order.
                Assert.Equal(Enum.GetNames(typeof(ParameterName)), names);
            }
        }

        [Fact]
        public void SetParameterSetsAValidValue()
        {
            using (var component = new LabelPrinterComponentWrapperFor1C())
            {
                // 19200 passes both the type check and the connection-settings check, so the value
                // reaches the Parameters singleton.
                Assert.True(component.SetParameter("BaudRate", 19200));
                Assert.Equal(19200, Singleton<Parameters>.Instance.BaudRate);
            }
        }

        [Fact]
        public void SetParameterRejectsAnUnknownNameAWrongTypeAndAValueThatConnectionSettingsRejects()
        {
            using (var component = new LabelPrinterComponentWrapperFor1C())
            {
                // 1234 has the right type but is refused by ConnectionSettings, which surfaces as
                // Others rather than as an argument error.
                Assert.False(component.SetParameter("BaudRate", 1234));
                AssertLastError(component, ErrorCode.Others);
                Assert.False(component.SetParameter("Speed", 1));
                AssertLastError(component, ErrorCode.MethodArgValueInvalid);
                // A string for the integer PortNumber is refused as an argument value, like the
                // unknown name before it.
                Assert.False(component.SetParameter("PortNumber", "1"));
                AssertLastError(component, ErrorCode.MethodArgValueInvalid);
            }
        }

        [Fact]
        public void OpenOpensTheComPrinterOnceForItsPort()
        {
            using (var component = new LabelPrinterComponentWrapperFor1C())
            {
                // The device id is "Device@" plus the port name.
                Assert.Equal(new object[] { true, "Device@COM1" }, component.Open());
                Assert.Same(Singleton<LabelPrinterRepository>.Instance.Get("Device@COM1"), Singleton<LabelPrinterRepository>.Instance.GetByConnectionSettings(new ConnectionSettings(Singleton<Parameters>.Instance)));
                // The repository matches the open printer by port, so the second Open returns the
                // same id instead of opening the port again.
                Assert.Equal(new object[] { true, "Device@COM1" }, component.Open());
            }
        }

        [Fact]
        public void OpenFailsWhenThePortIsAbsent()
        {
            using (var component = new LabelPrinterComponentWrapperFor1C())
            {
                Assert.True(component.SetParameter("PortNumber", 7));
                Assert.Equal(new object[] { false, "" }, component.Open());
                // A failed Open returns false with an empty id, not null.
                AssertLastError(component, ErrorCode.CommunicationError);
            }
        }

        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        private static string LinkTarget(string path)
        {
            var buffer = new byte[256];
            // readlink writes no terminator and returns the byte count, or -1 on failure; targets
            // longer than 256 bytes are cut short.
            var length = readlink(path, buffer, buffer.Length);
            // Paths that are not symlinks, or do not exist, give null.
            return length > 0 ? Encoding.ASCII.GetString(buffer, 0, length) : null;
        }

        /// <summary>
        /// Starts a pty that answers nothing and links it as the port; setUp runs on its end s first. Ends when its input is closed.
        /// </summary>
        private static Process StartMutePty(string port, string setUp)
        {
            // Removes a link left by an earlier run, since os.symlink fails on an existing path.
            File.Delete(port);
            // The script opens a pty pair, runs setUp on the slave end, links the slave's device
            // name to the port path and then blocks on standard input so both ends stay open. The
            // whole script sits inside double quotes on the command line, so setUp must not
            // contain a double quote.
            var script = "import os,pty,sys,termios\nm,s=pty.openpty()\n" + setUp + "os.symlink(os.ttyname(s),'" + port + "')\nsys.stdin.read()";
            var pty = Process.Start(new ProcessStartInfo("python3", "-c \"" + script + "\"") { UseShellExecute = false, RedirectStandardInput = true });
            // Returns only once the link exists, so a following Open finds the port.
            StandInPrinter.WaitFor(port);
            return pty;
        }

        [Fact]
        public void OpenClosesThePortAgainWhenThePrinterTakesNoData()
        {
            // COM2: a pty whose output is stopped (as after XOFF), so the first write to the opened port fails.
            using (var pty = StartMutePty("COM2", "termios.tcflow(s,termios.TCOOFF)\n"))
            using (var component = new LabelPrinterComponentWrapperFor1C())
            {
                // The slave's device path is taken before Open so it can be looked for among this
                // process's descriptors afterwards.
                var device = LinkTarget("COM2");

                component.SetParameter("PortNumber", 2);
                component.SetParameter("BaudRate", 115200);
                Assert.Equal(new object[] { false, "" }, component.Open());
                AssertLastError(component, ErrorCode.CommunicationError);
                // Each entry in /proc/self/fd links to an open file; none pointing at the pty
                // proves Open closed the port after the failed write.
                Assert.DoesNotContain(device, Directory.GetFiles("/proc/self/fd").Select(LinkTarget));

                // Closing standard input ends the script's read, so the pty closes and WaitForExit
                // returns; the link is then removed.
                pty.StandardInput.Close();
                pty.WaitForExit();
                File.Delete("COM2");
            }
        }

        [Fact]
        public void OpenDeviceTestAndCloseGoThroughTsclibWhenPrinterNameIsSet()
        {
            using (var component = new LabelPrinterComponentWrapperFor1C())
            {
                // A non-empty PrinterName selects the USB printer type, and the device id is built
                // from the name instead of the port.
                Assert.True(component.SetParameter("PrinterName", "TSC_TTP-244"));
                Assert.Equal(new object[] { true, "Device@TSC_TTP-244" }, component.Open());
                Assert.Equal(new object[] { true, "Тест выполнен успешно на принтере TSC_TTP-244 с прошивкой версии .", "" }, component.DeviceTest());
                Assert.True(component.Close("Device@TSC_TTP-244"));
            }
        }

        [Fact]
        public void DeviceTestOpensAndClosesThePrinterOnlyWhenItIsNotOpen()
        {
            using (var component = new LabelPrinterComponentWrapperFor1C())
            {
                Assert.Equal(new object[] { true, TestResult, "" }, component.DeviceTest());
                // DeviceTest opened the printer itself, so it closed it again.
                Assert.Null(Singleton<LabelPrinterRepository>.Instance.Get("Device@COM1"));

                component.Open();
                Assert.Equal(new object[] { true, TestResult, "" }, component.DeviceTest());
                // After Open the printer was already there, so DeviceTest leaves it open.
                Assert.NotNull(Singleton<LabelPrinterRepository>.Instance.Get("Device@COM1"));
            }

            // COM3 takes the printer's queries and never answers them: the test fails, and the printer it opened is closed again.
            using (var pty = StartMutePty("COM3", ""))
            using (var component = new LabelPrinterComponentWrapperFor1C())
            {
                component.SetParameter("PortNumber", 3);
                // On failure all text parts of the result are empty.
                Assert.Equal(new object[] { false, "", "" }, component.DeviceTest());
                AssertLastError(component, ErrorCode.CommunicationError);
                Assert.Null(Singleton<LabelPrinterRepository>.Instance.Get("Device@COM3"));

                pty.StandardInput.Close();
                pty.WaitForExit();
                File.Delete("COM3");
            }
        }

        [Fact]
        public void InitializePrinterQueriesAnOpenPrinter()
        {
            using (var component = new LabelPrinterComponentWrapperFor1C())
            {
                component.Open();
                Assert.True(component.InitializePrinter("Device@COM1"));
                Assert.False(component.InitializePrinter("Device@COM9"));
                // An id that Open never returned fails with PrinterIsNotOpened instead of a
                // communication error.
                AssertLastError(component, ErrorCode.PrinterIsNotOpened);
            }
        }

        [Fact]
        public void PrintLabelsChecksThePackageOrder()
        {
            // A 40 by 30 mm label with one text field, the least a First call needs.
            const string formatting = "<Formatting Width=\"40\" Height=\"30\"><Text FieldName=\"Name\" FontSize=\"10\" /></Formatting>";
            const string withFormatting = "<Data>" + formatting + "<Labels /></Data>";
            const string withoutFormatting = "<Data><Labels /></Data>";
            using (var component = new LabelPrinterComponentWrapperFor1C())
            {
                component.SetParameter("BaudRate", 115200);
                component.Open();
                // Before any First, Middle and Regular are refused as argument values, and First
                // and Last refuse a package that has no Formatting section.
                Assert.False(component.PrintLabels("Device@COM1", withFormatting, "Middle"));
                AssertLastError(component, ErrorCode.MethodArgValueInvalid);
                Assert.False(component.PrintLabels("Device@COM1", withoutFormatting, "Regular"));
                AssertLastError(component, ErrorCode.MethodArgValueInvalid);
                Assert.False(component.PrintLabels("Device@COM1", withoutFormatting, "First"));
                AssertLastError(component, ErrorCode.FormattingInvalid);
                Assert.False(component.PrintLabels("Device@COM1", withoutFormatting, "Last"));
                AssertLastError(component, ErrorCode.FormattingInvalid);

                // As after First: Mono cannot run LabelTemplate.GetLabelsTspl, so First cannot complete here.
                var template = LabelTemplate.Create(203, new string[0], LabelPrinter.GetLabelsPackage(withFormatting).GetFormatting());
                // The private field is set by reflection; renaming it breaks this test only at run
                // time.
                typeof(LabelPrinter).GetField("_currentLabelTemplate", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(Singleton<LabelPrinterRepository>.Instance.Get("Device@COM1"), template);
                // With a template in place First is refused, and Regular and Last refuse a package
                // that carries a Formatting section.
                Assert.False(component.PrintLabels("Device@COM1", withFormatting, "First"));
                AssertLastError(component, ErrorCode.MethodArgValueInvalid);
                Assert.False(component.PrintLabels("Device@COM1", withFormatting, "Regular"));
                AssertLastError(component, ErrorCode.FormattingInvalid);
                Assert.False(component.PrintLabels("Device@COM1", withFormatting, "Last"));
                AssertLastError(component, ErrorCode.FormattingInvalid);
            }
        }

        [Fact]
        public void CloseClosesAnOpenPrinterOnly()
        {
            using (var component = new LabelPrinterComponentWrapperFor1C())
            {
                component.Open();
                Assert.True(component.Close("Device@COM1"));
                // The first Close removed the printer from the repository, so the same id is no
                // longer open.
                Assert.False(component.Close("Device@COM1"));
                AssertLastError(component, ErrorCode.PrinterIsNotOpened);
            }
        }

        [Fact]
        public void AdditionalActionsListNoneAndRunNone()
        {
            using (var component = new LabelPrinterComponentWrapperFor1C())
            {
                // An empty string means no additional actions are offered.
                Assert.Equal(new object[] { true, "" }, component.GetAdditionalActions());
                // ActionDispatcher.Do throws for every action name, so no action can succeed.
                Assert.False(component.DoAdditionalAction("Feed"));
                AssertLastError(component, ErrorCode.UnknownAction);
            }
        }

        [Fact]
        public void GetLastErrorGivesTheLastCallsOutcome()
        {
            using (var component = new LabelPrinterComponentWrapperFor1C())
            {
                component.Close("Device@COM9");
                // The error message quotes the device id that was passed.
                Assert.Equal(new object[] { -3, "Принтер 'Device@COM9' не был подключен методом Open" }, component.GetLastError());
                component.GetVersion("8.3");
                // Each call replaces the last error, so a successful call resets it to {0, ""}.
                Assert.Equal(new object[] { 0, "" }, component.GetLastError());
                Assert.False(component.SetParameter("PrinterName", 5));
                // A wrong type for PrinterName yields the generic -2 code with the message
                // pointing to the log, unlike the argument error PortNumber gives.
                Assert.Equal(new object[] { -2, "Неизвестная ошибка. Подробности в логе." }, component.GetLastError());
            }
        }

        [Fact]
        public void DisposeClosesEveryOpenPrinter()
        {
            var component = new LabelPrinterComponentWrapperFor1C();
            component.Open();
            // Dispose is called directly, without using, so the repository can be checked after
            // it.
            component.Dispose();
            Assert.Null(Singleton<LabelPrinterRepository>.Instance.Get("Device@COM1"));
        }
    }
}
