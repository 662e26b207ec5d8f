/*
 * Tests TelsalinCodeGenerator both as a CodeDOM code generator and as a compiler. Unit builds one
 * small class as a CodeDOM tree, Generate turns it into APL script text, and the first test looks
 * for expected pieces of that text. The second test compiles that script and a snippet to
 * assemblies and loads their types, then compiles a script with an unclosed class and checks the
 * error it reports.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using Telsalin.Compiler;
using Xunit;

public class CodeGeneratorTests
{
    static string Generate(CodeCompileUnit unit)
    {
        var w = new StringWriter();
        ((ICodeGenerator)new TelsalinCodeGenerator()).GenerateCodeFromCompileUnit(unit, w, new CodeGeneratorOptions());
        return w.ToString();
    }

    /// <summary>
    /// Each member of Greeter takes a different generator path: a field, a property with both
    /// accessors, a constructor, and a method whose statements are a call and a construction with
    /// null arguments, a bitwise or, and a string holding a quote and CR LF.
    /// </summary>
    static CodeCompileUnit Unit()
    {
        var c = new CodeTypeDeclaration("Greeter");
        c.Members.Add(new CodeMemberField(typeof(int), "count"));
        var p = new CodeMemberProperty { Name = "Count", Type = new CodeTypeReference(typeof(int)), Attributes = MemberAttributes.Public | MemberAttributes.Final };
        p.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "count")));
        p.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "count"), new CodePropertySetValueReferenceExpression()));
        c.Members.Add(p);
        c.Members.Add(new CodeConstructor { Attributes = MemberAttributes.Public });
        var m = new CodeMemberMethod { Name = "Hello", ReturnType = new CodeTypeReference(typeof(string)), Attributes = MemberAttributes.Public | MemberAttributes.Final };
        m.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "name"));
        m.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Show", new CodePrimitiveExpression(null)));
        m.Statements.Add(new CodeObjectCreateExpression("Box", new CodePrimitiveExpression(null)));
        m.Statements.Add(new CodeBinaryOperatorExpression(new CodePrimitiveExpression(1), CodeBinaryOperatorType.BitwiseOr, new CodePrimitiveExpression(2)));
        m.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression("it's\r\n")));
        c.Members.Add(m);
        var ns = new CodeNamespace("Demo");
        ns.Types.Add(c);
        var unit = new CodeCompileUnit();
        unit.Namespaces.Add(ns);
        return unit;
    }

    [Fact]
    public void GeneratesAClassScript()
    {
        string apl = Generate(Unit());
        Assert.Contains(":Namespace Demo", apl);
        Assert.Contains(":Class Greeter", apl);
        Assert.Contains(":Field", apl);
        Assert.Contains(":Signature set_Count System.Int32 value", apl);
        // The bitwise or of 1 and 2 must come out in parentheses with the escaped symbol between
        // them.
        Assert.Contains("(1\u22282)", apl);
        Assert.Contains("\u2207", apl);
        // The quote in it's is doubled, and CR and LF become character codes 13 and 10 joined to
        // the text with commas.
        Assert.Contains("'it''s',(\u2395UCS 13),(\u2395UCS 10)", apl);
        Assert.Contains(":EndClass", apl);
        Assert.Equal("Greeter", ((ICodeGenerator)new TelsalinCodeGenerator()).CreateValidIdentifier("Greeter"));
    }

    [Fact]
    public void CompilesAGoodScriptAndReportsABadOne()
    {
        // Output goes to a fixed folder under the temp path, so each run writes over the same
        // files.
        string dir = Path.Combine(Path.GetTempPath(), "aplc-test");
        Directory.CreateDirectory(dir);
        string good = Path.Combine(dir, "good.apln"), bad = Path.Combine(dir, "bad.apln");
        File.WriteAllText(good, Generate(Unit()));
        File.WriteAllText(bad, ":Namespace Demo\n:Class Broken\n:EndNamespace\n");
        var compiler = (ICodeCompiler)new TelsalinCodeGenerator();
        CompilerResults ok = compiler.CompileAssemblyFromFile(new CompilerParameters { OutputAssembly = Path.Combine(dir, "good.dll") }, good);
        Assert.False(ok.Errors.HasErrors);
        Assert.NotNull(System.Reflection.Assembly.LoadFrom(ok.PathToAssembly).GetType("Demo.Greeter"));
        // A CodeSnippetCompileUnit carries its script text as is, so this checks that
        // CompileAssemblyFromDom compiles snippet text rather than generating from a tree.
        var snippet = new CodeSnippetCompileUnit(":Namespace Demo\n:Class Snip\n:EndClass\n:EndNamespace");
        CompilerResults fromDom = compiler.CompileAssemblyFromDom(new CompilerParameters { OutputAssembly = Path.Combine(dir, "snip.dll") }, snippet);
        Assert.False(fromDom.Errors.HasErrors);
        Assert.NotNull(System.Reflection.Assembly.LoadFrom(fromDom.PathToAssembly).GetType("Demo.Snip"));
        CompilerResults failed = compiler.CompileAssemblyFromFile(new CompilerParameters { OutputAssembly = Path.Combine(dir, "bad.dll") }, bad);
        CompilerError e = failed.Errors.Cast<CompilerError>().First();
        Assert.Equal(bad, e.FileName);
        Assert.Equal(3, e.Line);
        Assert.Equal("AC0001", e.ErrorNumber);
        Assert.Contains(":EndNamespace closes no namespace", e.ErrorText);
    }
}
