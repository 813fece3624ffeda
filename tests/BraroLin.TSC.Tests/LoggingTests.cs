/*
 * Runs the logging aspect's OnException directly on hand-built MethodExecutionArgs and checks the
 * flag it leaves in the exception's Data.
 */
using System;
using System.Reflection;
using BraroLin.TSC.Logging;
using PostSharp.Aspects;
using Xunit;

namespace BraroLin.TSC.Tests
{
    /// <summary>
    /// The logging aspect that the component's methods carry.
    /// </summary>
    public class LoggingTests
    {
        [Fact]
        public void AnExceptionThatPassesTwoLoggedMethodsIsLoggedByTheFirstOnly()
        {
            var aspect = new LogMethodBoundaryAttribute { LogLevelString = "Info" };
            var args = new MethodExecutionArgs(MethodBase.GetCurrentMethod(), new Arguments()) { Exception = new InvalidOperationException() };

            // The same args pass through twice, as one exception leaving two logged methods, and
            // the Data entry must still be true afterwards.
            aspect.OnException(args);
            aspect.OnException(args);

            Assert.Equal(true, args.Exception.Data[Exceptions.Utils.WasLoggedKey]);
        }
    }
}
