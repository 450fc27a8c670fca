// Stand-in for Microsoft.VisualBasic.Vsa.VsaEngine (the Visual Basic script engine of .NET 1.x/2.0),
// which no machine here has: it compiles the code items with Roslyn's Visual Basic compiler and
// loads the result. The AppGlobal items become fields of a module in the root namespace, filled
// from the site when the script runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.Vsa;

namespace Microsoft.VisualBasic.Vsa
{
	public class VsaEngine : VsaEngineBase
	{
		private const string GlobalsModule = "VsaGlobals";
		private Assembly _assembly;

		public override Assembly Assembly { get { return _assembly; } }

		public override bool Compile()
		{
			List<MetadataReference> refs = new List<MetadataReference>();
			refs.Add(MetadataReference.CreateFromFile(typeof(Microsoft.VisualBasic.Constants).Assembly.Location));
			StringBuilder globals = new StringBuilder("Public Module " + GlobalsModule + "\r\n");
			foreach(VsaItem item in _items)
			{
				if(item.ItemType == VsaItemType.Reference)
					refs.Add(MetadataReference.CreateFromFile(Microsoft.JScript.Vsa.VsaEngine.LoadReference(item.AssemblyName).Location));
				else if(item.ItemType == VsaItemType.AppGlobal)
					globals.AppendFormat("Public {0} As {1}\r\n", item.Name, item.TypeString);
			}
			globals.Append("End Module\r\n");
			VisualBasicCompilationOptions options = new VisualBasicCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
				rootNamespace: _rootNamespace ?? "",
				optionStrict: (_options.ContainsKey("strict") && (bool)_options["strict"]) ? OptionStrict.On : OptionStrict.Off);
			VisualBasicCompilation compilation = VisualBasicCompilation.Create("VsaScript" + DateTime.Now.Ticks,
				new[] { VisualBasicSyntaxTree.ParseText(SourceText), VisualBasicSyntaxTree.ParseText(globals.ToString()) },
				refs, options);
			using(MemoryStream ms = new MemoryStream())
			{
				var result = compilation.Emit(ms);
				if(!result.Success)
				{
					foreach(Diagnostic d in result.Diagnostics)
					{
						if(d.Severity == DiagnosticSeverity.Error)
							ReportError(d.Location.GetLineSpan().StartLinePosition.Line + 1, d.GetMessage());
					}
					return false;
				}
				_assembly = System.Reflection.Assembly.Load(ms.ToArray());
				return true;
			}
		}

		public override void Run()
		{
			string ns = string.IsNullOrEmpty(_rootNamespace) ? "" : _rootNamespace + ".";
			Type globals = _assembly.GetType(ns + GlobalsModule, true);
			foreach(VsaItem item in _items)
			{
				if(item.ItemType == VsaItemType.AppGlobal)
					globals.GetField(item.Name).SetValue(null, _site.GetGlobalInstance(item.Name));
			}
			_running = true;
		}
	}
}
