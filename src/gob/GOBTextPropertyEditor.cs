using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;

namespace gob
{
	/// <summary>
	/// Property grid editor for the text of a GOBText.
	/// </summary>
	public class GOBTextPropertyEditor : UITypeEditor
	{       
		public GOBTextPropertyEditor()
		{}

		/// <summary>
		/// Determines what kind of control should be opened as the property editor for this object (dropdown, modal dialog, etc)
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// Without an instance there is nothing to edit, so no editor button is shown.
			if (context == null || context.Instance == null)
				return UITypeEditorEditStyle.None;
			return UITypeEditorEditStyle.Modal;
		}
		
		/// <summary>
		/// Called when the property grid needs an editor for this object
		/// </summary>
		/// <param name="context"></param>
		/// <param name="provider"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context == null || context.Instance == null)
				return base.EditValue(context, provider, value);
			using(GOBTextPropertyEditorDialog editdlg = new GOBTextPropertyEditorDialog())
			{
				editdlg.TextValue = (string)value;
				// On cancel the original value is returned, so the grid sees no change.
				if(editdlg.ShowDialog()!=DialogResult.OK)
					return value;
				return editdlg.TextValue;
			}
		}
	}
}
