// Stand-in for the APL compiler that TelsalinCodeGenerator.Compile runs. It compiles no APL: it
// reads the .apln scripts named on its command line, reports structural errors (a :Namespace,
// :Class or function left open or closed without being opened) to the -e: file in the form
// "file(line,col) : error CODE: text", and otherwise writes the assembly named by -o: holding the
// :Namespace/:Class types the scripts declare.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;

static class Program
{
    static int Main(string[] args)
    {
        var files = new List<string>();
        string output = null, errors = null;
        foreach (string a in args)
        {
            if (a.StartsWith("-o:"))
                output = a.Substring(3).Trim('"');
            else if (a.StartsWith("-e:"))
                errors = a.Substring(3).Trim('"');
            else if (!a.StartsWith("-"))
                files.Add(a);
        }
        var messages = new List<string>();
        var classes = new List<string>();
        foreach (string file in files)
            Check(file, messages, classes);
        if (errors != null)
            File.WriteAllLines(errors, messages);
        else
            messages.ForEach(Console.WriteLine);
        if (messages.Count > 0 || output == null)
            return 1;
        var name = new AssemblyName(Path.GetFileNameWithoutExtension(output));
        string dir = Path.GetDirectoryName(Path.GetFullPath(output));
        AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, dir);
        ModuleBuilder mb = ab.DefineDynamicModule(name.Name, Path.GetFileName(output));
        foreach (string c in classes)
            mb.DefineType(c, TypeAttributes.Public | TypeAttributes.Class).CreateType();
        ab.Save(Path.GetFileName(output));
        return 0;
    }

    /// <summary>
    /// Follows the nesting of :Namespace, :Class and functions (between two dels) in one script.
    /// </summary>
    static void Check(string file, List<string> messages, List<string> classes)
    {
        var open = new Stack<KeyValuePair<string, string>>();
        var opened = new Stack<int>();
        string[] lines = File.ReadAllLines(file);
        for (int n = 0; n < lines.Length; n++)
        {
            string line = Regex.Replace(lines[n], "\u235D.*|'[^']*'", "").Trim();
            Match m = Regex.Match(line, @"^:(Namespace|Class)\s+([\w.]+)", RegexOptions.IgnoreCase);
            string end = Regex.Match(line, @"^:End(Namespace|Class)\b", RegexOptions.IgnoreCase).Groups[1].Value;
            if (m.Success)
            {
                string kind = m.Groups[1].Value.ToLower(), full = m.Groups[2].Value;
                foreach (var o in open)
                    full = o.Value + "." + full;
                open.Push(new KeyValuePair<string, string>(kind, full));
                opened.Push(n);
                if (kind == "class")
                    classes.Add(full);
            }
            else if (end != "" || line.StartsWith("\u2207") && open.Count > 0 && open.Peek().Key == "function")
            {
                string kind = end == "" ? "function" : end.ToLower();
                if (open.Count == 0 || open.Peek().Key != kind)
                {
                    messages.Add(string.Format("{0}({1},1) : error AC0001: {2} closes no {3}", file, n + 1, line, kind));
                }
                else
                {
                    open.Pop();
                    opened.Pop();
                }
            }
            else if (line.StartsWith("\u2207"))
            {
                open.Push(new KeyValuePair<string, string>("function", line));
                opened.Push(n);
            }
        }
        while (open.Count > 0)
        {
            var o = open.Pop();
            messages.Add(string.Format("{0}({1},1) : error AC0002: {2} {3} is not closed", file, opened.Pop() + 1, o.Key, o.Value));
        }
    }
}
