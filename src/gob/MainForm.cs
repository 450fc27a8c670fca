/*
 * Builds the main window and wires its parts together. The constructor registers the log, tree and
 * property grid with ThisApplication, points the tree and the geometry view at each other, and
 * opens an empty document. Every document change goes through SetGOBFile, which gives the same
 * GOBFile to the view and the tree and clears the property grid. A selection in the view flows
 * into the property grid, and edits there flow back to the primitives and cause a redraw. Commands
 * that would replace the document, and closing the window, first ask CheckModified and stop when
 * it returns false.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CAM;

namespace gob
{
    /// <summary>
    /// The main window: the object tree with the property grid under it, the geometry view and
    /// the log, joined to one another and to ThisApplication.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem mnuFile;
        private System.Windows.Forms.MenuItem mnuFileNew;
        private System.Windows.Forms.MenuItem mnuFileOpen;
        private System.Windows.Forms.MenuItem mnuFileSave;
        private System.Windows.Forms.MenuItem mnuFileSaveAs;
        private System.Windows.Forms.MenuItem mnuFileImportDXF;
        private System.Windows.Forms.MenuItem mnuFileExportDXF;
        private System.Windows.Forms.MenuItem mnuFileSaveImage;
        private System.Windows.Forms.MenuItem mnuFileExit;
        private System.Windows.Forms.MenuItem mnuView;
        private System.Windows.Forms.MenuItem mnuViewZoomToFit;
        private System.Windows.Forms.MenuItem mnuViewActualSize;
        private System.Windows.Forms.MenuItem mnuViewLayers;
        private System.Windows.Forms.MenuItem mnuViewDXFTree;
        private System.Windows.Forms.MenuItem mnuTools;
        private System.Windows.Forms.MenuItem mnuToolsScripts;
        private System.Windows.Forms.MenuItem mnuToolsGCode;
        private System.Windows.Forms.MenuItem mnuToolsHeightMap;
        private System.Windows.Forms.MenuItem mnuToolsOptions;
        private System.Windows.Forms.MenuItem mnuMachining;
        private System.Windows.Forms.MenuItem mnuMachiningNewOp;
        private System.Windows.Forms.Panel LeftPanel;
        private System.Windows.Forms.Splitter LeftSplitter;
        private System.Windows.Forms.Splitter TreeSplitter;
        private System.Windows.Forms.Splitter LogSplitter;
        public GOBTree GOBTree;
        public System.Windows.Forms.PropertyGrid ObjectProperties;
        public GeometryView GeometryView;
        public System.Windows.Forms.ListBox Log;

        /// <summary>
        /// The last DXF file imported, for the DXF tree
        /// </summary>
        protected DXFFile2 _dxffile = null;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public MainForm()
        {
            InitializeComponent();

            // All of this wiring comes before the SetGOBFile call at the end of the constructor;
            // calling it earlier would give the document to a view and tree that are not yet
            // linked to each other.
            ThisApplication.TopWindow = this;
            ThisApplication.TextLogger = Log;
            ThisApplication.TreeView = GOBTree;
            ThisApplication.ObjectProperties = ObjectProperties;
            GOBTree.GeometryView = GeometryView;
            GOBTree.PropertyGrid = ObjectProperties;
            GeometryView.GOBTree = GOBTree;
            GeometryView.ReadAppConfig();
            GeometryView.SelectionChanged += new EventHandler(this.GeometryView_SelectionChanged);
            GeometryView.MouseDown += new MouseEventHandler(this.GeometryView_MouseDown);
            ObjectProperties.PropertyValueChanged += new PropertyValueChangedEventHandler(this.ObjectProperties_PropertyValueChanged);

            // A blank document is made and shown at startup, without the modified check that the
            // New command does.
            GOBFile gobfile = new GOBFile();
            gobfile.NewFile();
            SetGOBFile(gobfile);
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
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnuFile = new System.Windows.Forms.MenuItem();
            this.mnuFileNew = new System.Windows.Forms.MenuItem();
            this.mnuFileOpen = new System.Windows.Forms.MenuItem();
            this.mnuFileSave = new System.Windows.Forms.MenuItem();
            this.mnuFileSaveAs = new System.Windows.Forms.MenuItem();
            this.mnuFileImportDXF = new System.Windows.Forms.MenuItem();
            this.mnuFileExportDXF = new System.Windows.Forms.MenuItem();
            this.mnuFileSaveImage = new System.Windows.Forms.MenuItem();
            this.mnuFileExit = new System.Windows.Forms.MenuItem();
            this.mnuView = new System.Windows.Forms.MenuItem();
            this.mnuViewZoomToFit = new System.Windows.Forms.MenuItem();
            this.mnuViewActualSize = new System.Windows.Forms.MenuItem();
            this.mnuViewLayers = new System.Windows.Forms.MenuItem();
            this.mnuViewDXFTree = new System.Windows.Forms.MenuItem();
            this.mnuTools = new System.Windows.Forms.MenuItem();
            this.mnuToolsScripts = new System.Windows.Forms.MenuItem();
            this.mnuToolsGCode = new System.Windows.Forms.MenuItem();
            this.mnuToolsHeightMap = new System.Windows.Forms.MenuItem();
            this.mnuToolsOptions = new System.Windows.Forms.MenuItem();
            this.mnuMachining = new System.Windows.Forms.MenuItem();
            this.mnuMachiningNewOp = new System.Windows.Forms.MenuItem();
            this.LeftPanel = new System.Windows.Forms.Panel();
            this.LeftSplitter = new System.Windows.Forms.Splitter();
            this.TreeSplitter = new System.Windows.Forms.Splitter();
            this.LogSplitter = new System.Windows.Forms.Splitter();
            this.GOBTree = new gob.GOBTree();
            this.ObjectProperties = new System.Windows.Forms.PropertyGrid();
            this.GeometryView = new gob.GeometryView();
            this.Log = new System.Windows.Forms.ListBox();
            this.LeftPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                      this.mnuFile,
                                                                                      this.mnuView,
                                                                                      this.mnuTools,
                                                                                      this.mnuMachining});
            // 
            // mnuFile
            // 
            this.mnuFile.Index = 0;
            this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                    this.mnuFileNew,
                                                                                    this.mnuFileOpen,
                                                                                    this.mnuFileSave,
                                                                                    this.mnuFileSaveAs,
                                                                                    this.mnuFileImportDXF,
                                                                                    this.mnuFileExportDXF,
                                                                                    this.mnuFileSaveImage,
                                                                                    this.mnuFileExit});
            this.mnuFile.Text = "&File";
            this.mnuFileNew.Index = 0;
            this.mnuFileNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
            this.mnuFileNew.Text = "&New";
            this.mnuFileNew.Click += new System.EventHandler(this.mnuFileNew_Click);
            this.mnuFileOpen.Index = 1;
            this.mnuFileOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.mnuFileOpen.Text = "&Open";
            this.mnuFileOpen.Click += new System.EventHandler(this.mnuFileOpen_Click);
            this.mnuFileSave.Index = 2;
            this.mnuFileSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.mnuFileSave.Text = "&Save";
            this.mnuFileSave.Click += new System.EventHandler(this.mnuFileSave_Click);
            this.mnuFileSaveAs.Index = 3;
            this.mnuFileSaveAs.Text = "Save &As";
            this.mnuFileSaveAs.Click += new System.EventHandler(this.mnuFileSaveAs_Click);
            this.mnuFileImportDXF.Index = 4;
            this.mnuFileImportDXF.Text = "&Import DXF";
            this.mnuFileImportDXF.Click += new System.EventHandler(this.mnuFileImportDXF_Click);
            this.mnuFileExportDXF.Index = 5;
            this.mnuFileExportDXF.Text = "&Export DXF";
            this.mnuFileExportDXF.Click += new System.EventHandler(this.mnuFileExportDXF_Click);
            this.mnuFileSaveImage.Index = 6;
            this.mnuFileSaveImage.Text = "Save &View As Image";
            this.mnuFileSaveImage.Click += new System.EventHandler(this.mnuFileSaveImage_Click);
            this.mnuFileExit.Index = 7;
            this.mnuFileExit.Text = "E&xit";
            this.mnuFileExit.Click += new System.EventHandler(this.mnuFileExit_Click);
            // 
            // mnuView
            // 
            this.mnuView.Index = 1;
            this.mnuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                    this.mnuViewZoomToFit,
                                                                                    this.mnuViewActualSize,
                                                                                    this.mnuViewLayers,
                                                                                    this.mnuViewDXFTree});
            this.mnuView.Text = "&View";
            this.mnuViewZoomToFit.Index = 0;
            this.mnuViewZoomToFit.Text = "Zoom To &Fit";
            this.mnuViewZoomToFit.Click += new System.EventHandler(this.mnuViewZoomToFit_Click);
            this.mnuViewActualSize.Index = 1;
            this.mnuViewActualSize.Text = "&Actual Size";
            this.mnuViewActualSize.Click += new System.EventHandler(this.mnuViewActualSize_Click);
            this.mnuViewLayers.Index = 2;
            this.mnuViewLayers.Text = "&Layers";
            this.mnuViewLayers.Click += new System.EventHandler(this.mnuViewLayers_Click);
            this.mnuViewDXFTree.Index = 3;
            this.mnuViewDXFTree.Text = "&DXF Tree";
            this.mnuViewDXFTree.Click += new System.EventHandler(this.mnuViewDXFTree_Click);
            // 
            // mnuTools
            // 
            this.mnuTools.Index = 2;
            this.mnuTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                     this.mnuToolsScripts,
                                                                                     this.mnuToolsGCode,
                                                                                     this.mnuToolsHeightMap,
                                                                                     this.mnuToolsOptions});
            this.mnuTools.Text = "&Tools";
            this.mnuToolsScripts.Index = 0;
            this.mnuToolsScripts.Text = "&Scripts";
            this.mnuToolsScripts.Click += new System.EventHandler(this.mnuToolsScripts_Click);
            this.mnuToolsGCode.Index = 1;
            this.mnuToolsGCode.Text = "&G-Code Generator";
            this.mnuToolsGCode.Click += new System.EventHandler(this.mnuToolsGCode_Click);
            this.mnuToolsHeightMap.Index = 2;
            this.mnuToolsHeightMap.Text = "&Bitmap Height Map";
            this.mnuToolsHeightMap.Click += new System.EventHandler(this.mnuToolsHeightMap_Click);
            this.mnuToolsOptions.Index = 3;
            this.mnuToolsOptions.Text = "&Options";
            this.mnuToolsOptions.Click += new System.EventHandler(this.mnuToolsOptions_Click);
            // 
            // mnuMachining
            // 
            this.mnuMachining.Index = 3;
            this.mnuMachining.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                         this.mnuMachiningNewOp});
            this.mnuMachining.Text = "&Machining";
            this.mnuMachiningNewOp.Index = 0;
            this.mnuMachiningNewOp.Text = "&New Machine Op";
            this.mnuMachiningNewOp.Click += new System.EventHandler(this.mnuMachiningNewOp_Click);
            // 
            // LeftPanel
            // 
            this.LeftPanel.Controls.Add(this.GOBTree);
            this.LeftPanel.Controls.Add(this.TreeSplitter);
            this.LeftPanel.Controls.Add(this.ObjectProperties);
            this.LeftPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.LeftPanel.Name = "LeftPanel";
            this.LeftPanel.Size = new System.Drawing.Size(240, 560);
            this.GOBTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GOBTree.Name = "GOBTree";
            this.TreeSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.TreeSplitter.Name = "TreeSplitter";
            this.ObjectProperties.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ObjectProperties.Name = "ObjectProperties";
            this.ObjectProperties.Size = new System.Drawing.Size(240, 280);
            this.LeftSplitter.Location = new System.Drawing.Point(240, 0);
            this.LeftSplitter.Name = "LeftSplitter";
            // 
            // Log
            // 
            this.Log.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.Log.Name = "Log";
            this.Log.Size = new System.Drawing.Size(560, 108);
            this.LogSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.LogSplitter.Name = "LogSplitter";
            // 
            // GeometryView
            // 
            this.GeometryView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GeometryView.Name = "GeometryView";
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(800, 560);
            this.Controls.Add(this.GeometryView);
            this.Controls.Add(this.LogSplitter);
            this.Controls.Add(this.Log);
            this.Controls.Add(this.LeftSplitter);
            this.Controls.Add(this.LeftPanel);
            this.Menu = this.mainMenu1;
            this.Name = "MainForm";
            this.Text = "GOB";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.LeftPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Shows a document in the view and the tree
        /// </summary>
        public void SetGOBFile(GOBFile gobfile)
        {
            // The view and the tree share one instance, so the menu handlers can treat
            // GeometryView.GOBFile as the current document.
            GeometryView.GOBFile = gobfile;
            GOBTree.GOBFile = gobfile;
            // Clearing the grid stops it from editing a primitive of the previous document.
            ObjectProperties.SelectedObject = null;
            // ZoomToFit runs only when the view already has a window handle; Invalidate asks for a
            // redraw either way.
            if (GeometryView.IsHandleCreated)
                GeometryView.ZoomToFit();
            GeometryView.Invalidate();
        }

        /// <summary>
        /// Reads a DXF file into the layers of a new document
        /// </summary>
        public void ImportDXF(string filename)
        {
            // If ReadFile or ExtractGeometry throws, the current document and _dxffile stay as
            // they were, because both are replaced only at the end. The new document is named
            // after the file without its folder, so parts\bracket.dxf gives bracket.dxf.
            DXFFile2 dxf = new DXFFile2();
            dxf.ReadFile(filename);
            GOBFile gobfile = new GOBFile();
            gobfile.NewFile();
            dxf.ExtractGeometry(gobfile);
            gobfile.Name = System.IO.Path.GetFileName(filename);
            _dxffile = dxf;
            SetGOBFile(gobfile);
        }

        private void GeometryView_SelectionChanged(object sender, EventArgs e)
        {
            // One selected primitive goes to SelectedObject. Several are copied into an array for
            // SelectedObjects, so the grid shows the properties they share. An empty selection
            // clears the grid.
            if (GeometryView.SelectedPrimitives.Count == 1)
                ObjectProperties.SelectedObject = GeometryView.SelectedPrimitives[0];
            else if (GeometryView.SelectedPrimitives.Count > 1)
            {
                object[] sel = new object[GeometryView.SelectedPrimitives.Count];
                GeometryView.SelectedPrimitives.CopyTo(sel, 0);
                ObjectProperties.SelectedObjects = sel;
            }
            else
                ObjectProperties.SelectedObject = null;
        }

        /// <summary>
        /// An edit in the property grid updates the shapes bound to it and redraws them
        /// </summary>
        private void ObjectProperties_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            // SelectedObjects covers both the single and the multiple selection, so every shape
            // that was just edited gets Update; objects that are not GOBPrimitive are skipped.
            foreach (object o in ObjectProperties.SelectedObjects)
                if (o is GOBPrimitive)
                    ((GOBPrimitive)o).Update();
            GeometryView.Invalidate();
        }

        /// <summary>
        /// A click gives the view the keyboard, for Delete and Ctrl+A
        /// </summary>
        private void GeometryView_MouseDown(object sender, MouseEventArgs e)
        {
            GeometryView.Focus();
        }

        private void mnuFileNew_Click(object sender, System.EventArgs e)
        {
            // A false result from CheckModified leaves the current document in place, and a new
            // one replaces it only when NewFile returns true.
            if (!GeometryView.GOBFile.CheckModified()) return;
            GOBFile gobfile = new GOBFile();
            if (gobfile.NewFile())
                SetGOBFile(gobfile);
        }

        private void mnuFileOpen_Click(object sender, System.EventArgs e)
        {
            if (!GeometryView.GOBFile.CheckModified()) return;
            GOBFile gobfile = new GOBFile();
            // A false result from Open leaves the current document showing.
            if (gobfile.Open())
                SetGOBFile(gobfile);
        }

        private void mnuFileSave_Click(object sender, System.EventArgs e)
        {
            GeometryView.GOBFile.Save();
        }

        private void mnuFileSaveAs_Click(object sender, System.EventArgs e)
        {
            GeometryView.GOBFile.SaveAs();
        }

        private void mnuFileImportDXF_Click(object sender, System.EventArgs e)
        {
            // The modified check comes before the file dialog, so the current document is settled
            // before a new file is chosen.
            if (!GeometryView.GOBFile.CheckModified()) return;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "DXF Files (*.dxf)|*.dxf|All Files (*.*)|*.*";
            dlg.DefaultExt = "dxf";
            if (dlg.ShowDialog(this) == DialogResult.OK)
                ImportDXF(dlg.FileName);
        }

        private void mnuFileExportDXF_Click(object sender, System.EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "DXF Files (*.dxf)|*.dxf";
            dlg.DefaultExt = "dxf";
            // Cancelling writes nothing. Otherwise a new DXFFile2 is built from the current
            // document alone, not from the last imported _dxffile.
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            DXFFile2 dxf = new DXFFile2();
            dxf.GeometryToDXF(GeometryView.GOBFile);
            dxf.WriteToFile(dlg.FileName);
        }

        private void mnuFileSaveImage_Click(object sender, System.EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "PNG Images (*.png)|*.png|All Files (*.*)|*.*";
            dlg.DefaultExt = "png";
            if (dlg.ShowDialog(this) == DialogResult.OK)
                GeometryView.RenderToBitmap(dlg.FileName);
        }

        private void mnuFileExit_Click(object sender, System.EventArgs e)
        {
            // Close raises Closing, so Exit gets the same modified check as the window's close
            // box.
            Close();
        }

        private void mnuViewZoomToFit_Click(object sender, System.EventArgs e)
        {
            GeometryView.ZoomToFit();
            GeometryView.Invalidate();
        }

        private void mnuViewActualSize_Click(object sender, System.EventArgs e)
        {
            GeometryView.ZoomToActualSize();
            GeometryView.Invalidate();
        }

        private void mnuViewLayers_Click(object sender, System.EventArgs e)
        {
            GeometryView.OpenLayersUI();
        }

        private void mnuViewDXFTree_Click(object sender, System.EventArgs e)
        {
            // _dxffile is null until the first import and is replaced by each later one. New and
            // Open leave it alone, so this tree shows the last imported file even after the
            // document has changed.
            if (_dxffile == null)
            {
                ThisApplication.MsgBox("No DXF file has been imported.");
                return;
            }
            new DXFTreeView(_dxffile).Show();
        }

        private void mnuToolsScripts_Click(object sender, System.EventArgs e)
        {
            // Scripts and the height-map viewer open modeless, each linked to the live view, so
            // they act on whatever document the view holds at the time; the G-code generator opens
            // modal over this form.
            ScriptTabView scripts = new ScriptTabView();
            scripts.GeometryView = GeometryView;
            scripts.GOBTree = GOBTree;
            scripts.Show();
        }

        private void mnuToolsGCode_Click(object sender, System.EventArgs e)
        {
            GCodeUI gcodeui = new GCodeUI();
            gcodeui.GeometryView = GeometryView;
            gcodeui.ShowDialog(this);
        }

        private void mnuToolsHeightMap_Click(object sender, System.EventArgs e)
        {
            BitmapViewer viewer = new BitmapViewer();
            viewer.GeometryView = GeometryView;
            viewer.Show();
        }

        private void mnuToolsOptions_Click(object sender, System.EventArgs e)
        {
            // The grid writes straight into GOBConfig.Defaults. After the dialog closes, whatever
            // its result, the view rereads its settings and redraws.
            PropertyGrid pg = new PropertyGrid();
            pg.SelectedObject = GOBConfig.Defaults;
            ControlWrapper wrapper = new ControlWrapper(pg);
            wrapper.Text = "Options";
            wrapper.ShowDialog(this);
            GeometryView.ReadAppConfig();
            GeometryView.Invalidate();
        }

        private void mnuMachiningNewOp_Click(object sender, System.EventArgs e)
        {
            // With no shape selected, the user is told and nothing changes.
            if (GeometryView.SelectedPrimitives.Count == 0)
            {
                ThisApplication.MsgBox("Select the shapes to machine first.");
                return;
            }
            GOBFile gobfile = GeometryView.GOBFile;
            gobfile.MachineOps.Add(new MachineOp(gobfile, GeometryView.SelectedPrimitives));
            // Setting Modified lets CheckModified see the new operation at the next New, Open,
            // import or close; giving the tree the same GOBFile again is the only refresh done
            // here.
            gobfile.Modified = true;
            GOBTree.GOBFile = gobfile;
        }

        private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A false result cancels the close, so the window and the document stay open.
            if (!GeometryView.GOBFile.CheckModified())
                e.Cancel = true;
        }
    }
}
