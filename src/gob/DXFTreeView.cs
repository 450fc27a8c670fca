/*
 * Shows a loaded DXF file as a tree in a docked TreeView. The constructor stores the file and
 * builds the tree once. The parameterless BuildTree adds a root node named after the file with one
 * child per section. The recursive overload then fills each section with its entities, nesting a
 * node for every group.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace gob
{
    public class DXFTreeView : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TreeView DXFTree;

        DXFFile2 _dxffile;

        private System.ComponentModel.Container components = null;

        public DXFTreeView(DXFFile2 dxffile)
        {
            InitializeComponent();

            // _dxffile must be set before BuildTree runs, since BuildTree reads its Filename and
            // Sections.
            _dxffile = dxffile;
            BuildTree();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.DXFTree = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // DXFTree
            // 
            this.DXFTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DXFTree.ImageIndex = -1;
            this.DXFTree.Location = new System.Drawing.Point(0, 0);
            this.DXFTree.Name = "DXFTree";
            this.DXFTree.SelectedImageIndex = -1;
            this.DXFTree.Size = new System.Drawing.Size(452, 418);
            this.DXFTree.TabIndex = 0;
            // 
            // DXFTreeView
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(452, 418);
            this.Controls.Add(this.DXFTree);
            this.Name = "DXFTreeView";
            this.Text = "DXF Tree";
            this.ResumeLayout(false);

        }
        #endregion

        public void BuildTree(DXFGroup group, TreeNode root)
        {
            //add all the entities to the root node
            TreeNode node;
            foreach ( DXFEnt ent in group.Entities )
            {
                node = new TreeNode();

                if ( ent.IsGroup )
                {
                    node.Text = ((DXFGroup)ent).Name;
                    BuildTree( (DXFGroup)ent , node );
                }
                else
                {
                    // Non-group entities show their group code and value, so code 10 with value
                    // 2.5 reads "10 - 2.5".
                    node.Text = string.Format("{0} - {1}", ent.GroupCode , ent.Value.ToString());
                }

                root.Nodes.Add(node);
            }
        }

        public void BuildTree()
        {
            TreeNode root = new TreeNode(_dxffile.Filename);
            root.Expand();
            DXFTree.Nodes.Add(root);

            TreeNode sectionNode=null;

            foreach(DXFSection section in _dxffile.Sections)
            {
                sectionNode = new TreeNode(section.Name);
                root.Nodes.Add(sectionNode);
                // The cast requires each section to be a DXFGroup, or it throws
                // InvalidCastException; the section's entities are then added under its node.
                BuildTree((DXFGroup)section , sectionNode);
            }
        }
    }
}
