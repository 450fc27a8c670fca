/*
 * Shows an image in a form and turns it into heightmap geometry. File > Open builds a Bitmap from
 * the chosen file and passes it to LoadImage, which displays it and sizes the client area to fit
 * it. Tools > Options lets the user edit the shared HeightMapGenerator in a property grid. Tools >
 * Generate Heightmap hands that generator the current bitmap and the GOBFile of the public
 * GeometryView, runs it, then refits and repaints the view. The caller must assign GeometryView
 * before a heightmap is generated.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D; 
using System.Xml;
using System.Xml.Serialization;

namespace gob
{
    public class BitmapViewer : System.Windows.Forms.Form
    {
        System.Windows.Forms.PictureBox Pic;
        System.Drawing.Image m_img;
        System.Windows.Forms.MainMenu mainMenu1;
        System.Windows.Forms.MenuItem mnuFile;
        System.Windows.Forms.MenuItem mnuFileOpen;
        System.Windows.Forms.MenuItem mnuTools;
        System.Windows.Forms.MenuItem mnuToolsHeightMap;
        public GeometryView GeometryView;
        System.Drawing.Bitmap _bmp;
        System.Windows.Forms.MenuItem mnuToolsOptions;
        public HeightMapGenerator HMGenerator;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        public BitmapViewer()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            HMGenerator = new HeightMapGenerator();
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

        private void InitializeComponent()
        {
            this.Pic = new System.Windows.Forms.PictureBox();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnuFile = new System.Windows.Forms.MenuItem();
            this.mnuFileOpen = new System.Windows.Forms.MenuItem();
            this.mnuTools = new System.Windows.Forms.MenuItem();
            this.mnuToolsHeightMap = new System.Windows.Forms.MenuItem();
            this.mnuToolsOptions = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // Pic
            // 
            this.Pic.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.Pic.Location = new System.Drawing.Point(0, 0);
            this.Pic.Name = "Pic";
            this.Pic.Size = new System.Drawing.Size(608, 384);
            this.Pic.TabIndex = 0;
            this.Pic.TabStop = false;
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mnuFile,
																					  this.mnuTools});
            // 
            // mnuFile
            // 
            this.mnuFile.Index = 0;
            this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.mnuFileOpen});
            this.mnuFile.Text = "File";
            //
            // mnuFileOpen
            //
            this.mnuFileOpen.Index = 0;
            this.mnuFileOpen.Text = "Open";
            this.mnuFileOpen.Click += new System.EventHandler(mnuFileOpen_Click);


            this.mnuTools.Index = 1;
            this.mnuTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                      this.mnuToolsHeightMap,
                                                                                      this.mnuToolsOptions});
            this.mnuTools.Text = "Tools";
            // 
            // mnuToolsHeightMap
            // 
            this.mnuToolsHeightMap.Index = 0;
            this.mnuToolsHeightMap.Text = "Generate Heightmap";
            this.mnuToolsHeightMap.Click += new System.EventHandler(this.mnuToolsHeightMap_Click);
            // 
            // mnuToolsOptions
            // 
            this.mnuToolsOptions.Index = 1;
            this.mnuToolsOptions.Text = "Options";
            this.mnuToolsOptions.Click += new System.EventHandler(this.mnuToolsOptions_Click);
            // 
            // BitmapViewer
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(284, 145);
            this.Controls.Add(this.Pic);
            this.Menu = this.mainMenu1;
            this.Name = "BitmapViewer";
            this.Text = "BitmapViewer";
            this.ResumeLayout(false);
        }


        public void LoadImage(Bitmap bm)
        {
            // the image shown before is let go, and with it its file
            if (_bmp != null)
                _bmp.Dispose();
            _bmp = bm;
            m_img = bm;
            Pic.Image = m_img;

            // The client area takes the image's size, so a 640x480 image gives a 640x480 client
            // area.
            this.ClientSize = new System.Drawing.Size(m_img.Width, m_img.Height);
        }


        private void mnuToolsOptions_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.PropertyGrid pg = new PropertyGrid();

            // The grid edits the generator object itself, so changed settings carry over to the
            // next Generate.
            pg.SelectedObject = HMGenerator;

            ControlWrapper wrapper = new ControlWrapper(pg);
            wrapper.Text = "Heightmap Generator Options";
            wrapper.ShowDialog(this);
            // A form shown with ShowDialog is not disposed when it closes, so it is released here.
            wrapper.Dispose();
        }

        private void mnuToolsHeightMap_Click(object sender, System.EventArgs e)
        {
            // Gives the generator a file to write into when the view has none yet.
            if (GeometryView.GOBFile == null)
                GeometryView.GOBFile = new GOBFile();

            HMGenerator.GOBFile = GeometryView.GOBFile;
            // _bmp stays null until an image has been loaded.
            HMGenerator.Bitmap = _bmp;
            
            HMGenerator.Generate();

            // Resetting translations and zooming to fit brings the new geometry into view, and
            // Invalidate followed by Update repaints it at once.
            GeometryView.ResetTranslations();
            GeometryView.ZoomToFit();
            GeometryView.Invalidate();
            GeometryView.Update();
        }

        private void mnuFileOpen_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new OpenFileDialog();

            dlg.Filter = "Image Files (*.bmp; *.jpg; *.png; ...)|*.bmp;*.jpg;*.png|all files|*.*";
            dlg.DefaultExt = "dxf";
            if (dlg.ShowDialog() != DialogResult.OK)
                return;

            try
            {
                LoadImage(dlg.FileName);
            }
            catch (ArgumentException ex)
            {
                // not an image this program can read
                MessageBox.Show(this, ex.Message);
            }
        }

        public void LoadImage(string filename)
        {
            // The Open handler catches the ArgumentException thrown here for files that are not
            // readable images.
            LoadImage(new Bitmap(filename));
        }

    }
}
