using System;
using BraroLin.TSC.Printer;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace BraroLin.TSC.Settings
{
    [Serializable]
    [GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Required by serialization.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Naming convention mandated by Microsoft")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1400:AccessModifierMustBeDeclared", Justification = "Required by serialization")]
    [SuppressMessage("Microsoft.Design", "CA2210:AssembliesShouldHaveValidStrongNames", Justification = "Assembly does nothing")]
    public enum MasterParameterOperation
    {
        /// <remarks />
        Equal,

        /// <remarks />
        NotEqual
    }
}
