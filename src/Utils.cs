/*
 * Helpers that report version numbers and locate the component's folder through reflection on the
 * executing assembly.
 */
using System;
using System.IO;
using System.Reflection;
using BraroLin.TSC.Printer;

namespace BraroLin.TSC
{
    static class Utils
    {
        #region Свойства

        public static string GetVersion()
        {
            // GetEntryAssembly returns null under an unmanaged host such as a COM client, and then
            // only the library's own version is returned.
            return Assembly.GetExecutingAssembly().GetName().Version + (Assembly.GetEntryAssembly() != null ? "/" + Assembly.GetEntryAssembly().GetName().Version : string.Empty);
        }

        public static string AppDir
        {
            get
            {
                // The directory of the first module's file is the folder holding this assembly.
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            }
        }

        #endregion
    }
}
