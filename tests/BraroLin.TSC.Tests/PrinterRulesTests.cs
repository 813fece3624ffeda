/*
 * Feeds invalid serial settings and malformed printer answers to the validators and parsers.
 * Settings are expected to fail with Others and answers with WrongAnswer, both read through
 * StateErrors.Of.
 */
using BraroLin.TSC.Printer;
using Xunit;

namespace BraroLin.TSC.Tests
{
    /// <summary>
    /// The checks on connection parameters and on the printer's answers.
    /// </summary>
    public class PrinterRulesTests
    {
        [Fact]
        public void ConnectionSettingsRejectEachInvalidParameter()
        {
            // One out-of-range value per setting: port 257, baud 1234, parity 3, data bits 6 and
            // stop bits 0.
            Assert.Equal(ErrorCode.Others, StateErrors.Of(() => ConnectionSettings.ValidatePortNumber(257)));
            Assert.Equal(ErrorCode.Others, StateErrors.Of(() => ConnectionSettings.ValidateBaudRate(1234)));
            Assert.Equal(ErrorCode.Others, StateErrors.Of(() => ConnectionSettings.ValidateParity(3)));
            Assert.Equal(ErrorCode.Others, StateErrors.Of(() => ConnectionSettings.ValidateDataBits(6)));
            Assert.Equal(ErrorCode.Others, StateErrors.Of(() => ConnectionSettings.ValidateStopBits(0)));
        }

        [Fact]
        public void PrinterAnswersWithWrongLinesOrValuesAreRejected()
        {
            // The first answer has too few lines, and the second has a non-numeric first value.
            Assert.Equal(ErrorCode.WrongAnswer, StateErrors.Of(() => new SysInfo().ParseAnswer("203\nTTP-244\n")));
            Assert.Equal(ErrorCode.WrongAnswer, StateErrors.Of(() => new SysInfo().ParseAnswer("high\nTTP-244\nSN\nV1.0\n")));
            Assert.Equal(ErrorCode.WrongAnswer, StateErrors.Of(() => new FileSystemMemoryInfo().ParseAnswer("8192\nlots\n4096\n2048\n0\n0\n0\n")));
            // Every line here is a number, so this answer is rejected on its values rather than
            // its format.
            Assert.Equal(ErrorCode.WrongAnswer, StateErrors.Of(() => new FileSystemMemoryInfo().ParseAnswer("8192\n4096\n4096\n2048\n0\n0\n2\n")));
        }
    }
}
