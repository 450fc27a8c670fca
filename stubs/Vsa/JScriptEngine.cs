// Stand-in for Microsoft.JScript.Vsa.VsaEngine (JScript .NET's engine), which no machine here has:
// it runs the script with Jint. The host's "import Namespace;" lines make that namespace's types
// usable unqualified, as JScript .NET's import does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Acornima;
using Jint;
using Jint.Runtime.Interop;
using Microsoft.Vsa;

namespace Microsoft.JScript.Vsa
{
	public class VsaEngine : VsaEngineBase
	{
		private static readonly Regex ImportLine = new Regex(@"^\s*import\s+([\w.]+)\s*;", RegexOptions.Multiline);
		private Prepared<Acornima.Ast.Script> _script;
		private List<string> _imports = new List<string>();

		public VsaEngine(bool fast)
		{
		}

		public override bool Compile()
		{
			_imports.Clear();
			// the import lines are blanked, not removed, so that line numbers stay as they were
			string source = ImportLine.Replace(SourceText, m => { _imports.Add(m.Groups[1].Value); return ""; });
			try
			{
				_script = Engine.PrepareScript(source);
				return true;
			}
			catch(Exception e) when((e as ParseErrorException ?? e.InnerException as ParseErrorException) != null)
			{
				ParseErrorException pe = e as ParseErrorException ?? (ParseErrorException)e.InnerException;
				ReportError(pe.LineNumber, pe.Description);
				return false;
			}
		}

		public override void Run()
		{
			List<Assembly> assemblies = new List<Assembly>();
			foreach(VsaItem item in _items)
			{
				if(item.ItemType == VsaItemType.Reference) assemblies.Add(LoadReference(item.AssemblyName));
			}
			Engine engine = new Engine(options => options.AllowClr(assemblies.ToArray()));
			foreach(Assembly a in assemblies)
			{
				foreach(Type t in a.GetExportedTypes())
				{
					if(t.IsNested || t.IsGenericTypeDefinition || !_imports.Contains(t.Namespace)) continue;
					// the script's own globals (Math, String, ...) win over a namespace's types
					if(!engine.Global.HasProperty(t.Name)) engine.SetValue(t.Name, TypeReference.CreateTypeReference(engine, t));
				}
			}
			foreach(VsaItem item in _items)
			{
				if(item.ItemType == VsaItemType.AppGlobal) engine.SetValue(item.Name, _site.GetGlobalInstance(item.Name));
			}
			_running = true;
			engine.Execute(in _script);
		}

		/// <summary>
		/// A reference item names a file path or an assembly of the framework ("system.dll").
		/// </summary>
		internal static Assembly LoadReference(string name)
		{
			if(File.Exists(name)) return Assembly.LoadFrom(name);
			return Assembly.Load(Path.GetFileNameWithoutExtension(name));
		}
	}
}
