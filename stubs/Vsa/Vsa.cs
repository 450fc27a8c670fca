// Stand-in for Microsoft.Vsa.dll, the script-engine hosting API of .NET 1.x/2.0, which no machine
// here has: only the members that the program's script hosts (JScriptHost, VBScriptHost) call.
using System.Collections;

namespace Microsoft.Vsa
{
	public enum VsaItemType
	{
		Reference,
		AppGlobal,
		Code
	}

	public enum VsaItemFlag
	{
		None
	}

	public interface IVsaError
	{
		int Line { get; }
		string Description { get; }
	}

	public interface IVsaSite
	{
		bool OnCompilerError(IVsaError error);
		object GetGlobalInstance(string name);
	}

	/// <summary>
	/// Base class of the hosts' sites.
	/// </summary>
	public class BaseVsaSite
	{
	}

	public interface IVsaItem
	{
		string Name { get; }
		VsaItemType ItemType { get; }
	}

	public interface IVsaReferenceItem : IVsaItem
	{
		string AssemblyName { get; set; }
	}

	public interface IVsaGlobalItem : IVsaItem
	{
		string TypeString { get; set; }
	}

	public interface IVsaCodeItem : IVsaItem
	{
		string SourceText { get; set; }
	}

	public interface IVsaItems : IEnumerable
	{
		IVsaItem CreateItem(string name, VsaItemType itemType, VsaItemFlag itemFlag);
	}

	public interface IVsaEngine
	{
		string RootMoniker { set; }
		IVsaSite Site { set; }
		string Name { set; }
		string RootNamespace { set; }
		bool GenerateDebugInfo { set; }
		IVsaItems Items { get; }
		bool IsRunning { get; }
		System.Reflection.Assembly Assembly { get; }
		void InitNew();
		void SetOption(string name, object value);
		bool Compile();
		void Run();
		void Reset();
		void RevokeCache();
	}

	/// <summary>
	/// What the two engines share: the items, the site, the options and the running state.
	/// </summary>
	public abstract class VsaEngineBase : IVsaEngine, IVsaItems
	{
		protected ArrayList _items = new ArrayList();
		protected IVsaSite _site;
		protected string _rootNamespace;
		protected Hashtable _options = new Hashtable();
		protected bool _running;

		/// <summary>
		/// RootMoniker, Name and GenerateDebugInfo throw their values away in this stub; the real
		/// Vsa engines keep them and return them through getters.
		/// </summary>
		public string RootMoniker { set { } }
		public IVsaSite Site { set { _site = value; } }
		public string Name { set { } }
		public string RootNamespace { set { _rootNamespace = value; } }
		public bool GenerateDebugInfo { set { } }
		public IVsaItems Items { get { return this; } }
		public bool IsRunning { get { return _running; } }
		public virtual System.Reflection.Assembly Assembly { get { return null; } }

		/// <summary>
		/// InitNew only empties the items here, without the real engines' checks that RootMoniker
		/// and Site were set first.
		/// </summary>
		public void InitNew()
		{
			_items.Clear();
		}

		public void SetOption(string name, object value)
		{
			_options[name] = value;
		}

		public abstract bool Compile();
		public abstract void Run();

		public void Reset()
		{
			_running = false;
		}

		public virtual void RevokeCache()
		{
		}

		/// <summary>
		/// A duplicate item name is accepted here, unlike the real engines, which reject a name
		/// already in use.
		/// </summary>
		public IVsaItem CreateItem(string name, VsaItemType itemType, VsaItemFlag itemFlag)
		{
			VsaItem item = new VsaItem(name, itemType);
			_items.Add(item);
			return item;
		}

		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		/// <summary>
		/// The source of every code item, in the order they were made.
		/// </summary>
		protected string SourceText
		{
			get
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				foreach(VsaItem item in _items)
				{
					if(item.ItemType == VsaItemType.Code) sb.Append(item.SourceText);
				}
				return sb.ToString();
			}
		}

		protected void ReportError(int line, string description)
		{
			if(_site != null) _site.OnCompilerError(new VsaError(line, description));
		}
	}

	public class VsaItem : IVsaReferenceItem, IVsaGlobalItem, IVsaCodeItem
	{
		public VsaItem(string name, VsaItemType itemType)
		{
			Name = name;
			ItemType = itemType;
		}

		public string Name { get; private set; }
		public VsaItemType ItemType { get; private set; }
		public string AssemblyName { get; set; }
		public string TypeString { get; set; }
		public string SourceText { get; set; }
	}

	public class VsaError : IVsaError
	{
		public VsaError(int line, string description)
		{
			Line = line;
			Description = description;
		}

		public int Line { get; private set; }
		public string Description { get; private set; }
	}
}
