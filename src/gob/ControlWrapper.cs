using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace gob
{
	/// <summary>
	/// Summary description for ControlWrapper.
	/// </summary>
	public class ControlWrapper : System.Windows.Forms.Form, IDataEdit
	{
		private System.Windows.Forms.Control _control;
		private System.ComponentModel.Container components = null;

		public ControlWrapper(System.Windows.Forms.Control control)
		{
			_control = control;
			InitializeComponent();

			this.SuspendLayout();
			_control.Dock = DockStyle.Fill;
			_control.Location = new Point(0,0);
			_control.Name = "_control";
			_control.TabIndex = 0;
			this.Controls.Add(_control);
			// The window title comes from the wrapped control only when that control implements
			// IDataEdit.
			if (ClassHelper.HasInterface(_control,"IDataEdit"))
			{
				this.Text = ((IDataEdit)_control).Caption;
			}
		
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(568, 370);
			this.Name = "ControlWrapper";
			this.Text = "ControlWrapper";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ControlWrapper_Closing);

		}
		#endregion

		private void ControlWrapper_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Unsaved edits prompt the user. Cancel keeps the form open, Yes saves before it
			// closes (a failed save keeps it open), and No closes without saving.
			if (((IDataEdit)this).HasChanges())
			{
				DialogResult dr = MessageBox.Show(this,
					"Data has been modified.\n\nDo you wish to save the changes?",
					this.Text,MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Question);
				switch(dr)
				{
					case DialogResult.Cancel:
						e.Cancel = true;
						return;
					case DialogResult.Yes:
						e.Cancel = !((IDataEdit)this).Update();
						break;
				}
			}
		}

		#region IDataEdit Members

		bool IDataEdit.Update()
		{
			// A control without IDataEdit counts as saved successfully and never as having
			// changes.
			if (ClassHelper.HasInterface(_control,"IDataEdit"))
				return ((IDataEdit)_control).Update();
			return true;
			
		}

		bool IDataEdit.HasChanges()
		{
			if (ClassHelper.HasInterface(_control,"IDataEdit"))
				return ((IDataEdit)_control).HasChanges();
			return false;
		}

		string IDataEdit.Caption
		{
			get { return this.Text; }
		}

		bool IDataEdit.AutoSave
		{
			get { return false; }
		}

		#endregion
	}
}
