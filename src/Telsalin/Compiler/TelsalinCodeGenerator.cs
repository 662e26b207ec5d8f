using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.Win32;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using APLType = TelsalinNet.AV;

namespace Telsalin.Compiler
{
	public class TelsalinCodeGenerator : CodeCompiler
	{
		private int UsingInitted;
		private uint CompilerVersion;
		bool EmitPragmas;

		private bool Is64Bit()
		{
			string currentAssemblyCodeBase = typeof(Int32).Assembly.CodeBase;
			return (Int32)(-1) != currentAssemblyCodeBase.IndexOf("/Framework64/");
		}

		private uint GetCompilerVersion()
		{
			string fullPath=Environment.GetEnvironmentVariable("PATH");
			string[] paths=fullPath.Split(new char[] {';'});
			foreach(string Path in paths) 
			{
				string Exe=Path + "\\" + CompilerName;
				if(File.Exists(Exe))
				{
					try
					{
						FileVersionInfo iVer=FileVersionInfo.GetVersionInfo(Exe);
						return (uint)((iVer.ProductMajorPart<<16)+iVer.ProductMinorPart);
					}
					catch(Exception)
					{
						continue;
					}					
				}
			}
			
			return 0;
		}

		public TelsalinCodeGenerator() : base()
		{
			CompilerVersion = GetCompilerVersion();
			string en=System.Configuration.ConfigurationManager.AppSettings["TelsalinCompilerEmitPragmas"];
			EmitPragmas=true;

			if(!string.IsNullOrEmpty(en))
				EmitPragmas = bool.Parse(en);
		}

		static bool IsWorkspace(string file)
		{
			file = file.ToUpper();
			return file.EndsWith(".DWS");
        }

		protected override CompilerResults FromDom(CompilerParameters p, CodeCompileUnit e)
		{
			if( e is CodeSnippetCompileUnit )
			{
				CodeSnippetCompileUnit U = e as CodeSnippetCompileUnit;
				string fileName = U.LinePragma == null ? "" : U.LinePragma.FileName;

				if( IsWorkspace(fileName) )
					return FromFile(p,fileName);
			}
		
			return base.FromDom(p, e);
		}

		protected override System.CodeDom.Compiler.CompilerResults FromDomBatch(System.CodeDom.Compiler.CompilerParameters p, System.CodeDom.CodeCompileUnit[] e)
		{
			return base.FromDomBatch (p, e);
		}

		protected string QuoteSnippetStringAPLStyle(string value)
		{
		    char[] str = value.ToCharArray();
			StringBuilder sb = new StringBuilder(value.Length + 5);

			int inquote = 0;
			int justout = 0;
			int l = str.Length;

			if( l==0 )
			{
				sb.Append(APLType.U(APLType.I.quote));
				sb.Append(APLType.U(APLType.I.quote));
			}
			else if ( l==1 )
			{
				sb.Append(APLType.U(APLType.I.lparen));
				sb.Append(APLType.U(APLType.I.ravel));
			}

			for(int i=0;i<l;++i)
				switch(str[i])
				{
					case (char)0x0d:
						if( inquote % 2 > 0)
						{
							sb.Append(APLType.U(APLType.I.quote));
							++inquote;
							sb.Append(",");
						}
						else if( justout > 0)
							sb.Append(",");
						sb.Append(APLType.Indexed(APLType.I.cr, true));
						justout = 1;
						break;
					case (char)0x09:
						if( inquote % 2 > 0)
						{
							sb.Append(APLType.U(APLType.I.quote));
							++inquote;
							sb.Append(",");
						}
						else if( justout > 0)
							sb.Append(",");
						sb.Append(APLType.Indexed(APLType.I.tab, true));
						justout = 1;
						break;
					case (char)0x00:
						if( inquote % 2 > 0)
						{
							sb.Append(APLType.U(APLType.I.quote));
							++inquote;
							sb.Append(",");
						}
						else if( justout > 0)
							sb.Append(",");
						sb.Append(APLType.Indexed(APLType.I.nul, true));
						justout = 1;
						break;
					case (char)0x0a:
						if( inquote % 2 > 0)
						{
							sb.Append(APLType.U(APLType.I.quote));
							++inquote;
							sb.Append(",");
						}
						else if( justout > 0)
							sb.Append(",");
						sb.Append(APLType.Indexed(APLType.I.lf, true));
						justout = 1;
						break;
					case '"':
						if( justout > 0)
							sb.Append(",");

						if( inquote % 2 == 0)
						{
							sb.Append(APLType.U(APLType.I.quote));
							++inquote;
						}
						sb.Append("\"");
						justout = 0;
						break;
					case '\'':
						if( justout > 0)
							sb.Append(",");

						if( inquote % 2 == 0)
						{
							sb.Append(APLType.U(APLType.I.quote));
							++inquote;
						}
						sb.Append("''");
						justout = 0;
						break;
					case '\\':
						if( justout > 0)
							sb.Append(",");

						if( inquote % 2 == 0)
						{
							sb.Append(APLType.U(APLType.I.quote));
							++inquote;
						}
						sb.Append("\\");
						justout = 0;
						break;
					default:
						if( justout > 0)
							sb.Append(",");

						if( inquote % 2 == 0)
						{
							sb.Append(APLType.U(APLType.I.quote));
							++inquote;
						}
						sb.Append(str[i]);

						justout = 0;
						break;
				}

			if( inquote % 2 > 0)
			{
				sb.Append(APLType.U(APLType.I.quote));
				++inquote;
			}

			if( l == 1 )
				sb.Append(APLType.U(APLType.I.rparen));

			return sb.ToString();
		}

		private string GenerateFileNames(string[] FileNames)
		{
			string s="";
			foreach (string FileName in (string[])FileNames)
			{		
				s += "\"";
				s += FileName;
				s += "\" ";
			}   
			return s;
		}

		private string QuoteSnippetStringVerbatimStyle(string value, bool escapeUnicode)
		{
			char[] str = value.ToCharArray();
			StringBuilder sb = new StringBuilder(value.Length + 5);

			// Add the verbatim quoting token.
			sb.Append("@\"");

			for (int i = 0; i < str.Length; i++)
			{
				if (str[i] == '\"')
					sb.Append('\"');
				sb.Append(str[i]);
			}

			// Close the received value
			sb.Append("\"");
			return sb.ToString();
		}

		private string GetCompilerFullPath()
		{
			string bindir = System.Configuration.ConfigurationManager.AppSettings["TelsalinBinDirectory"];
			if (bindir != null)
				return Path.Combine(bindir, CompilerName);

			//"TelsalinCompilerFullPath" is an appSetting that points to the location of the 
			//Telsalin Compiler e.g. "C:\Program Files\Telsalin\Telsalin APL 14.1(64-bit Unicode)\dyalogc.exe"
			string p = System.Configuration.ConfigurationManager.AppSettings["TelsalinCompilerFullPath"];
			if (p != null)
				return p;

			return CompilerName;
		}

		protected override string QuoteSnippetString(string value)
		{
			return QuoteSnippetStringAPLStyle(value);
		}

		internal void Compile(CompilerParameters options, CompilerResults results, string arguments, ref string outputFile, ref int nativeReturnValue)
		{
			string stdout=null;
			outputFile = options.TempFiles.AddExtension("out");

			string compilerFullPath=GetCompilerFullPath();

			arguments += " -nomessages";
			arguments += " -framework";
			arguments += " ";
			arguments += options.CompilerOptions;
			arguments += " ";
			arguments += " ";
			arguments += System.Configuration.ConfigurationManager.AppSettings["TelsalinCompilerOptions"];
			arguments += " ";
			arguments += " ";
			if( !options.IncludeDebugInformation )
				arguments +=" -runtime";
			arguments += " -t:library";
			arguments += " -o:";
			arguments += "\"";
			arguments += options.OutputAssembly;
			arguments += "\" ";
			arguments += " -e:";
			arguments += "\"";
			arguments += outputFile;
			arguments += "\" ";

			if(options.Win32Resource != null)
			{
				arguments += " -res:";
				arguments += "\"";
				arguments += options.Win32Resource;
				arguments += "\" ";
			}
            
			// Add source code dependencies
			foreach(string dep in options.ReferencedAssemblies)
			{
				arguments += " -r:";
				arguments += "\"";
				arguments += dep;
				arguments += "\"";
			}
			nativeReturnValue = Executor.ExecWaitWithCapture(options.UserToken, "\"" + compilerFullPath + "\" " + arguments, options.TempFiles, ref outputFile, ref stdout);

        }

		//Called by FromFile in turn called by CreateResults
		protected override CompilerResults FromFileBatch(CompilerParameters options,string[] fileNames) 
		{
			string outputFile = null;
			int nativeReturnValue = 0;

			CompilerResults results=new CompilerResults(options.TempFiles);

			if( options.OutputAssembly == null || options.OutputAssembly.Length == 0 ) 
			{
				options.OutputAssembly = results.TempFiles.AddExtension("dll",!options.GenerateInMemory);
			} 
			results.TempFiles.AddExtension("pdb");

			string arguments=GenerateFileNames(fileNames);
			Compile(options, results, arguments, ref outputFile, ref nativeReturnValue);
            
			results.NativeCompilerReturnValue=nativeReturnValue;

			FileStream output=new FileStream(outputFile, FileMode.Open, FileAccess.Read);

			if(output.Length>0)
			{
				StreamReader s=new StreamReader(output);
				while( (outputFile = s.ReadLine() ) != null)
				{
					results.Output.Add(outputFile);

					Match m = outputReg.Match(outputFile);
					if( m.Success )
					{
						string[] sa = outputFile.Split(')');
						CompilerError ce = new CompilerError();
						ce.Column = 0;
						ce.IsWarning = false;

						outputFile = sa[1];
						string[] bla=sa[0].Split('(');
						ce.FileName = bla[0];
						bla = bla[1].Split(',');
						ce.Line = Convert.ToInt32(bla[0]);
						sa = outputFile.Split(':');
						bla = sa[1].Split(' ');
						ce.ErrorNumber = bla[2];
						ce.ErrorText = sa[2];
						for(int i = 3; i < sa.Length;++i)
							ce.ErrorText = ce.ErrorText + ':' + sa[i];

						results.Errors.Add(ce);
					}
				};
			}
			output.Close();

			if( !results.Errors.HasErrors && options.GenerateInMemory )
			{
				FileStream fs = new FileStream(options.OutputAssembly, FileMode.Open, FileAccess.Read, FileShare.Read);
				try 
				{
					int programSize = (int) fs.Length;
					byte [] bytes = new byte[programSize];
					fs.Read(bytes, 0, programSize);
					results.CompiledAssembly = Assembly.Load(bytes);
				} 
				finally 
				{
					fs.Close();
				}
			}
			else
			{
				results.PathToAssembly = options.OutputAssembly;
			}
            
			return results;
		}

		protected override string CmdArgsFromParameters(CompilerParameters options) {
			StringBuilder sb=new StringBuilder(128);

			if( options.GenerateExecutable ) {
				sb.Append("/t:exe ");
				if( options.MainClass != null && options.MainClass.Length > 0 ) {
					sb.Append("/main:");
					sb.Append(options.MainClass);
					sb.Append(" ");
				}
			} else {
				sb.Append("/t:library ");
			}

			foreach (string dep in options.ReferencedAssemblies) {
				sb.Append("/R:");
				sb.Append("\"");
				sb.Append(dep);
				sb.Append("\"");
				sb.Append(" ");
			}

			sb.Append("/out:");
			sb.Append("\"");
			sb.Append(options.OutputAssembly);
			sb.Append("\"");
			sb.Append(" ");

			if( options.IncludeDebugInformation ) {
				sb.Append("/D:DEBUG ");
				sb.Append("/debug+ ");
			} else {
				sb.Append("/debug- ");
			}

			return sb.ToString();
		}

		protected override void OutputType(CodeTypeReference typeRef)
		{
			Output.Write(typeRef.BaseType);
		}
		
		protected virtual void OutputAPLExpressionList(CodeExpressionCollection ex)
		{		
			foreach (CodeExpression e in ex)
				if (e != null)
					Output.Write(e);	
				else
					OutputNullObject();
				
			Output.Write(" ");
		}

		protected override void GenerateArrayCreateExpression(CodeArrayCreateExpression e)
		{
			CodeExpressionCollection dims = e.Initializers;

			Output.Write(e.Size);
			APLType.Write(Output, APLType.I.rho);
			APLType.Write(Output, APLType.I.zero);

			if (dims.Count > 0)
			{
				APLType.Write(Output, APLType.I.lhs);
				OutputExpressionList(dims, true);
			}
		}

		protected override void GenerateBaseReferenceExpression(CodeBaseReferenceExpression e)
		{
			APLType.Write(Output, APLType.I.quad);
			Output.Write("BASE");
		}

		protected override void GenerateCastExpression(CodeCastExpression e)
		{
			if (e.TargetType.BaseType != "System.Int32" &&
				e.TargetType.BaseType != "System.Double" &&
				e.TargetType.BaseType != "System.Single" &&
				e.TargetType.BaseType != "System.Boolean" &&
				e.TargetType.BaseType != "System.Int16" &&
				e.TargetType.BaseType != "System.Int8")
			{
				APLType.Write(Output, APLType.I.lparen);
				OutputType(e.TargetType);
				APLType.Write(Output, " ");
				APLType.Write(Output, APLType.I.quad);
				APLType.Write(Output, "DR ");
				GenerateExpression(e.Expression);
				APLType.Write(Output, APLType.I.rparen);
			}
			else
				GenerateExpression(e.Expression);
		}

		protected override void GenerateDelegateCreateExpression(CodeDelegateCreateExpression e)
		{
			APLType.Write(Output, APLType.I.quad);
			Output.Write("OR ");
			APLType.Write(Output, APLType.I.quote);
			Output.Write(e.MethodName);
			APLType.Write(Output, APLType.I.quote);
		}

		protected override void GenerateFieldReferenceExpression(CodeFieldReferenceExpression e)
		{
			if (e.TargetObject != null)
			{
				if (!(e.TargetObject is CodeThisReferenceExpression))
				{
					GenerateExpression(e.TargetObject);
					Output.Write(".");
				}
			}
			Output.Write(e.FieldName);
		}

		protected override void GenerateArrayIndexerExpression(CodeArrayIndexerExpression e)
		{
			GenerateExpression(e.TargetObject);
			Output.Write("[");

			for (int i = 0; i < e.Indices.Count; i++)
			{
				APLType.Write(Output, APLType.I.quad);
				Output.Write("IO+");
				GenerateExpression(e.Indices[i]);

				if (i != e.Indices.Count - 1)
					APLType.Write(Output, APLType.I.semicolon);
			}
			Output.Write("]");
		}

		protected override void GenerateIndexerExpression(CodeIndexerExpression e)
		{
			GenerateExpression(e.TargetObject);
			Output.Write(".({3=");
			APLType.Write(Output, APLType.I.quad);
			Output.Write("WX:Item[");
			APLType.Write(Output, APLType.I.omega);
			Output.Write("] ");
			APLType.Write(Output, APLType.I.diamond);
			Output.Write(" Item ");
			APLType.Write(Output, APLType.I.omega);
			Output.Write("}");
			GenerateExpression(e.Indices[0]);
			Output.Write(")");
		}

		protected override void OutputExpressionList(CodeExpressionCollection expressions, bool fNewlineBetweenItems)
		{
			IEnumerator en = expressions.GetEnumerator();
			while (en.MoveNext())
			{
				Output.Write("(");
				GenerateExpression((CodeExpression)en.Current);
				Output.Write(")");
			}
		}

		protected override void GenerateSnippetExpression(CodeSnippetExpression e) 
		{
			InsertedLineCount += 1 + CountLines(e.Value);
			Output.Write(e.Value);
		}

		void OutputNullObject()
		{
			APLType.Write(Output, APLType.I.quad);
			Output.Write("NULL ");
		}

		protected override void GenerateMethodInvokeExpression(CodeMethodInvokeExpression e)
		{
			GenerateExpression(e.Method);

			if("AddWrappedFileDependencies" == e.Method.MethodName || "GetWrappedFileDependencies" == e.Method.MethodName)
			{
				APLType.Write(Output, " ByRef.ToStringVector ");
				APLType.Write(Output, APLType.I.enclose);
			}

			if (e.Parameters.Count == 1) 
			{
				CodeExpression ce = e.Parameters[0];

				if (ce.GetType()==typeof(CodePrimitiveExpression))
				{
					object o = ((CodePrimitiveExpression)ce).Value;

					if (o != null && o.GetType()==typeof(string) )
					{
						APLType.Write(Output, APLType.I.enclose);
						Output.Write(QuoteSnippetString((string)o));
						return;
					}
				}
			}

			OutputExpressionList(e.Parameters);
			return;
		}

		protected override void GenerateDelegateInvokeExpression(CodeDelegateInvokeExpression e)
		{
			if (e.TargetObject != null) 
			{
				GenerateExpression(e.TargetObject);
			}
			Output.Write("(");
			OutputExpressionList(e.Parameters);
			Output.Write(")");
		}

		protected override void GenerateObjectCreateExpression(CodeObjectCreateExpression e)
		{
			Output.Write("(");
			APLType.Write(Output, APLType.I.quad);
			Output.Write("new ");
			Output.Write(e.CreateType.BaseType);

			if ((e.Parameters != null) && (e.Parameters.Count > 0))
			{
				Output.Write("(");
				if (e.Parameters.Count == 1)
				{
					CodeExpression p = e.Parameters[0];

					if (p.GetType()==typeof(CodePrimitiveExpression))
					{
						object o = ((CodePrimitiveExpression)p).Value;

						if (o != null && o.GetType()==typeof(string))
							APLType.Write(Output, APLType.I.enclose);
					}
				}
				OutputExpressionList(e.Parameters);
				Output.Write(")");
			}
			Output.Write(")");
		}

		protected string GetNullToken()
		{
			StringBuilder sb=new StringBuilder();

			sb.Append(APLType.U(APLType.I.quad)); //quad
			sb.Append(APLType.U(APLType.I.N)); //N
			sb.Append(APLType.U(APLType.I.U)); //U
			sb.Append(APLType.U(APLType.I.L)); //L
			sb.Append(APLType.U(APLType.I.L)); //L
			
			return sb.ToString();
		}

		protected override string NullToken
		{
			get { return GetNullToken(); }
		}

		protected override void GenerateThisReferenceExpression(CodeThisReferenceExpression e)
		{
			APLType.Write(Output, APLType.I.quad);
			APLType.Write(Output, "THIS");
		}

		protected override void GenerateIterationStatement(CodeIterationStatement e)
		{
			GenerateStatement(e.InitStatement);
			Output.WriteLine("");
			Output.Write(":While ");
			GenerateExpression(e.TestExpression);
			Output.WriteLine("");
			GenerateCodeStatements(e.Statements);
			GenerateStatement(e.IncrementStatement);
			Output.WriteLine(":EndWhile");
		}

		protected override void GenerateThrowExceptionStatement(CodeThrowExceptionStatement e)
		{
			Output.Write("throw ");
			GenerateExpression(e.ToThrow);
		}

		protected override void GenerateComment(CodeComment e)
		{
			APLType.Write(Output, APLType.I.comment);
			APLType.Write(Output, " ");
			Output.WriteLine(e.Text);
		}	

		protected override void GenerateMethodReturnStatement(CodeMethodReturnStatement e)
		{
			APLType.Write(Output, "r");
			APLType.Write(Output, APLType.I.lhs);
			GenerateExpression(e.Expression);
		}

		int InCondition=0;
		int InsertedLineCount=0;

		protected override void GenerateConditionStatement(CodeConditionStatement e)
		{
			InCondition = 1;
			Output.Write(":If ");
			GenerateExpression(e.Condition);
			OutputBlankLine("1");

			Indent++;
			GenerateCodeStatements(e.TrueStatements);
			Indent--;

			CodeStatementCollection cs=e.FalseStatements;

			if (cs.Count > 0)
			{
				Output.WriteLine(":Else");
				Indent++;
				GenerateCodeStatements(e.FalseStatements);
				Indent--;
			}
			Output.WriteLine(":EndIf");
			InCondition = 0;
		}

		protected override void GenerateTryCatchFinallyStatement(CodeTryCatchFinallyStatement e)
		{
		}

		protected override void GenerateAssignStatement(CodeAssignStatement e)
		{
			GenerateExpression(e.Left);
			APLType.Write(Output, APLType.I.lhs);
			if (e.Left is CodeArrayIndexerExpression)
				APLType.Write(Output, APLType.I.enclose);
			GenerateExpression(e.Right);
		}

		private static int CountLines(string s)
		{
			char[] ca = s.ToCharArray();
			int lines = 0;
			foreach (char c in ca)
				if (c == '\n')
					++lines;
			return lines;
		}

		protected override void GenerateSnippetCompileUnit(CodeSnippetCompileUnit e)
		{
			if (e.LinePragma != null)
				GenerateLinePragmaStart(e.LinePragma);

			InsertedLineCount += 1 + CountLines(e.Value);
			Output.WriteLine(e.Value);

			if (e.LinePragma != null)
				GenerateLinePragmaEnd(e.LinePragma);
		}

		protected override void GenerateSnippetStatement(CodeSnippetStatement e)
		{
			InsertedLineCount += 1 + CountLines(e.Value);
			Output.WriteLine( e.Value);
		}

		protected override void GenerateVariableDeclarationStatement(CodeVariableDeclarationStatement e)
		{
			if (InCondition==0)
			{
				APLType.Write(Output, APLType.I.semicolon);
				OutputTypeNamePair(e.Type, e.Name);
				if (e.InitExpression != null)
				{
					APLType.Write(Output, APLType.I.lhs);
					GenerateExpression(e.InitExpression);
						OutputBlankLine("3");
				}
			}
			else
			{
				if (e.InitExpression != null)
				{
					APLType.Write(Output, e.Name);
					APLType.Write(Output, APLType.I.lhs);
					GenerateExpression(e.InitExpression);
					OutputBlankLine("4");
				}
			}
		}
		
		protected override void GenerateLinePragmaStart(CodeLinePragma e)
		{
			if( EmitPragmas )
			{		
				APLType.Write(Output, APLType.I.comment);
				Output.Write(":Pragma Line ");
				Output.Write(e.LineNumber);
				Output.Write(" ");
				APLType.Write(Output, APLType.I.inverted_commas);
				Output.Write(e.FileName);
				APLType.Write(Output, APLType.I.inverted_commas);
				Output.WriteLine("");
			}
		}
		
		protected override void GenerateLinePragmaEnd(CodeLinePragma e)
		{
			if( EmitPragmas )
			{
				OutputBlankLine("5");
				APLType.Write(Output, APLType.I.comment);
				Output.Write(":Pragma Line End ");
				Output.Write(e.LineNumber);
				Output.Write(" (");
				Output.Write(InsertedLineCount);
				Output.Write(" inserted)");
				Output.Write(" ");
				APLType.Write(Output, APLType.I.inverted_commas);
				Output.Write(e.FileName);
				APLType.WriteLine(Output, APLType.I.inverted_commas);

				InsertedLineCount = 0;
			}
		}

		private void OutputScopeString(MemberAttributes attrs)
		{
			switch (attrs & MemberAttributes.ScopeMask)
			{
				case MemberAttributes.Abstract:
					APLType.Write(Output, "abstract ");
					break;
				case MemberAttributes.Static:
					APLType.Write(Output, "static ");
					break;
				case MemberAttributes.Override:
					APLType.Write(Output, "override ");
					break;
				case MemberAttributes.Private:
					APLType.Write(Output, "private ");
					break;
				default:
					APLType.Write(Output, "overridable ");
					break;
			}
		}

		protected override void OutputMemberScopeModifier(MemberAttributes attrs)
		{
			APLType.Write(Output, ":Scope ");
			OutputScopeString(attrs);
			OutputBlankLine("6");
		}

		private void OutputAccessString(MemberAttributes attrs)
		{
			switch (attrs & MemberAttributes.AccessMask)
			{
				case MemberAttributes.Assembly:
					APLType.Write(Output, "internal ");
					break;
				case MemberAttributes.FamilyAndAssembly:
					APLType.Write(Output, "internal ");
					break;
				case MemberAttributes.Family:
					APLType.Write(Output, "public ");
					break;
				case MemberAttributes.FamilyOrAssembly:
					APLType.Write(Output, "public ");
					break;
				case MemberAttributes.Private:
					APLType.Write(Output, "private ");
					break;
				case MemberAttributes.Public:
					APLType.Write(Output, "public ");
					break;
			}

			switch (attrs & MemberAttributes.ScopeMask)
			{
				case MemberAttributes.Abstract:
					APLType.Write(Output, "abstract ");
					break;
				case MemberAttributes.Final:
					APLType.Write(Output, "final ");
					break;
				case MemberAttributes.Static:
					APLType.Write(Output, "shared ");
					break;
				case MemberAttributes.Override:
					APLType.Write(Output, "override ");
					break;
				case MemberAttributes.Private:
					APLType.Write(Output, "private ");
					break;
				default:
					APLType.Write(Output, "overridable ");
					break;
			}
		}

		protected override void OutputMemberAccessModifier(MemberAttributes attrs)
		{
			APLType.Write(Output, ":Access ");
			OutputAccessString(attrs);
			OutputBlankLine();
		}

		private bool IsNumericType(string type)
		{
			System.Type t=System.Type.GetType(type);
			return (t!=null) && ((t==typeof(System.Int16))||(t==typeof(System.Int32))||(t==typeof(System.Int64))||(t==typeof(System.Double))||(t==typeof(System.Boolean))||(t==typeof(System.Byte))||(t==typeof(System.SByte)));
		}

		protected override void GenerateField(CodeMemberField e)
		{
			if( IsCurrentDelegate || IsCurrentInterface )
				return;
            
			if( IsCurrentEnum ) 
			{
				Output.Write(e.Name);
				if( e.InitExpression != null ) 
				{
					APLType.Write(Output, APLType.I.lhs);
					GenerateExpression(e.InitExpression);
					OutputBlankLine("8");
				}
				Output.WriteLine(",");
			} 
			else 
			{
				OutputAttributeDeclarations(e.CustomAttributes);
				APLType.Write(Output, ":Field ");
				OutputAccessString(e.Attributes);
				APLType.Write(Output, " ");
				APLType.Write(Output, e.Type.BaseType);
				APLType.Write(Output, " ");
				APLType.Write(Output, e.Name);

				if ( e.InitExpression == null )
				{
					if (IsNumericType(e.Type.BaseType))
					{
						APLType.Write(Output, APLType.I.lhs);
						APLType.Write(Output, APLType.I.zero);
					}
				}
				else
				{
					APLType.Write(Output, APLType.I.lhs);
					GenerateExpression(e.InitExpression);
				}
			}
		}
		
		protected override void GenerateSnippetMember(CodeSnippetTypeMember e)
		{
			InsertedLineCount += -1 + CountLines(e.Text);
			Output.Write(e.Text);
		}
		
		void OutputLamp()
		{
			APLType.Write(Output, APLType.I.comment);
		}

		void OutputCommentLine(string text)
		{
			OutputLamp();
			Output.WriteLine(text);
		}

		void OutputBlankLine(string text)
		{
			OutputCommentLine(text);
		}

		void OutputBlankLine()
		{
			Output.WriteLine();
		}

		void OutputComment(string text)
		{
			OutputLamp();
			Output.Write(text);
		}

		protected override void OutputAttributeDeclarations(CodeAttributeDeclarationCollection ca)
		{}

		private void AutoGeneratedComment()
		{
			Output.WriteLine();
			OutputLamp();
			Output.WriteLine(" Automatically generated function. Do not modify.");
		}

		void SetIOML()
		{
		}

		private void OutputSignature(string Name, CodeTypeReference ReturnType, CodeParameterDeclarationExpressionCollection args)
		{
			APLType.Write(Output, ":Signature ");
			if( ReturnType != null && ReturnType.BaseType != "System.Void" ) 
			{
				Output.Write(ReturnType.BaseType);
				APLType.Write(Output, APLType.I.lhs);
			}
			Output.Write(Name);
			Output.Write(" ");
			if ( args.Count > 0 )
			{
				bool first = true;

				foreach (CodeParameterDeclarationExpression arg in args)
				{
					if( !first ) APLType.Write(Output,",");
					first = false;
					APLType.Write(Output, arg.Type.BaseType.ToString());
					APLType.Write(Output, " ");
					APLType.Write(Output, arg.Name);
				}
			}
			OutputBlankLine();
		}

		private void GenerateFnHeader(string Name, CodeStatementCollection lines, CodeParameterDeclarationExpressionCollection args, MemberAttributes attrs, CodeTypeReference ReturnType) 
		{
			//Telsalin Header:
			//args declaration
			//Local var declarations for each line

			if (args.Count > 0) 
				Output.Write(" args");

			APLType.Write(Output, APLType.I.semicolon);

			APLType.Write(Output, APLType.I.quad);
			Output.Write("IO");

			APLType.Write(Output, APLType.I.semicolon);

			APLType.Write(Output, APLType.I.quad);
			Output.Write("ML");
			foreach (CodeStatement command in lines) 
			{
				if (command is CodeVariableDeclarationStatement) 
				{
					CodeVariableDeclarationStatement cvdc = (CodeVariableDeclarationStatement)command;
					APLType.Write(Output, APLType.I.semicolon);
					APLType.Write(Output, cvdc.Name);
				}
			}
			foreach (CodeParameterDeclarationExpression cpd in args) 
			{
				APLType.Write(Output, APLType.I.semicolon);
				APLType.Write(Output, cpd.Name);
			}
			AutoGeneratedComment();
			OutputBlankLine();
			OutputSignature(Name, ReturnType, args);
			OutputMemberAccessModifier(attrs);
		}

		private void GenerateCodeStatements(CodeStatementCollection lines) {
			foreach (CodeStatement command in lines)
			{
				if ((command is CodeVariableDeclarationStatement)) 
				{
					CodeVariableDeclarationStatement cvdc = (CodeVariableDeclarationStatement)command;
					if (cvdc.InitExpression != null)
					{
						Output.Write(cvdc.Name);
						APLType.Write(Output, APLType.I.lhs);
						GenerateExpression(cvdc.InitExpression);
						OutputBlankLine();
					}
				}
				else
				{
					GenerateStatement(command);
					OutputBlankLine();
				}
			}
		}

		private void GenerateAPLParameters(CodeParameterDeclarationExpressionCollection args)
		{
			Output.WriteLine();
			SetIOML();
			Output.WriteLine();
			if(args.Count>0)
			{
				foreach(CodeParameterDeclarationExpression parameter in args)
				{
					APLType.Write(Output, parameter.Name);
					APLType.Write(Output, " ");
				}
				APLType.Write(Output, APLType.I.lhs);
				APLType.Write(Output, "args");
				Output.WriteLine();
			}
		}
		//helper function called by GenerateNamespace if Method is to be generated
		protected override void GenerateMethod(CodeMemberMethod e, CodeTypeDeclaration c)
		{
			APLType.Write(Output, APLType.I.explicit_handler);
			if( e.ReturnType != null && e.ReturnType.BaseType != "System.Void" ) 
			{
				APLType.Write(Output, " {r}");
				APLType.Write(Output, APLType.I.lhs);
			}

			Output.Write(e.Name);

			//Generate function header stuff
			GenerateFnHeader(e.Name, e.Statements, e.Parameters, e.Attributes, e.ReturnType);

			OutputAttributeDeclarations(e.CustomAttributes);
			GenerateAPLParameters(e.Parameters);
			GenerateCodeStatements(e.Statements);
			OutputBlankLine();
			APLType.WriteLine(Output, APLType.I.explicit_handler);
			Output.WriteLine();
		}

		//helper function called by GenerateNamespace if Properties are to be generated
		private void GenerateGetMethod(CodeMemberProperty e, CodeTypeDeclaration c)
		{
			APLType.Write(Output, APLType.I.explicit_handler);
			APLType.Write(Output, " r");
			APLType.Write(Output, APLType.I.lhs);

			Output.Write("get_");
			Output.Write(e.Name);
			GenerateFnHeader("get_" + e.Name, e.GetStatements, e.Parameters, e.Attributes, e.Type);
			APLType.Write(Output, ":Implements PropertyGet ");
			APLType.Write(Output, e.Name);
			Output.WriteLine();

			OutputAttributeDeclarations(e.CustomAttributes);
			GenerateAPLParameters(e.Parameters);
			GenerateCodeStatements(e.GetStatements);
			OutputBlankLine();
			APLType.WriteLine(Output, APLType.I.explicit_handler);
			Output.WriteLine();
		}

		private void GenerateSetMethod(CodeMemberProperty e, CodeTypeDeclaration c)
		{
			APLType.Write(Output, APLType.I.explicit_handler);

			Output.Write("set_");
			Output.Write(e.Name);

			CodeParameterDeclarationExpressionCollection cpdc = new CodeParameterDeclarationExpressionCollection();
			CodeParameterDeclarationExpression cpd = new CodeParameterDeclarationExpression(e.Type, "value");
			cpdc.Add(cpd);
			foreach (CodeParameterDeclarationExpression x in e.Parameters)
				cpdc.Add(x);

			GenerateFnHeader("set_" + e.Name, e.SetStatements, cpdc, e.Attributes, null);
			APLType.Write(Output, ":Implements PropertySet ");
			APLType.Write(Output, e.Name);

			Output.WriteLine();

			OutputAttributeDeclarations(e.CustomAttributes);
			GenerateAPLParameters(cpdc);

			Output.Write("value");
			APLType.Write(Output, APLType.I.lhs);
			Output.WriteLine("args.NewValue");
			GenerateCodeStatements(e.SetStatements);
			OutputBlankLine();
			APLType.WriteLine(Output, APLType.I.explicit_handler);
			Output.WriteLine();
		}

		protected override void GenerateProperty(CodeMemberProperty e, CodeTypeDeclaration c)
		{
			if(!IsCurrentClass && !IsCurrentStruct && !IsCurrentInterface)
				return;

			OutputAttributeDeclarations(e.CustomAttributes);
			if (e.HasGet)
				GenerateGetMethod(e,c);
			if (e.HasSet)
				GenerateSetMethod(e,c);
		}

		protected override void GenerateConstructor(CodeConstructor e, CodeTypeDeclaration c)
		{
			if (!IsCurrentClass && !IsCurrentStruct)
				return;

			APLType.Write(Output, APLType.I.explicit_handler);
			Output.Write("Constructor");
			GenerateFnHeader("Constructor", e.Statements, e.Parameters, e.Attributes, e.ReturnType);
			APLType.WriteLine(Output, ":Access Public Instance");

			APLType.Write(Output, ":Implements Constructor");
			Output.Write(" :Base");
			APLType.Write(Output, " ");
			if (e.BaseConstructorArgs.Count > 0) 
				OutputExpressionList(e.BaseConstructorArgs);
			Output.WriteLine();

			GenerateAPLParameters(e.Parameters);
			GenerateCodeStatements(e.Statements);
			OutputBlankLine( );
			APLType.WriteLine(Output, APLType.I.explicit_handler);
			Output.WriteLine();
		}

		protected override void GenerateTypeConstructor(CodeTypeConstructor e)
		{
			if (!IsCurrentClass && !IsCurrentStruct)
				return;

			APLType.Write(Output, APLType.I.explicit_handler);

			Output.Write("ClassConstructor");
			GenerateFnHeader("ClassConstructor", e.Statements, e.Parameters, e.Attributes, e.ReturnType);
			APLType.Write(Output, ":Access ClassConstructor");
			Output.WriteLine();
			GenerateAPLParameters(e.Parameters);
			GenerateCodeStatements(e.Statements);
			OutputBlankLine();
			APLType.WriteLine(Output, APLType.I.explicit_handler);
			Output.WriteLine();
		}

		protected override void GenerateTypeStart(CodeTypeDeclaration e)
		{
			OutputAttributeDeclarations(e.CustomAttributes);
			if (this.IsCurrentDelegate) 
			{
				switch (e.TypeAttributes & TypeAttributes.VisibilityMask)
				{
					case TypeAttributes.Public:
						Output.Write("public ");
						break;
					case TypeAttributes.NotPublic:
						break;
				}
				CodeTypeDelegate d = (CodeTypeDelegate)e;
				Output.Write("delegate ");
				OutputType(d.ReturnType);
				Output.Write(" ");
				Output.Write(e.Name);
				Output.Write("(");
				OutputParameters(d.Parameters);
				Output.WriteLine(");");
			} 
			else 
			{
				Output.Write(":Class ");
				Output.Write(e.Name);
				for (int i = 0; i < e.BaseTypes.Count; i++) 
				{
					Output.Write(i != 0 ? " , " : " : ");
					OutputType(e.BaseTypes[i]);
				}

				Output.WriteLine();
				Output.WriteLine(":Access public");
			}
		}


		protected override void GenerateTypeEnd(CodeTypeDeclaration e)
		{
			Output.WriteLine(":EndClass ");
		}

		private void AddUsing(string what)
		{
			Output.Write(":Using ");
			Output.WriteLine(what);
		}

		private int InitUsing()
		{
			AddUsing(",");
			AddUsing("System");
			AddUsing("Telsalin");
			return 1;
		}

		protected override void GenerateNamespaceStart(CodeNamespace e)
		{
			OutputCommentLine("------------------------------------------------------------------------------");			
			OutputCommentLine(" <autogenerated>");
			OutputCommentLine("     This class was generated by the Telsalin code generator.");
			OutputCommentLine("     Runtime Version: " + System.Environment.Version.ToString());
			OutputCommentLine("");
			OutputCommentLine("     Changes to this file may cause incorrect behavior and will be lost if ");
			OutputCommentLine("     the code is regenerated.");
			OutputCommentLine(" </autogenerated>");
			OutputCommentLine("------------------------------------------------------------------------------");			 
			Output.WriteLine("");
			UsingInitted = 0;
			if (e.Name != null && e.Name.Length > 0) 
			{
				Output.Write(":Namespace ");
				Output.WriteLine(e.Name);
			}
		}

		protected override void GenerateNamespaceEnd(CodeNamespace e)
		{		
			if (e.Name != null && e.Name.Length > 0) 
			{
				Output.WriteLine(":EndNamespace");
			}
		}

		protected override void GenerateNamespaceImport(CodeNamespaceImport e)
		{
			if (UsingInitted == 0) UsingInitted = InitUsing( );
			AddUsing(e.Namespace);
		}

		protected override bool IsValidIdentifier(string value)
		{
			return true;
		}

		protected override void ProcessCompilerOutputLine(CompilerResults rslt, string s)
		{
		}

		protected override void GeneratePropertyReferenceExpression(System.CodeDom.CodePropertyReferenceExpression e)
		{
			if (e.TargetObject != null) 
			{
				if (!(e.TargetObject is CodeThisReferenceExpression)) 
				{
					GenerateExpression(e.TargetObject);
					Output.Write(".");
				}
			}
			Output.Write(e.PropertyName);
		}

		protected override void GenerateAttachEventStatement(CodeAttachEventStatement ex)
		{			
			GenerateExpression( ex.Event );
			APLType.Write(Output, APLType.I.lhs);
			GenerateExpression( ex.Listener );
		}

		protected override void GenerateRemoveEventStatement(CodeRemoveEventStatement ex)
		{
			APLType.Write( Output, APLType.I.comment );
			Output.Write( ex.ToString() );
		}

		protected override void GenerateEvent(CodeMemberEvent e, CodeTypeDeclaration cls)
		{
			APLType.Write( Output, APLType.I.comment );
			Output.Write( e.ToString() );
		}

		private bool IsClassicCompile()
		{
			string encManager=System.Configuration.ConfigurationManager.AppSettings["TelsalinCompilerEncoding"];
			if( string.Compare(encManager,"Classic",true)==0 )
				return true;
			else
				return false;
		}

		protected override string FileExtension
		{
			get { return ".apln"; }
		}

		protected override string CompilerName
		{
			get
			{
                return "dyalogc.exe";
			}
		}

		protected override void GeneratePrimitiveExpression(CodePrimitiveExpression e)
		{
			if( e.Value==null )
			{
				Output.Write(GetNullToken());
			}
			else if (e.Value is string) 
			{
				Output.Write(QuoteSnippetString((string)e.Value));
			}
			else if (e.Value is System.Int16) 
			{
				Output.Write(((System.Int16)e.Value).ToString());
			}
			else if (e.Value is System.Int32) 
			{
				Output.Write(((System.Int32)e.Value).ToString());
			}
			else if (e.Value is System.Int64) 
			{
				Output.Write(((System.Int64)e.Value).ToString());
			}
			else if (e.Value is System.Char) 
			{
				Output.Write(APLType.U(APLType.I.quote));
				if( (System.Char)e.Value == APLType.U(APLType.I.quote) )
				Output.Write(((System.Char)e.Value).ToString());
				Output.Write(((System.Char)e.Value).ToString());
				Output.Write(APLType.U(APLType.I.quote));
			}
			else if (e.Value is System.Boolean) 
			{
				if ((System.Boolean)e.Value) 
				{
					Output.Write("1");
				}
				else 
				{
					Output.Write("0");
				}
			}
			else 
			{
				Output.Write(e.Value.ToString());
			}
		}

		protected override void GenerateArgumentReferenceExpression(CodeArgumentReferenceExpression e)
		{
			Output.Write(e.ParameterName);
		}

		protected override void GenerateVariableReferenceExpression(CodeVariableReferenceExpression e)
		{
			Output.Write(e.VariableName);
		}
		
		protected override void GenerateMethodReferenceExpression(CodeMethodReferenceExpression e)
		{
			if (e.TargetObject != null) 
			{
				if (!(e.TargetObject is CodeThisReferenceExpression)) 
				{
					GenerateExpression(e.TargetObject);
					Output.Write(".");
				}
			}
			Output.Write(e.MethodName);
		}

		protected override void GenerateEventReferenceExpression(CodeEventReferenceExpression e)
		{
			GenerateExpression(e.TargetObject);
			Output.Write(".on");
			Output.Write(e.EventName);
		}

		protected override void GeneratePropertySetValueReferenceExpression(CodePropertySetValueReferenceExpression e)
		{
			Output.Write("value");		
		}

		//we don't need this for Telsalin Namespaces, as there are only classes,
		//so no need for a top-level main function
		protected override void GenerateEntryPointMethod(CodeEntryPointMethod e, CodeTypeDeclaration c)
		{
			OutputComment(e.ToString());
		}				

		protected override void GenerateExpressionStatement(CodeExpressionStatement e)
		{
			GenerateExpression(e.Expression);
		}

		protected override void GenerateGotoStatement(CodeGotoStatement e)
		{
			OutputComment(e.ToString());
		}

		protected override void GenerateLabeledStatement(CodeLabeledStatement e)
		{			
			OutputComment(e.ToString());
		}

		protected override void GenerateAttributeDeclarationsStart(CodeAttributeDeclarationCollection e)
		{
			OutputComment(e.ToString());
		}

		protected override void GenerateAttributeDeclarationsEnd(CodeAttributeDeclarationCollection e)
		{
			OutputComment(e.ToString());
		}

		protected override string CreateEscapedIdentifier(string e)
		{
			return e.ToString();
		}

		protected override string CreateValidIdentifier(string e)
		{
			return e.ToString();
		}

		protected override string GetTypeOutput(CodeTypeReference e)
		{
			return e.BaseType;
		}

		protected override void GenerateTypeOfExpression(CodeTypeOfExpression e)
		{
			Output.Write("(");
			Output.Write(GetTypeOutput(e.Type));

			Output.Write(")");
		}
		protected override bool Supports(GeneratorSupport s)
		{
			return true;
		}

		protected override void GenerateBinaryOperatorExpression(CodeBinaryOperatorExpression e)
		{
			Output.Write("(");
			GenerateExpression(e.Left);
			switch( e.Operator )
			{
				case CodeBinaryOperatorType.Add:
					APLType.Write(Output, APLType.I.add);
					break;
				case CodeBinaryOperatorType.Assign:
					APLType.Write(Output, APLType.I.lhs);
					break;
				case CodeBinaryOperatorType.BitwiseAnd:
					APLType.Write(Output, APLType.I.and);
					break;
				case CodeBinaryOperatorType.BitwiseOr:
					APLType.Write(Output, APLType.I.logic_or);
					break;
				case CodeBinaryOperatorType.BooleanAnd:
					APLType.Write(Output, APLType.I.logic_and);
					break;
				case CodeBinaryOperatorType.BooleanOr:
					APLType.Write(Output, APLType.I.logic_or);
					break;
				case CodeBinaryOperatorType.Divide:
					APLType.Write(Output, APLType.I.forward_slash);
					break;
				case CodeBinaryOperatorType.GreaterThan:
					APLType.Write(Output, APLType.I.greater_than);
					break;
				case CodeBinaryOperatorType.GreaterThanOrEqual:
					APLType.Write(Output, APLType.I.greater_than_or_equal_to);
					break;
				case CodeBinaryOperatorType.IdentityEquality:
					APLType.Write(Output, APLType.I.equal);
					break;
				case CodeBinaryOperatorType.IdentityInequality:
					APLType.Write(Output, APLType.I.not_equal);
					break;
				case CodeBinaryOperatorType.LessThan:
					APLType.Write(Output, APLType.I.less_than);
					break;
				case CodeBinaryOperatorType.LessThanOrEqual:
					APLType.Write(Output, APLType.I.less_than_or_equal_to);
					break;
				case CodeBinaryOperatorType.Modulus:
					APLType.Write(Output, APLType.I.quad_slash);
					break;
				case CodeBinaryOperatorType.Multiply:
					APLType.Write(Output, APLType.I.multiply);
					break;
				case CodeBinaryOperatorType.Subtract:
					APLType.Write(Output, APLType.I.subtract);
					break;
				case CodeBinaryOperatorType.ValueEquality:
					APLType.Write(Output, APLType.I.equal);
					break;
			}
			GenerateExpression(e.Right);
			Output.Write(")");
		}

		private static Regex outputReg = new Regex(": error");
	}
}
