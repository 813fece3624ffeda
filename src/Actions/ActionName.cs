using System;
using System.CodeDom.Compiler;

namespace BraroLin.TSC.Actions
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.17929")]
    public enum ActionName
    {
        /// <remarks />
        _None = 0,
    }
}
