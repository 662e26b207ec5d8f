/*
 * Holds three run-only dynamic assemblies, for rows, namespaces and handlers, which the static
 * constructor creates once in the current application domain. The getters hand back these
 * builders, so callers share one assembly of each kind.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

public class TelsalinDatabindAssembly
{
    private static AssemblyBuilder _row_assembly;
    private static AssemblyBuilder _ns_assembly;
    private static AssemblyBuilder _handler_assembly;

    private static int count = 0;

    private static void CreateAssemblies()
    {
        AssemblyName aName = new AssemblyName();

        // Each name ends with the value of count, giving _0 while count is 0; the same
        // AssemblyName object is reused with a new Name for each assembly.
        aName.Name = "Telsalin APL Databinding Rows Assembly_" + count;
        _row_assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(aName, AssemblyBuilderAccess.Run);

        aName.Name = "Telsalin APL Databinding Namespace Assembly_" + count;
        _ns_assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(aName, AssemblyBuilderAccess.Run);

        aName.Name = "Telsalin APL Databinding Handler Assembly_" + count;
        _handler_assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(aName, AssemblyBuilderAccess.Run);
    }

    public static AssemblyBuilder GetRowAssembly()
    {
        return _row_assembly;
    }

    public static AssemblyBuilder GetNSAssembly()
    {
        return _ns_assembly;
    }

    public static AssemblyBuilder GetHandlerAssembly()
    {
        return _handler_assembly;
    }

    static TelsalinDatabindAssembly()
    {
        CreateAssemblies();
    }
}
