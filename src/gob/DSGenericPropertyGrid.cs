using System.ComponentModel;
using System.Windows.Forms;

namespace gob
{
	/// <summary>
	/// A property grid that passes data editing calls on to its selected object.
	/// </summary>
	public class DSGenericPropertyGrid : System.Windows.Forms.PropertyGrid, IDataEdit
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DSGenericPropertyGrid()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// The argument is ignored, so this behaves the same as the default constructor.
		/// </summary>
		public DSGenericPropertyGrid(int data_grid)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		#region IDataEdit Members

		bool IDataEdit.Update()
		{
			// Editing calls go to the selected object. With no selection or no IDataEdit, Update
			// reports success, HasChanges reports false and Caption is null.
			if (ClassHelper.HasInterface(this.SelectedObject,"IDataEdit"))
				return ((IDataEdit)this.SelectedObject).Update();
			return true;
		}

		bool IDataEdit.HasChanges()
		{
			if (ClassHelper.HasInterface(this.SelectedObject,"IDataEdit"))
				return ((IDataEdit)this.SelectedObject).HasChanges();
			return false;
		}

		string IDataEdit.Caption
		{
			get 
			{ 
				if (ClassHelper.HasInterface(this.SelectedObject,"IDataEdit"))
					return ((IDataEdit)this.SelectedObject).Caption;
				else
					return null;
			}
		}

		bool IDataEdit.AutoSave
		{
			get { return false; }
		}

		#endregion
	}
}
