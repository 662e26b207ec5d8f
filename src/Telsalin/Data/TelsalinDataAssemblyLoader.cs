/*
 * Tries once to load a companion assembly whose version equals the executing assembly's, and
 * caches the result; later calls return the cached assembly, or null if loading failed.
 */
using System;
using System.Reflection;
using System.Xml.XPath;

namespace Telsalin.Data
{
    public class TelsalinDataAssemblyLoader
    {
        private static int tried = 0;
        private static Assembly ass = null;

        internal static Assembly Load()
        {
            AssemblyName name = null;
            AssemblyName myname;

            if (tried == 0)
            {
                // Set before the attempt, so a failed load is not retried; any exception leaves
                // ass null.
                tried = 1;
                try
                {
                    Assembly executingAssemblies = Assembly.GetExecutingAssembly();
                    myname = executingAssemblies.GetName();
                    name = new AssemblyName();
                    name.Name = "dyalogdata4.5";
                    name.Version = myname.Version;
                    ass = Assembly.Load(name);
                }
                catch (Exception) { }
            }

            return ass;
        }
    }
}
