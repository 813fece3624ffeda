using System;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using BraroLin.TSC.Printer;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace BraroLin.TSC.Printer.Labels
{
    /// <summary>
    /// Defines type of a barcode 
    /// </summary>
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.17929")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Required by serialization.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Naming convention mandated by Microsoft")]
    [SuppressMessage("Microsoft.Portability", "CA1901:PInvokeDeclarationsShouldBePortable", Justification = "Printer is running on a Windows platform")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1400:AccessModifierMustBeDeclared", Justification = "Required by tests.")]
    [SuppressMessage("Microsoft.Design", "CA2210:AssembliesShouldHaveValidStrongNames", Justification = "Assembly does nothing")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Proper casing of all barcode types.")]
    public enum BarcodeType
    {
        EAN8 = 0,
        EAN13 = 1,
        EAN128 = 2,
        Code39 = 3,
        Code128 = 4,
        Code16k = 5,
        Code93 = 6,
        PDF417 = 7,
        DataMatrix = 8,
        QRCode = 9,
        ITF14 = 10
    }
}
