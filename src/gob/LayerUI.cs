using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace gob
{
	/// <summary>
	/// Summary description for LayerUI.
	/// </summary>
	public class LayerUI : System.Windows.Forms.Form
	{
		private LayerList layerList1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public LayerUI( GOBLayerList layerlist)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// With a null list the form opens empty. Edits in the list change the GOBLayer objects
			// directly, with no OK step.
			if( layerlist != null )
				layerList1.Layers = layerlist;
		}

		/// <summary>
		/// Parameterless constructor that opens the form with no layers.
		/// </summary>
		public LayerUI() : this((GOBLayerList)null)
		{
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
			this.layerList1 = new gob.LayerList();
			this.SuspendLayout();
			// 
			// layerList1
			// 
			this.layerList1.BackColor = System.Drawing.SystemColors.Window;
			this.layerList1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layerList1.Location = new System.Drawing.Point(0, 0);
			this.layerList1.Name = "layerList1";
			this.layerList1.Size = new System.Drawing.Size(324, 152);
			this.layerList1.TabIndex = 0;
			// 
			// LayerUI
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(324, 152);
			this.Controls.Add(this.layerList1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LayerUI";
			this.ShowInTaskbar = false;
			this.Text = "Layers";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
