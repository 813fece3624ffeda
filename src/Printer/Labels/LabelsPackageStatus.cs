using BraroLin.TSC.Printer;
using System.Diagnostics.CodeAnalysis;

namespace BraroLin.TSC.Printer.Labels
{
    /// <summary>
    /// Status of a package of labels.
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Naming convention mandated by Microsoft")]
    [SuppressMessage("Microsoft.Portability", "CA1901:PInvokeDeclarationsShouldBePortable", Justification = "Printer is running on a Windows platform")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1400:AccessModifierMustBeDeclared", Justification = "Required by tests.")]
    [SuppressMessage("Microsoft.Design", "CA2210:AssembliesShouldHaveValidStrongNames", Justification = "Assembly does nothing")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Reviewed. Suppression is OK here.")]
    public enum LabelsPackageStatus
    {
        /// <summary>
        /// Denotes first package in a series of packages
        /// </summary>
        First = 0,
        /// <summary>
        /// In the middle of a series of packages
        /// </summary>
        Regular = 1,
        /// <summary>
        /// The last package in a series of packages
        /// </summary>
        Last = 2
    };
}
