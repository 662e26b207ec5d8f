using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using Telsalin.Compiler;

// Writes an APL class script from a CodeDOM graph, then compiles it and a broken script.
static class Program
{
    static void Main()
    {
        // The graph holds a field, a property with getter and setter, a constructor and a method,
        // so each member kind passes through the generator.
        var c = new CodeTypeDeclaration("Greeter");
        c.Members.Add(new CodeMemberField(typeof(string), "greeting"));
        var p = new CodeMemberProperty { Name = "Greeting", Type = new CodeTypeReference(typeof(string)), Attributes = MemberAttributes.Public | MemberAttributes.Final };
        p.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "greeting")));
        p.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "greeting"), new CodePropertySetValueReferenceExpression()));
        c.Members.Add(p);
        var ctor = new CodeConstructor { Attributes = MemberAttributes.Public };
        ctor.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "greeting"), new CodePrimitiveExpression("Hello")));
        c.Members.Add(ctor);
        var m = new CodeMemberMethod { Name = "Greet", ReturnType = new CodeTypeReference(typeof(string)), Attributes = MemberAttributes.Public | MemberAttributes.Final };
        m.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "name"));
        m.Statements.Add(new CodeMethodReturnStatement(new CodeArgumentReferenceExpression("name")));
        c.Members.Add(m);
        var ns = new CodeNamespace("Demo");
        ns.Types.Add(c);
        var unit = new CodeCompileUnit();
        unit.Namespaces.Add(ns);

        var generator = new TelsalinCodeGenerator();
        // The generated APL goes into a StringWriter, so the same text can be printed and then
        // written to Greeter.apln.
        var apl = new StringWriter();
        ((ICodeGenerator)generator).GenerateCodeFromCompileUnit(unit, apl, new CodeGeneratorOptions());
        Console.WriteLine(apl);

        // CreateDirectory does nothing when the folder exists, and WriteAllText overwrites, so
        // repeated runs reuse the same files.
        string dir = Path.Combine(Path.GetTempPath(), "codedom-example");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "Greeter.apln"), apl.ToString());
        // Broken.apln is the failing case named in the class comment. Its errors print below with
        // line, number and text.
        File.WriteAllText(Path.Combine(dir, "Broken.apln"), ":Class Broken\n\u2207 r\u2190Open\n:EndClass\n");
        foreach (string script in new[] { "Greeter", "Broken" })
        {
            // Each script gets its own output name, so Greeter.dll and Broken.dll never overwrite
            // each other.
            var options = new CompilerParameters { OutputAssembly = Path.Combine(dir, script + ".dll") };
            CompilerResults r = ((ICodeCompiler)generator).CompileAssemblyFromFile(options, Path.Combine(dir, script + ".apln"));
            Console.WriteLine("{0}.apln: {1} error(s)", script, r.Errors.Count);
            foreach (CompilerError e in r.Errors)
                Console.WriteLine("  line {0}, {1}:{2}", e.Line, e.ErrorNumber, e.ErrorText);
            // Types are loaded and listed only when no error was reported. Warnings alone do not
            // set HasErrors, so they do not block this.
            if (!r.Errors.HasErrors)
                foreach (Type t in System.Reflection.Assembly.LoadFrom(r.PathToAssembly).GetTypes())
                    Console.WriteLine("  {0} holds {1}", Path.GetFileName(r.PathToAssembly), t.FullName);
        }
    }
}
