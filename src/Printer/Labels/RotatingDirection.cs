/*
 * Two-valued rotation direction, where Clockwise is 0 and Counterclockwise is 1 by default
 * numbering. The enum has no access modifier, so it is internal to the assembly.
 */
using System.Diagnostics.CodeAnalysis;

namespace BraroLin.TSC.Printer.Labels
{
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Naming convention mandated by Microsoft")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1400:AccessModifierMustBeDeclared", Justification = "Required by tests.")]
    [SuppressMessage("Microsoft.Design", "CA2210:AssembliesShouldHaveValidStrongNames", Justification = "Assembly does nothing")]
    enum RotatingDirection
    {
        Clockwise,
        Counterclockwise
    }
}
