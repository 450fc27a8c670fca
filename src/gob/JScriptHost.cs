using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.JScript.Vsa;
using Microsoft.Vsa;

namespace gob
{
	/// Implementation of the IVsaSite interface to provide a 
	/// JScript hosting environment
	public class JScriptHost : BaseVsaSite, IVsaSite
	{
		// singleton instance
		public static JScriptHost Instance = null;

		// Create a singleton instance of the script host
		public static void Initialise( string moniker, string rootnamespace )
		{
			Instance = new JScriptHost(moniker, rootnamespace);
		}

		private IVsaEngine m_Engine;
		private IVsaItems m_Items;

		//
		// m_ScriptApp is an instance of an object that provides the scripting 
		// engine with access to the scripting application's public
		// API. All object references will be based off of this object
		// during execution.
		//
		public ScriptApplication m_ScriptApp = null;

		// current scriptcode loaded in the host
		private IVsaCodeItem m_code;

		// This is the source text that is injected at the beginning of 
		// user source text.
		private string m_scripthead;

		// These fields are exposed as global objects for the script
		public GOBFile CurrentGOB = null;
		public GeometryView CurrentView = null;

		// Initialise the JScript host environment
		private JScriptHost( string moniker, string rootnamespace )
		{
			// create an instance of the JScript engine
			m_Engine = new VsaEngine(false);
			m_Engine.RootMoniker = moniker;

			//
			// set the object that handles interaction between the host app
			// and the engine
			//
			m_Engine.Site = this;

			//
			// Initialize the ScriptEngine. Calling InitNew() is required
			// when doing a fresh-load of the engine
			//
			m_Engine.InitNew();

			// pick a unique engine name and the RootNamespace the script will
			// run against
			m_Engine.Name = "JScriptHostEngine" + DateTime.Now.Ticks.ToString();
			m_Engine.RootNamespace = rootnamespace;

			// setup the JScript compiler options
			m_Engine.SetOption("fast", false);
			m_Engine.SetOption("autoRef", true);

			// Reference Items are assemblies the scripting host will 
			// reference
			m_Items = m_Engine.Items;

			//
			// add the default references, then the executing assembly
			//
			IVsaReferenceItem reference = (IVsaReferenceItem)
				m_Items.CreateItem("system.dll", VsaItemType.Reference, VsaItemFlag.None);
			reference.AssemblyName = "system.dll";

			reference = (IVsaReferenceItem)
				m_Items.CreateItem("mscorlib.dll", VsaItemType.Reference, VsaItemFlag.None);
			reference.AssemblyName = "mscorlib.dll";

			// Referencing this assembly lets scripts use gob types, and the global TypeStrings
			// below resolve against it.
			Assembly gob = Assembly.GetExecutingAssembly();

			reference = (IVsaReferenceItem)
				m_Items.CreateItem(gob.Location, VsaItemType.Reference, VsaItemFlag.None);
			reference.AssemblyName = gob.Location;

			//
			// Expose current ScriptApplication object as a global
			// object called "app".
			//
			IVsaGlobalItem item = (IVsaGlobalItem)
				m_Items.CreateItem("app", VsaItemType.AppGlobal, VsaItemFlag.None);
			item.TypeString = "gob.ScriptApplication";

			//
			// Expose current GOBFile object as a global
			// object called "doc".
			//
			IVsaGlobalItem docitem = (IVsaGlobalItem)
				m_Items.CreateItem("doc", VsaItemType.AppGlobal, VsaItemFlag.None);
			docitem.TypeString = "gob.GOBFile";

			//
			// Expose current GeometryView object as a global
			// object called "view".
			//
			IVsaGlobalItem viewitem = (IVsaGlobalItem)
				m_Items.CreateItem("view", VsaItemType.AppGlobal, VsaItemFlag.None);
			viewitem.TypeString = "gob.GeometryView";

			//
			// Create a CodeItem to hold the global text for the script
			// engine. We'll add to this CodeItem's SourceText during 
			// execution, and call Compile to get it loaded in
			// the engine
			//
			m_code = (IVsaCodeItem)m_Items.CreateItem(
				"JScriptHost", VsaItemType.Code, VsaItemFlag.None);

			//
			// Create the m_ScriptApp object that scripts will be running
			// against
			//
			m_ScriptApp = new ScriptApplication();

		}

		public void AddObject()
		{
		}

		public void AddReference(string dllname, string name)
		{
			//
			// Create a reference item for the given assembly
			// so scripts can run against its public API.
			//
			IVsaReferenceItem reference = (IVsaReferenceItem)
				m_Items.CreateItem(dllname, VsaItemType.Reference, VsaItemFlag.None);
			reference.AssemblyName = name;
		}

		public void AddReference( string dllname )
		{
			AddReference(dllname, dllname);
		}

		//
		// Code that runs the script
		//
		public void RunScript()
		{
			try
			{
				// Run needs a successful Compile first. Failures are logged, not thrown.
				if ( m_Engine.IsRunning )
				{
					m_Engine.Reset();
				}

				m_Engine.Run();
				// Reset and RevokeCache after each run, so the next AddScript compiles from
				// scratch.
				m_Engine.Reset();
				m_Engine.RevokeCache();
			}
			catch ( Exception ex )
			{
				ThisApplication.AddLogMessage(ex.Message);
			}
		}

		//
		// Code to add and compile script text
		//
		public bool AddScript( string strScript )
		{
			// always reset the engine so we can accept new script text...
			if ( m_Engine.IsRunning )
			{
				m_Engine.Reset();
			}

			// And, replace the CodeItem original source with the header and the script text
			m_code.SourceText = ScriptHeader + strScript;

			// Call Compile on the script engine..that will
			// compile the CodeItem and any CodeItem dependencies
			try
			{
				return m_Engine.Compile();
			}
			catch ( Exception ex )
			{
				ThisApplication.AddLogMessage(ex.Message);
				return false;
			}
		}

		public bool LoadScript( string filename )
		{
			string script;
			// File errors are not caught here and pass to the caller. Only compile errors are
			// logged.
			using( StreamReader sr = new StreamReader(filename) )
			{
				script = sr.ReadToEnd();
				sr.Close();
			}
			return AddScript( script );
		}

		public string ScriptHeader
		{
			get
			{
				return m_scripthead;
			}
			set
			{
				m_scripthead = value;
			}
		}

		#region IVsaSite implementation
		///////////////////////////////////////////////////////////////////////
		// IVsaSite Implementation.  Compilation errors are written to the
		// application log.
		///////////////////////////////////////////////////////////////////////
		bool IVsaSite.OnCompilerError(IVsaError error)
		{
			// Hit an error compiling the script.  Line numbers are adjusted
			// to exclude the lines of the ScriptHeader
			string[] verboseLines = ScriptHeader.Split('\n');
			// A header of "a\nb\n" splits into 3 parts, which is 2 header lines.
			int headLines = verboseLines.Length - 1;

			ThisApplication.AddLogMessage( String.Format("Line={0} - {1}", error.Line - headLines, error.Description) );

			// the error has been logged, continue
			return true;
		}

		object IVsaSite.GetGlobalInstance(string name)
		{
			//
			// Returning the m_ScriptApp object here exposes all public 
			// members and API interfaces of ScriptApplication.
			//
			switch(name) 
			{
				case "app" : return m_ScriptApp;
				// The current field values are returned each time the engine asks, so they can be
				// null if not yet assigned.
				case "doc" : return CurrentGOB;
				case "view" : return CurrentView;
			}

			// Unknown global names are logged and resolve to null.
			ThisApplication.AddLogMessage( String.Format("JScript Error : Unknown object {0}", name) );

			return null;
		}
		#endregion IVsaSite implementation
	}
}
