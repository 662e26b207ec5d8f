/*
 * Calls the bridge services through Host.Service as the interpreter would, passing argument
 * structs and slots and reading results back out of them. The services return 1 when they succeed
 * and 0 when they fail; for ExecuteMethod and GetProperty the exception handle of the args then
 * holds the error, which Call turns into a thrown exception. The tests cover construction,
 * overload choice, properties, static values, operators and the assembly cache.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using BRIDGE;
using Telsalin;
using Xunit;
using static Host;

/// <summary>
/// The services as the interpreter calls them: through the function pointers of the table.
/// </summary>
public unsafe class ServiceTests
{
    static readonly sTelsalinInterfaces* s = TelsalinInterpreter.Default.Load("ServiceTests").Interfaces;

    /// <summary>
    /// Reads the pocket a slot points to as type t, or with no target type when t is null.
    /// </summary>
    static object Value(LOCALP* lp, Type t = null) { return BridgeModule.PockToType(s, *(Pocket**)lp, -1, t); }

    static object Call(object target, string name, params object[] args)
    {
        fixed (char* n = name)
        {
            var a = new ExecuteMethodArgs { handle = BridgeModule.SaveObject(target), name = n, args = Slot(args), result = Slot() };
            // A result of 0 rethrows the saved exception, so tests can assert on its type.
            if (Service<del_ExecuteMethod>("ExecuteMethod")(null, s, &a) == 0)
                throw (Exception)BridgeModule.GetSavedObject(a.exception);
            return Value(a.result);
        }
    }

    [Fact]
    public void StringBuilderMadeAppendedAndRead()
    {
        tagGCHANDLE* type;
        fixed (char* name = "System.Text.StringBuilder")
            Assert.Equal(1, Service<del_IsType>("IsType")(null, s, null, name, &type));
        // Load builds the type found by IsType, passing "APL" to its constructor.
        tagGCHANDLE* sb = Service<del_Load>("Load")(null, s, null, null, type, Slot("APL"));
        var o = BridgeModule.GetSavedObject(sb);
        Call(o, "Append", 42);
        Call(o, "Append", '!');
        LOCALP* text = Slot();
        Service<del_doToString>("doToString")(null, s, sb, null, text);
        // Appending 42 and '!' to "APL" gives "APL42!".
        Assert.Equal("APL42!", Value(text));
    }

    public class Overloads
    {
        public string Take(int i) { return "int"; }
        public string Take(double d) { return "double"; }
        public string Take(string t) { return "string"; }
        public string Take(object o, int i) { return "object,int"; }
        public int Number { get; set; }
    }

    [Fact]
    public void OverloadsChosenByArgumentTypes()
    {
        var o = new Overloads();
        // Each argument picks the overload of its own type; the string and int pair reaches
        // Take(object, int), as there is no Take(string, int).
        Assert.Equal("int", Call(o, "Take", 1));
        Assert.Equal("double", Call(o, "Take", 1.5));
        Assert.Equal("string", Call(o, "Take", "x"));
        Assert.Equal("object,int", Call(o, "Take", "x", 2));
        // Too many arguments and an unknown name both fail as MissingMethodException.
        Assert.Throws<MissingMethodException>(() => Call(o, "Take", 1, 2, 3));
        Assert.Throws<MissingMethodException>(() => Call(o, "Give"));
    }

    [Fact]
    public void PropertySetThenReadAndUnknownOneFails()
    {
        var o = new Overloads();
        fixed (char* number = "Number", none = "None")
        {
            var a = new AccessPropertyArgs { handle = BridgeModule.SaveObject(o), name = number, value = Slot(7) };
            Assert.Equal(1, Service<del_SetProperty>("SetProperty")(null, s, &a));
            // A fresh empty slot receives the value read back.
            a.value = Slot();
            Assert.Equal(1, Service<del_GetProperty>("GetProperty")(null, s, &a));
            Assert.Equal(7, Value(a.value));
            a.name = none;
            // An unknown property returns 0 and leaves a MissingMemberException in the args.
            Assert.Equal(0, Service<del_GetProperty>("GetProperty")(null, s, &a));
            Assert.IsType<MissingMemberException>(BridgeModule.GetSavedObject(a.exception));
        }
    }

    [Fact]
    public void DiagnosticsDoublesKeepTheirValuesAndShape()
    {
        Func<string, object> get = name =>
        {
            fixed (char* n = name)
            {
                // A type handle in place of an object handle reads a static property.
                var a = new AccessPropertyArgs { type = BridgeModule.SaveObject(typeof(Diagnostics)), name = n, value = Slot() };
                Assert.Equal(1, Service<del_GetProperty>("GetProperty")(null, s, &a));
                return Value(a.value);
            }
        };
        // Values at the limits, NaN and negative infinity come back unchanged, as a scalar, a
        // vector or a 2 by 1 matrix.
        Assert.Equal(new[] { double.MinValue, double.MaxValue }, get("Doubles_1"));
        Assert.True(double.IsNaN((double)get("NaNs_0")));
        var nans = (double[])get("NaNs_1");
        Assert.True(double.IsNaN(nans[0]) && double.IsNegativeInfinity(nans[1]));
        var matrix = (double[,])get("NaNs_2");
        Assert.Equal(new[] { 2, 1 }, new[] { matrix.GetLength(0), matrix.GetLength(1) });
        Assert.True(double.IsNaN(matrix[0, 0]) && double.IsNegativeInfinity(matrix[1, 0]));
    }

    [Fact]
    public void OperatorsBetweenTwoValues()
    {
        tagGCHANDLE* l = BridgeModule.SaveObject(TimeSpan.FromMinutes(90)), r = BridgeModule.SaveObject(TimeSpan.FromMinutes(30));
        LOCALP* res = Slot();
        // Operator 0 on 90 and 30 minutes gives 120 minutes, two hours; operator 7 leaves 0 in the
        // slot.
        Assert.Equal(1, Service<del_RunOperator>("RunOperator")(null, s, null, l, r, res, 0));
        Assert.Equal(TimeSpan.FromHours(2), Value(res));
        Assert.Equal(1, Service<del_RunOperator>("RunOperator")(null, s, null, l, r, res, 7));
        Assert.Equal(0, Value(res));
        // The monadic form on 30 minutes gives minus 30.
        Assert.Equal(1, Service<del_RunmOperator>("RunmOperator")(null, s, res, r, 0));
        Assert.Equal(TimeSpan.FromMinutes(-30), Value(res));
        // A TimeSpan paired with a plain object makes the call return 0.
        Assert.Equal(0, Service<del_RunOperator>("RunOperator")(null, s, null, l, BridgeModule.SaveObject(new object()), res, 0));
    }

    [Fact]
    public void AssemblyCacheSearches()
    {
        foreach (bool suppressed in new[] { false, true })
        {
            // The list holds the same assembly twice and a null, yet the exact search below finds
            // one name.
            var cache = new AssemblyCache(new[] { typeof(Diagnostics).Assembly, null, typeof(Diagnostics).Assembly }, suppressed);
            var exact = new List<string>();
            cache.SearchExactMatch("Telsalin.Diagnostics", exact);
            Assert.Equal(new[] { "Telsalin.Diagnostics" }, exact);
            var partial = new List<string>();
            // Telsalin.Data.Telsalin matches the row type in Telsalin.Data but not Diagnostics.
            cache.SearchPartialMatch("Telsalin.Data.Telsalin", partial);
            Assert.Contains("Telsalin.Data.TelsalinDataObservableRow", partial);
            Assert.DoesNotContain("Telsalin.Diagnostics", partial);
            Assert.True(cache.ContainsNamespace("Telsalin.Data"));
            Assert.False(cache.ContainsNamespace("System"));
            // A builder added once the caches are built has none, and searches pass it by.
            cache.FilterDynamicAssemblies(AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Added" + suppressed), AssemblyBuilderAccess.Run), 1);
            exact.Clear();
            partial.Clear();
            cache.SearchExactMatch("Telsalin.Diagnostics", exact);
            cache.SearchPartialMatch("Telsalin.Diag", partial);
            Assert.Equal(new[] { "Telsalin.Diagnostics" }, exact);
            Assert.Contains("Telsalin.Diagnostics", partial);
        }
    }
}
