using System;
using System.Drawing.Design;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Forms;

namespace gob
{
	/// <summary>
	/// Property-grid editor for file-name strings, opening a save dialog so that a name for a file
	/// not yet created can also be chosen.
	/// </summary>
	public class GOBFileNameEditor : System.Drawing.Design.UITypeEditor
	{
		public GOBFileNameEditor() {
		}
		/* returns whether this editor supports displaying a value, editing the value or neither */
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
			// With no context or instance there is nothing to write the result back to, so no
			// dialog button is offered.
			if (context != null && context.Instance != null)
				return UITypeEditorEditStyle.Modal;
			return UITypeEditorEditStyle.None;
		}

		/* override the EditValue(...) function to provide the editor facility with relevant information */
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			if (context == null || context.Instance == null)
				return base.EditValue (context, provider, value);

			SaveFileDialog d = new SaveFileDialog ();
			// The cast assumes the edited property is a string; a null value leaves the dialog
			// with no name filled in.
			d.FileName = (string)value;
			d.Title = "Select filename";
			d.Filter = "All Files (*.*)|*.*";
			if (d.ShowDialog () == DialogResult.OK)
				return d.FileName;
			// On cancel the original value is returned unchanged so the property keeps its old
			// file name.
			return value;
		}
	}

}
