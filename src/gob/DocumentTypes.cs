using System.ComponentModel;
using System.Windows.Forms;
using Geom;

namespace gob
{
	/// <summary>
	/// Each value is the format's numeric code, so the numbers must not be renumbered.
	/// </summary>
	public enum ACADVersion
	{
		R10 = 1006,
		R12 = 1009,
		R13 = 1012,
		R14 = 1014,
		ACAD2000 = 1015
	}

	/// <summary>
	/// IDataEdit objects are those that provide a dialog for editing their data.
	/// To display the editor dialog on execution of Execute(), call Execute() with a wParam=1
	/// </summary>
	public interface IDataEdit
	{
		/// <summary>
		/// Syncronise user interface with object
		/// </summary>
		bool Update();
		/// <summary>
		/// Do the editing changes of the UI mean we're now out of sync
		/// </summary>
		bool HasChanges();
		/// <summary>
		/// Description of sorts of the edit thing
		/// </summary>
		string Caption { get; }
		/// <summary>
		/// Whether we can autosave changes
		/// </summary>
		bool AutoSave { get; }
	}
}
