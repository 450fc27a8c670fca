/*
 * Shows a dialog where the user edits a GeometryToGCode generator in a property grid and writes an
 * output file for the geometry selected in a GeometryView. Write File checks that something is
 * selected and an output name is set, then hands the view's document to the generator and runs its
 * start, header, geometry, footer and write steps in that fixed order. On closing, the checkbox
 * state is stored in the defaults, and when it is ticked the edited settings are copied back into
 * them.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.ComponentModel.Design.Serialization;

namespace gob
{
    /// <summary>
    /// Summary description for GCodeUI.
    /// </summary>
    public class GCodeUI : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PropertyGrid Prop;
        private System.Windows.Forms.Button btnGo;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        protected GeometryToGCode _generator;
        protected GeometryView _gview;
        /// <summary>
        /// btnGo_Click reads SelectedPrimitives and GOBFile from this view, so it has to be
        /// assigned before Write File is pressed.
        /// </summary>
        public GeometryView GeometryView
        {
            get { return _gview; }
            set { _gview = value; }
        }
        private System.Windows.Forms.CheckBox bSetDefaults;

        public GCodeUI()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // The generator starts from the configured defaults, and the grid edits this instance
            // directly, so edits apply to the next Write File.
            _generator = new GeometryToGCode(GOBConfig.Defaults.GeometryToGCode);
            this.bSetDefaults.Checked = GOBConfig.Defaults.UseGCodeUIDefaults;

            Prop.SelectedObject = _generator;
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(GCodeUI));
            this.Prop = new System.Windows.Forms.PropertyGrid();
            this.btnGo = new System.Windows.Forms.Button();
            this.bSetDefaults = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // Prop
            // 
            this.Prop.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right);
            this.Prop.CommandsVisibleIfAvailable = true;
            this.Prop.LargeButtons = false;
            this.Prop.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.Prop.Location = new System.Drawing.Point(0, 0);
            this.Prop.Name = "Prop";
            this.Prop.Size = new System.Drawing.Size(364, 376);
            this.Prop.TabIndex = 1;
            this.Prop.Text = "PropertyGrid";
            this.Prop.ViewBackColor = System.Drawing.SystemColors.Window;
            this.Prop.ViewForeColor = System.Drawing.SystemColors.WindowText;
            // 
            // btnGo
            // 
            this.btnGo.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.btnGo.Location = new System.Drawing.Point(284, 384);
            this.btnGo.Name = "btnGo";
            this.btnGo.TabIndex = 2;
            this.btnGo.Text = "Write File";
            this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
            // 
            // bSetDefaults
            // 
            this.bSetDefaults.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.bSetDefaults.Location = new System.Drawing.Point(4, 384);
            this.bSetDefaults.Name = "bSetDefaults";
            this.bSetDefaults.Size = new System.Drawing.Size(208, 24);
            this.bSetDefaults.TabIndex = 3;
            this.bSetDefaults.Text = "Change defaults to these values";
            // 
            // GCodeUI
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(364, 414);
            this.Controls.Add(this.bSetDefaults);
            this.Controls.Add(this.btnGo);
            this.Controls.Add(this.Prop);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "GCodeUI";
            this.Text = "GCode Generator";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.GCodeUI_Closing);
            this.ResumeLayout(false);
        }
        #endregion

        private void btnGo_Click(object sender, System.EventArgs e)
        {
            if (_gview.SelectedPrimitives.Count == 0)
            {
                ThisApplication.MsgBox("No objects selected!");
                return;
            }
            if (_generator.OutFile.Length == 0)
            {
                ThisApplication.MsgBox("No output filename specified!");
                return;
            }
            // The document is assigned again on every click, so the output always follows the
            // view's current document; Finished appears only if none of the steps throws.
            _generator.GOBFile = _gview.GOBFile;
            _generator.Start();
            _generator.WriteHeader();
            _generator.AddAllSelectedGeometry();
            _generator.WriteFooter();
            _generator.WriteFile();
            ThisApplication.MsgBox("Finished");
        }

        private void GCodeUI_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The checkbox choice is remembered even when unticked; only a ticked box overwrites
            // the default generator settings with this dialog's values.
            GOBConfig.Defaults.UseGCodeUIDefaults = this.bSetDefaults.Checked;
            if (this.bSetDefaults.Checked)
                GOBConfig.Defaults.GeometryToGCode.Copy(this._generator);
        }
    }
}
