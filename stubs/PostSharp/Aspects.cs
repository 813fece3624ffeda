// Stand-in for PostSharp (PostSharp.Aspects), which is not served here. PostSharp's weaver is not here
// either, so no aspect is woven into the component: these types only let the component's aspect compile.
using System;
using System.Reflection;

namespace PostSharp.Aspects
{
    /// <summary>
    /// Arguments of the intercepted method.
    /// </summary>
    public class Arguments
    {
        private readonly object[] _values;

        public Arguments(params object[] values)
        {
            _values = values ?? new object[0];
        }

        public object[] ToArray()
        {
            return _values;
        }
    }

    /// <summary>
    /// What an aspect sees of one execution of the intercepted method.
    /// </summary>
    public class MethodExecutionArgs
    {
        public MethodExecutionArgs(MethodBase method, Arguments arguments)
        {
            Method = method;
            Arguments = arguments;
        }

        public MethodBase Method { get; private set; }

        public Arguments Arguments { get; private set; }

        public object ReturnValue { get; set; }

        public object MethodExecutionTag { get; set; }

        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Aspect called on entry to, exit from and exception in the methods it is applied to.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = true)]
    public abstract class OnMethodBoundaryAspect : Attribute
    {
        /// <summary>
        /// Excludes the target from an aspect applied at a wider scope.
        /// </summary>
        public bool AttributeExclude { get; set; }

        /// <summary>
        /// Nothing calls these here, since no aspect is woven. With PostSharp's weaver, the woven
        /// target method calls them on entry, exit and exception.
        /// </summary>
        public virtual void OnEntry(MethodExecutionArgs args)
        {
        }

        public virtual void OnExit(MethodExecutionArgs args)
        {
        }

        public virtual void OnException(MethodExecutionArgs args)
        {
        }
    }
}
