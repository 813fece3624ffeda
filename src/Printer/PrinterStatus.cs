/*
 * Defines values for decoding printer status replies. PrinterStatus and PrinterAdvancedStatusError
 * are flag sets whose bits combine. The Byte3 and Byte4 enums hold the same error conditions split
 * across two byte-sized sets at other bit positions. The Message and Warning enums are whole-byte
 * codes, not flags.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace BraroLin.TSC.Printer
{
    /// <summary>
    /// Status of printer after printing a label
    /// </summary>
    [Flags]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Naming convention mandated by Microsoft")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1400:AccessModifierMustBeDeclared", Justification = "Required by tests.")]
    enum PrinterAdvancedStatusError
    {
        Normal = 0,
        PrintHeadOverheat = 2,
        SteppingMotorOverheat = 4,
        CutterJam = 8,
        InsufficientMemory = 16,
        /// <summary>
        /// Bit value 32 is skipped, so PaperEmpty follows InsufficientMemory at 64.
        /// </summary>
        PaperEmpty = 64,
        PaperJam = 128,
        RibbonEmpty = 256,
        RibbonJam = 512,
        PrintHeadOpen = 1024
    }

    /// <summary>
    /// PrintHeadOverheat is 1 here but 2 in the wider enum, so values cannot simply be cast between
    /// them.
    /// </summary>
    [Flags]
    enum PrinterAdvancedStatusErrorByte3 : byte
    {
        Normal = 0,
        PrintHeadOverheat = 1,
        SteppingMotorOverheat = 2,
        CutterJam = 8,
        InsufficientMemory = 16,
    }

    /// <summary>
    /// Bits are shifted from the wider enum, for example PaperEmpty is 1 here against 64 there.
    /// </summary>
    [Flags]
    enum PrinterAdvancedStatusErrorByte4 : byte
    {
        Normal = 0,
        PaperEmpty = 1,
        PaperJam = 2,
        RibbonEmpty = 4,
        RibbonJam = 8,
        PrintHeadOpen = 32
    }

    /// <summary>
    /// Every code is 64 or above and should be compared as a whole value, not masked.
    /// </summary>
    enum PrinterAdvancedStatusMessage : byte
    {
        Normal = 64,
        Pause = 96,
        BackingLabel = 66,
        Cutting = 67,
        PrinterError = 69,
        FormFeed = 70,
        WaitingToPressPrintKey = 75,
        WaitingToTakeLabel = 76,
        PrintingBatch = 80,
        Imaging = 87
    }
    
    enum PrinterAdvancedStatusWarning : byte
    {
        Normal = 64,
        Reversed1 = 65,
        Reversed2 = 66,
        Reversed3 = 68,
        ReceiveBufferFull = 72,
        Reversed4 = 96
    }

    enum PrinterAdvancedStatusPacketByte : byte
    {
        /// <summary>
        /// Standard ASCII codes for start of text, end of text, carriage return and line feed.
        /// </summary>
        STX = 0x02,
        ETX = 0x03,
        CR = 0x0D,
        LF = 0x0A
    }

    [Flags]
    enum PrinterStatus : byte
    {
        Normal = 0,
        HeadOpened = 1,
        PaperJam = 2,
        PaperJamAndHeadOpened = 3,
        OutOfPaper = 4,
        OutOfPaperAndHeadOpened = 5,
        OutOfRibbon = 8,
        OutOfRibbonAndHeadOpened = 9,
        OutOfRibbonAndPaperJam = 10,
        /// <summary>
        /// The combined names spell out flag sums, for example 8 + 2 + 1 = 11.
        /// </summary>
        OutOfRibbonPaperJamAndHeadOpened = 11,
        OutOfRibbonAndOutOfPaper = 12,
        OutOfRibbonOutOfPaperAndHeadOpened = 13,
        Pause = 16,
        Printing = 32,
        OtherError = 128
    };
}
