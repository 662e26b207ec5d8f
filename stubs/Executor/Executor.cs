// Replacement for System.CodeDom.Compiler.Executor, which the generator calls to run the APL
// compiler. Mono's takes the whole command line as the name of the program and can't start it;
// this one starts the quoted program with the rest as its arguments, waits, and adds what it wrote
// to outputName and errorName (temporary files when none are named), as the .NET Framework's does.
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;

namespace Telsalin.Compiler
{
	internal static class Executor
	{
		internal static int ExecWaitWithCapture(IntPtr userToken, string cmd, TempFileCollection tempFiles, ref string outputName, ref string errorName)
		{
			string program = cmd, arguments = "";
			if (cmd.StartsWith("\""))
			{
				int end = cmd.IndexOf('"', 1);
				program = cmd.Substring(1, end - 1);
				arguments = cmd.Substring(end + 1);
			}
			// As Windows does, a program named without a folder is looked for beside the application first.
			if (Path.GetFileName(program) == program && File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program)))
				program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program);
			if (string.IsNullOrEmpty(outputName))
				outputName = tempFiles.AddExtension("out");
			if (string.IsNullOrEmpty(errorName))
				errorName = tempFiles.AddExtension("err");
			var info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process p = Process.Start(info))
			{
				var stderr = p.StandardError.ReadToEndAsync();
				string stdout = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				File.AppendAllText(outputName, stdout);
				File.AppendAllText(errorName, stderr.Result);
				return p.ExitCode;
			}
		}
	}
}
