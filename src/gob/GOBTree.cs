using System;
using System.Drawing;
using System.Windows.Forms;
using CAM;
using Geom;

namespace gob
{
	/// <summary>
	/// Tree of the open GOB file: one root node with "Layers" and "Machining" branches. Each node's
	/// Tag holds the object it shows, and the selection, context menu and delete handlers all
	/// depend on that Tag.
	/// </summary>
	public class GOBTree : TreeView
	{
		// contains all the gob data
		private GOBFile _gobfile;

		// A reference to the view containing the geometry
		private GeometryView _GeometryView;

		// A reference to the control containing the property grid object
		private PropertyGrid _PropertyGrid;

		// The layer base node
		private TreeNode _Layers;
		// The machine op base node
		private TreeNode _MachineOps;

		// The context menu for machining operations
		private ContextMenu MachineOpMenu;
		// The treenode that the context menu was based on
		private TreeNode _contextnode;

		public TreeNode Machining
		{
			get { return _MachineOps; }
		}

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public GOBTree()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			_GeometryView = null;
			_PropertyGrid = null;

			// Add context menu for machining options
			MachineOpMenu = new ContextMenu();
			MenuItem mi = new MenuItem("Generate Toolpath");
			MachineOpMenu.MenuItems.Add(mi);
			mi.Click += new EventHandler(this.GenerateToolPath_Click);
			mi = new MenuItem("Create GCode File");
			MachineOpMenu.MenuItems.Add(mi);
			mi.Click += new EventHandler(this.CreateGCode_Click);

			// catch right-mouse clicks
			this.MouseUp += new MouseEventHandler(this.GOBTree_MouseUp);
			// catch keydown events
			this.KeyDown += new KeyEventHandler(GOBTree_KeyDown);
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.HideSelection = false;
			this.Size = new System.Drawing.Size(360, 328);
			this.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.GOBTree_AfterSelect);

		}
		#endregion

		private void _InitFromGOBFile()
		{
			// Cleared before the null check, so setting GOBFile to null leaves an empty tree.
			Nodes.Clear();
			if( _gobfile == null ) return;

			TreeNode tn;
			
			tn = Nodes.Add( _gobfile.Name );
			tn.Tag = _gobfile;

			_Layers = tn.Nodes.Add( "Layers" );
			_MachineOps = tn.Nodes.Add( "Machining" );
			// The Machining branch carries MachiningOptions so that right-clicking it offers the
			// same menu as a single op.
			_MachineOps.Tag = _gobfile.MachiningOptions;

			_MachineOps.Expand();
			tn.Expand();
			_Layers.Expand();

			foreach( GOBLayer layer in _gobfile.Layers )
			{
				TreeNode layernode;
				layernode = _Layers.Nodes.Add( layer.Name );
				layernode.Tag = layer;

				foreach( GOBPrimitive prim in layer.Primitives )
				{
					// The label is the type name with a leading "gob." and then "GOB" removed,
					// e.g. "gob.GOBCircle" with ID 4 gives "Circle (4)".
					string name = prim.GetType().ToString();
					if( name.StartsWith("gob.") )
					{
						name = name.Substring(4, name.Length - 4);
					}
					if( name.StartsWith("GOB") )
					{
						name = name.Substring(3, name.Length - 3);
					}
					TreeNode primnode;
					primnode = layernode.Nodes.Add( String.Format("{0} ({1})", name, prim.ID) );
					primnode.Tag = prim;
				}
			}

			// Op labels are positions in MachineOps counted from 0, not IDs. After a delete the
			// remaining labels keep their numbers until the tree is rebuilt.
			int moid = 0;
			foreach( MachineOp op in _gobfile.MachineOps )
			{
				TreeNode moptn;
				moptn = _MachineOps.Nodes.Add( String.Format("MOP:{0}", moid++) );
				moptn.Tag = op;
			}
		}

		private void GOBTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if( GeometryView != null )
			{
				// Only primitive nodes other than layers drive the geometry selection. Every other
				// node clears the selection and shows its Tag in the property grid, which must be
				// set whenever GeometryView is.
				if( e.Node.Tag != null &&
					e.Node.Tag.GetType().IsSubclassOf(typeof(GOBPrimitive)) &&
					!e.Node.Tag.GetType().Equals(typeof(GOBLayer)) )
				{
					GeometryView.SelectGeometry( (GOBPrimitive)e.Node.Tag );
				}
				else
				{
					GeometryView.ClearSelections(false);
					if( e.Node.Tag != null )
					{
						PropertyGrid.SelectedObject = e.Node.Tag;
						
						if( e.Node.Tag is MachineOp ) // highlight geometry used in machineop
						{
							// IDs that no longer resolve to a primitive are skipped.
							foreach( int id in ((MachineOp)e.Node.Tag).PrimitiveIds )
							{
								GOBPrimitive p = GOBFile.FindPrimitive(id);
								if( p != null )
								{
									p.Selected = true;
									GeometryView.SelectedPrimitives.Add( p );
								}
							}
							GeometryView.Invalidate();
						}
					}
				}
			}
		}

		public GOBFile GOBFile
		{
			get
			{
				return _gobfile;
			}
			set
			{
				_gobfile = value;
				// Any assignment rebuilds the whole tree, so existing node references and
				// expansion state are lost.
				_InitFromGOBFile();
			}
		}

		public GeometryView GeometryView
		{
			get
			{
				return _GeometryView;
			}
			set
			{
				_GeometryView = value;
			}
		}

		public PropertyGrid PropertyGrid
		{
			get
			{
				return _PropertyGrid;
			}
			set
			{
				_PropertyGrid = value;
			}
		}

		// Handler for the "Generate Toolpath" menu option.
		private void GenerateToolPath_Click(object sender, System.EventArgs e)
		{
			// _contextnode is only set for MachineOp or MachiningOptions nodes. Any other case
			// here is the Machining branch, which regenerates every op.
			if (_contextnode.Tag is MachineOp)
			{
				MachineOp mop = (MachineOp)_contextnode.Tag;
				mop.GenerateToolpaths( GOBFile );
			} 
			else
			{
				foreach (MachineOp mop in GOBFile.MachineOps)
				{
					mop.GenerateToolpaths( GOBFile );
				}
			}
			GeometryView.Invalidate();
		}

		// If a right click is registered
		private void GOBTree_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				TreeNode tn = GetNodeAt( e.X, e.Y );
				if (tn != null)
				{
					// No menu is shown for other nodes, and _contextnode keeps its previous value.
					if (tn.Tag is MachineOp || tn.Tag is MachiningOptions)
					{
						_contextnode = tn;
						MachineOpMenu.Show(this, new Point(e.X, e.Y));
					}
				}
			}
		}

		// Handler for the "Create GCode" menu option.
		private void CreateGCode_Click(object sender, System.EventArgs e)
		{
			if (_contextnode.Tag is MachineOp)
			{
				MachineOp mop = (MachineOp)_contextnode.Tag;
				// The output path is asked for once and then stored on the op. Marking the file
				// modified keeps the path for the next save. Cancel returns without writing
				// G-code.
				if( mop.OutFile == null )
				{
					SaveFileDialog sdlg = new SaveFileDialog();
					sdlg.Filter = "All Files (*.*)|*.*";
					if( sdlg.ShowDialog( ThisApplication.TopWindow ) == DialogResult.Cancel )
						return;
					mop.OutFile = sdlg.FileName;
					GOBFile.Modified = true;
				}
				MachineOpToGCode mopgcode = new MachineOpToGCode( GOBFile, mop );
				mopgcode.GenerateGCodeFile();
			}
			else if( _contextnode.Tag is MachiningOptions )
			{
				MachiningOptions mopt = (MachiningOptions)_contextnode.Tag;
				if( mopt.OutFile == null )
				{
					SaveFileDialog sdlg = new SaveFileDialog();
					sdlg.Filter = "All Files (*.*)|*.*";
					if( sdlg.ShowDialog( ThisApplication.TopWindow ) == DialogResult.Cancel )
						return;
					mopt.OutFile = sdlg.FileName;
					GOBFile.Modified = true;
				}
				// The Machining branch writes every op into the single file named in
				// MachiningOptions.
				MachineOpToGCode mopgcode = new MachineOpToGCode( GOBFile, GOBFile.MachineOps );
				mopgcode.GenerateGCodeFile();
			}
		}

		private void GOBTree_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// delete machineops if they are deleted from tree
			if( SelectedNode != null && e.KeyCode == Keys.Delete && SelectedNode.Tag is MachineOp)
			{
				MachineOp mop = (MachineOp)SelectedNode.Tag;
				if( ThisApplication.MsgBox(String.Format("Delete machine op {0}?", SelectedNode.Text), MessageBoxButtons.OKCancel) == DialogResult.OK )
				{
					// The op is removed from the model first, then its node. Selection listeners
					// are notified afterwards so they see the updated list.
					GOBFile.MachineOps.Remove( mop );
					SelectedNode.Remove();
					GOBFile.Modified = true;
					this.GeometryView.Invalidate();
					GeometryView.OnSelectionChanged();
				}
			}
		}
	}
}
