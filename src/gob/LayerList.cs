/*
 * Shows layers in an owner-drawn list box, each row holding a colour swatch, a visibility bulb
 * icon and the layer name, and turns left clicks into edits of the layer under the cursor. Drawing
 * and click handling share one horizontal layout: swatch from 2 to 14 pixels, icon from 16, name
 * from 32. Every list item is cast to GOBLayer, so only GOBLayer objects may be added.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace gob
{
	/// <summary>
	/// A list box control for handling CamBam layer operations.
	/// </summary>
	public class LayerList : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ListBox LB;
		private System.ComponentModel.Container components = null;

		public LayerList()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

		}

		/// <summary>
		/// Write-only; each assignment appends to the items already listed rather than replacing
		/// them.
		/// </summary>
		public GOBLayerList Layers
		{
			set
			{
				// add the layers one by one
				foreach( object l in value )
				{
					LB.Items.Add( l );
				}
			}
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

		private void InitializeComponent()
		{
			this.LB = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// LB
			// 
			this.LB.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.LB.Dock = System.Windows.Forms.DockStyle.Fill;
			this.LB.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.LB.ItemHeight = 16;
			this.LB.Location = new System.Drawing.Point(0, 0);
			this.LB.Name = "LB";
			this.LB.Size = new System.Drawing.Size(308, 176);
			this.LB.TabIndex = 0;
			this.LB.MouseDown += new System.Windows.Forms.MouseEventHandler(this.LB_MouseDown);
			this.LB.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.LB_DrawItem);
			// 
			// LayerList
			// 
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.LB);
			this.Name = "LayerList";
			this.Size = new System.Drawing.Size(308, 188);
			this.ResumeLayout(false);

		}

		private void LB_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			if (e.Index < 0) return;
			// A negative index comes with an empty list box and has no layer to draw.
			GOBLayer layer = (GOBLayer)LB.Items[e.Index];

			if ((e.State & DrawItemState.Selected) != 0)
			{
				using (Brush selBrush = new SolidBrush(SystemColors.Highlight))
				{
					e.Graphics.FillRectangle(selBrush, e.Bounds);
				}
			}
			else
			{
				using (Brush bkBrush = new SolidBrush(e.BackColor))
				{
					e.Graphics.FillRectangle(bkBrush, e.Bounds);
				}
			}

			using (Brush b2 = new SolidBrush(layer.Color))
			{
				e.Graphics.FillRectangle(b2, 2, e.Bounds.Y+2, 12, 12);
			}
			using (Pen p = new Pen(Brushes.Black))
			{
				e.Graphics.DrawRectangle(p, 2, e.Bounds.Y+2, 12, 12);
			}
			
			if( layer.Visible )
			{
				// The icons are embedded resources looked up relative to this control's type.
				using (Icon ic = new System.Drawing.Icon(GetType(),"icon_bulb_lit.ico"))
				{
					e.Graphics.DrawIcon(ic, 16, e.Bounds.Y);
				}
			}
			else
			{
				using (Icon ic = new System.Drawing.Icon(GetType(),"icon_bulb_unlit.ico"))
				{
					e.Graphics.DrawIcon(ic, 16, e.Bounds.Y);
				}
			}

			using ( Brush b1 = new SolidBrush(e.ForeColor))
			{
				Rectangle r = e.Bounds;
				// Shifts the text past the swatch and the 16-pixel icon column.
				r.X += 32;
				e.Graphics.DrawString(layer.Name, e.Font, b1, r);
			}
		}

		private void LB_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				int idx = LB.IndexFromPoint(e.X, e.Y);
				if( idx >= 0 )
				{
					// The bulb column toggles visibility; x of exactly 16 or 32 or more does
					// nothing.
					if( e.X > 16 && e.X < 32 )
					{
						((GOBLayer)LB.Items[idx]).Visible = !((GOBLayer)LB.Items[idx]).Visible;
						// Repaints so the bulb icon matches the new state.
						Refresh();
					}
					else
						if( e.X < 16 )
						{
							// dialog box to select new colour
							ColorDialog cdlg = new ColorDialog();
							cdlg.Color = ((GOBLayer)LB.Items[idx]).Color;
							DialogResult res  = cdlg.ShowDialog( this );
							// Cancelling the dialog leaves the layer colour unchanged.
							if( res == DialogResult.OK )
							{
								((GOBLayer)LB.Items[idx]).Color = cdlg.Color;
								Refresh();
							}
						}
				}
			}
		}
	}
}
