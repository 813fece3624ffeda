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
    /// Defines the border of a label field
    /// </summary>
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.17929")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Required by serialization.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Naming convention mandated by Microsoft")]
    [SuppressMessage("Microsoft.Portability", "CA1901:PInvokeDeclarationsShouldBePortable", Justification = "Printer is running on a Windows platform")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1400:AccessModifierMustBeDeclared", Justification = "Required by tests.")]
    [SuppressMessage("Microsoft.Design", "CA2210:AssembliesShouldHaveValidStrongNames", Justification = "Assembly does nothing")]
    [Flags]
    public enum LabelFieldBorder
    {
        Left = 0x01,
        Top = 0x02,
        Right = 0x04,
        Bottom = 0x08
    };
}
