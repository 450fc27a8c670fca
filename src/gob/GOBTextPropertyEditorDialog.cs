/*
 * Shows a modal form with a multi-line text editor and OK and Cancel buttons. A caller sets
 * TextValue, calls ShowDialog, and reads TextValue back only when the result is OK. The form has
 * no control box, so its buttons are the only shown way to close it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace gob
{
	/// <summary>
	/// Dialog for editing multi-line text.
	/// </summary>
	public class GOBTextPropertyEditorDialog : System.Windows.Forms.Form
	{
		public TextEdit TextEdit;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;		// required designer variable

		public GOBTextPropertyEditorDialog()
		{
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.TextEdit = new gob.TextEdit();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// TextEdit
			// 
			this.TextEdit.AcceptsTab = true;
			this.TextEdit.AllowDrop = true;
			this.TextEdit.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.TextEdit.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(192)));
			this.TextEdit.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TextEdit.Embedded = false;
			this.TextEdit.Font = new System.Drawing.Font("Lucida Console", 11.25F);
			this.TextEdit.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.TextEdit.HideSelection = false;
			this.TextEdit.Location = new System.Drawing.Point(0, 0);
			this.TextEdit.Name = "TextEdit";
			this.TextEdit.Readonly = false;
			this.TextEdit.Size = new System.Drawing.Size(436, 204);
			this.TextEdit.TabIndex = 0;
			this.TextEdit.Text = "";
			this.TextEdit.WordWrap = false;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnOK.Location = new System.Drawing.Point(356, 212);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnCancel.Location = new System.Drawing.Point(268, 212);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// GOBTextPropertyEditorDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(436, 238);
			this.ControlBox = false;
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.TextEdit);
			this.Controls.Add(this.btnCancel);
			this.Name = "GOBTextPropertyEditorDialog";
			this.Text = "Edit Text";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// ShowDialog returns this result, and callers read TextValue back only when it is OK.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		
		/// <summary>
		/// Sets the form's title bar text, not the text being edited.
		/// </summary>
		public string Caption
		{
			get {return this.Text;}
			set {this.Text = value;}
		}

		public string TextValue
		{
			// Reads straight from the editor, so it returns whatever the user typed, even after
			// Cancel.
			get {return this.TextEdit.Text;}
			set {this.TextEdit.Text = value;}
		}
	}
}
