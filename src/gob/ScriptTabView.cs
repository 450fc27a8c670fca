/*
 * Hosts a tabbed set of script editors and runs the selected one against the geometry file shown
 * in GeometryView. Each tab holds one TextEdit, which CurrentScript finds; the menu handlers and
 * shortcuts work through it or loop over every tab. Compile first lets CheckGOBFileType swap in a
 * geometry file of the type the language needs. It then passes the text to the JavaScript or
 * VBScript host, or feeds it to the file's own ReadTextStream, and finally points GOBTree at the
 * possibly new file. A script's language comes from the menu item used or from its file extension.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace gob {
	public class ScriptTabView : Form {
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.MenuItem mnuFileNew;
		private System.Windows.Forms.MenuItem mnuFileOpen;
		private System.Windows.Forms.MenuItem mnuFileClose;
		private System.Windows.Forms.MenuItem mnuFileSave;
		private System.Windows.Forms.MenuItem mnuFileSaveAs;
		private System.Windows.Forms.MenuItem mnuFileNewJavascript;
		private System.Windows.Forms.MenuItem mnuFileNewGCode;
		private System.Windows.Forms.MenuItem mnuFileNewTextGeometry;
		private System.Windows.Forms.MenuItem mnuTools;
		private System.Windows.Forms.MenuItem mnuToolsCompile;
		private System.Windows.Forms.TabControl Tabs;
		private System.Windows.Forms.MenuItem mnuFileSaveAll;
		public  GeometryView GeometryView;
		private System.Windows.Forms.MenuItem mnuFileNewVBScript;
		public  GOBTree GOBTree;

		private System.Windows.Forms.MenuItem mnuEdit;
		private System.Windows.Forms.MenuItem mnuEditUndo;
		private System.Windows.Forms.MenuItem mnuEditFind;
		private System.Windows.Forms.MenuItem mnuView;
		private MenuItem mnuViewTransparent;
		private MenuItem mnuToolsStyle;
		public  FindDialog FindDialog;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The find dialog is created once and owned by this form; each search request points it at
		/// the current script.
		/// </summary>
		public ScriptTabView() {
			InitializeComponent();
			FindDialog=new FindDialog();
			FindDialog.Owner=this;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing) {
				if(components != null) {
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
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ScriptTabView));
			this.Tabs = new System.Windows.Forms.TabControl();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuFile = new System.Windows.Forms.MenuItem();
			this.mnuFileNew = new System.Windows.Forms.MenuItem();
			this.mnuFileNewJavascript = new System.Windows.Forms.MenuItem();
			this.mnuFileNewVBScript = new System.Windows.Forms.MenuItem();
			this.mnuFileNewGCode = new System.Windows.Forms.MenuItem();
			this.mnuFileNewTextGeometry = new System.Windows.Forms.MenuItem();
			this.mnuFileOpen = new System.Windows.Forms.MenuItem();
			this.mnuFileClose = new System.Windows.Forms.MenuItem();
			this.mnuFileSave = new System.Windows.Forms.MenuItem();
			this.mnuFileSaveAs = new System.Windows.Forms.MenuItem();
			this.mnuFileSaveAll = new System.Windows.Forms.MenuItem();
			this.mnuEdit = new System.Windows.Forms.MenuItem();
			this.mnuEditUndo = new System.Windows.Forms.MenuItem();
			this.mnuEditFind = new System.Windows.Forms.MenuItem();
			this.mnuTools = new System.Windows.Forms.MenuItem();
			this.mnuToolsCompile = new System.Windows.Forms.MenuItem();
			this.mnuView = new System.Windows.Forms.MenuItem();
			this.mnuViewTransparent = new System.Windows.Forms.MenuItem();
			this.mnuToolsStyle = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// Tabs
			// 
			this.Tabs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Tabs.Location = new System.Drawing.Point(0, 0);
			this.Tabs.Name = "Tabs";
			this.Tabs.SelectedIndex = 0;
			this.Tabs.Size = new System.Drawing.Size(640, 457);
			this.Tabs.TabIndex = 0;
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mnuFile,
				this.mnuEdit,
				this.mnuTools,
				this.mnuView});
			// 
			// mnuFile
			// 
			this.mnuFile.Index = 0;
			this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mnuFileNew,
				this.mnuFileOpen,
				this.mnuFileClose,
				this.mnuFileSave,
				this.mnuFileSaveAs,
				this.mnuFileSaveAll});
			this.mnuFile.Text = "File";
			// 
			// mnuFileNew
			// 
			this.mnuFileNew.Index = 0;
			this.mnuFileNew.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mnuFileNewJavascript,
				this.mnuFileNewVBScript,
				this.mnuFileNewGCode,
				this.mnuFileNewTextGeometry});
			this.mnuFileNew.Text = "New";
			// 
			// mnuFileNewJavascript
			// 
			this.mnuFileNewJavascript.Index = 0;
			this.mnuFileNewJavascript.Text = "Javascript";
			this.mnuFileNewJavascript.Click += new System.EventHandler(this.mnuFileNewJavascript_Click);
			// 
			// mnuFileNewVBScript
			// 
			this.mnuFileNewVBScript.Index = 1;
			this.mnuFileNewVBScript.Text = "VBScript";
			this.mnuFileNewVBScript.Click += new System.EventHandler(this.mnuFileNewVBScript_Click);
			// 
			// mnuFileNewGCode
			// 
			this.mnuFileNewGCode.Index = 2;
			this.mnuFileNewGCode.Text = "GCode";
			this.mnuFileNewGCode.Click += new System.EventHandler(this.mnuFileNewGCode_Click);
			// 
			// mnuFileNewTextGeometry
			// 
			this.mnuFileNewTextGeometry.Index = 3;
			this.mnuFileNewTextGeometry.Text = "Text Geometry";
			this.mnuFileNewTextGeometry.Click += new System.EventHandler(this.mnuFileNewTextGeometry_Click);
			// 
			// mnuFileOpen
			// 
			this.mnuFileOpen.Index = 1;
			this.mnuFileOpen.Text = "Open";
			this.mnuFileOpen.Click += new System.EventHandler(this.mnuFileOpen_Click);
			// 
			// mnuFileClose
			// 
			this.mnuFileClose.Index = 2;
			this.mnuFileClose.Text = "Close";
			this.mnuFileClose.Click += new System.EventHandler(this.mnuFileClose_Click);
			// 
			// mnuFileSave
			// 
			this.mnuFileSave.Index = 3;
			this.mnuFileSave.Text = "Save";
			this.mnuFileSave.Click += new System.EventHandler(this.mnuFileSave_Click);
			// 
			// mnuFileSaveAs
			// 
			this.mnuFileSaveAs.Index = 4;
			this.mnuFileSaveAs.Text = "Save As";
			this.mnuFileSaveAs.Click += new System.EventHandler(this.mnuFileSaveAs_Click);
			// 
			// mnuFileSaveAll
			// 
			this.mnuFileSaveAll.Index = 5;
			this.mnuFileSaveAll.Text = "Save All";
			this.mnuFileSaveAll.Click += new System.EventHandler(this.mnuFileSaveAll_Click);
			// 
			// mnuEdit
			// 
			this.mnuEdit.Index = 1;
			this.mnuEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mnuEditUndo,
				this.mnuEditFind});
			this.mnuEdit.Text = "Edit";
			// 
			// mnuEditUndo
			// 
			this.mnuEditUndo.Index = 0;
			this.mnuEditUndo.Text = "Undo";
			this.mnuEditUndo.Click += new System.EventHandler(this.mnuEditUndo_Click);
			// 
			// mnuEditFind
			// 
			this.mnuEditFind.Index = 1;
			this.mnuEditFind.Text = "Find / Replace (ctrl+F)";
			this.mnuEditFind.Click += new System.EventHandler(this.mnuEditFind_Click);
			// 
			// mnuTools
			// 
			this.mnuTools.Index = 2;
			this.mnuTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mnuToolsCompile,
				this.mnuToolsStyle});
			this.mnuTools.Text = "Tools";
			// 
			// mnuToolsCompile
			// 
			this.mnuToolsCompile.Index = 0;
			this.mnuToolsCompile.Text = "Compile (F5)";
			this.mnuToolsCompile.Click += new System.EventHandler(this.mnuToolsCompile_Click);
			// 
			// mnuView
			// 
			this.mnuView.Index = 3;
			this.mnuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mnuViewTransparent});
			this.mnuView.Text = "View";
			// 
			// mnuViewTransparent
			// 
			this.mnuViewTransparent.Index = 0;
			this.mnuViewTransparent.Text = "Transparent";
			this.mnuViewTransparent.Click += new System.EventHandler(this.mnuViewTransparent_Click);
			// 
			// mnuToolsStyle
			// 
			this.mnuToolsStyle.Index = 1;
			this.mnuToolsStyle.Text = "Edit Text Style";
			this.mnuToolsStyle.Click += new System.EventHandler(this.mnuToolsStyle_Click);
			// 
			// ScriptTabView
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(640, 457);
			this.Controls.Add(this.Tabs);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Menu = this.mainMenu1;
			this.Name = "ScriptTabView";
			this.Text = "CAM-BAM! - Scripts";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ScriptTabView_KeyDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ScriptTabView_Closing);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Returns the first control of exact type TextEdit on the selected tab. It returns null
		/// when no tab is selected or none holds one, and a subclass of TextEdit is not matched.
		/// </summary>
		public TextEdit CurrentScript {
			get {
				if(Tabs.SelectedTab == null) {
					return null;
				}
				foreach(Control c in Tabs.SelectedTab.Controls) {
					if(c.GetType().Equals(typeof(TextEdit))) {
						return (TextEdit)c;
					}
				}
				return null;
			}
		}
		
		/// <summary>
		/// The first entry gathers every extension DetermineScriptLanguage recognises, plus .tap
		/// and .nc, which it maps to GCode.
		/// </summary>
		public static string OpenFileFilter {
			get {
				return "All Script Files (*.js; *.vbs; *.tap; *.nc; *.txt; *.cnc)" +
					 "|*.js;*.vbs;*.tap;*.nc;*.txt;*.cnc" +
					 "|Javascript (*.js)|*.js" +
					 "|VBScript (*.vbss)|*.vbs" +
					 "|GCode (*.tap; *.nc)|*.tap;*.nc" +
					 "|Text Geometry (*.txt)|*.txt" +
					 "|Drill Files (*.cnc)|*.cnc" +
					 "|All Files (*.*)|*.*";
			}
		}

		public void Compile() {
			// Without a selected script tab there is nothing to run.
			TextEdit te=CurrentScript;
			if(te==null) {
				return ;
			}
			Cursor OldCursor = Cursor;
			try {
				Cursor = Cursors.WaitCursor;

				// If the user declines to discard changes to the current geometry file, nothing
				// runs; the finally block still restores the cursor and resumes events.
				if (!CheckGOBFileType(te.ScriptLanguage)) {
					return ;
				}
				// Make sure a layer exists
				if (GeometryView.GOBFile.Layers.Count==0) {
					GeometryView.GOBFile.CreateLayer("Default");
					GeometryView.GOBFile.Modified=false;
				}
				
				ThisApplication.ClearLogMessages();
				// Events stay suspended for the whole run and are re-enabled in the finally block
				// even when the script throws.
				GeometryView.GOBFile.SuspendEvents=true;
				
				switch(te.ScriptLanguage) {
					case ScriptLanguages.Javascript:
						// The tick count gives each compile's host a new name. The header text
						// names the System, gob, System.Drawing and Geom namespaces and defines
						// PI.
						JScriptHost.Initialise("gob://scripts.example/JScriptHost" + DateTime.Now.Ticks.ToString(),"gob");
						JScriptHost.Instance.ScriptHeader="import System;\r\nimport gob;\r\nimport System.Drawing;\r\nimport Geom;\r\nvar PI = Math.PI;\r\n";
				    
						JScriptHost.Instance.AddReference("System.Drawing.dll");
						JScriptHost.Instance.CurrentGOB = GeometryView.GOBFile;
						JScriptHost.Instance.CurrentView = GeometryView;
							
						// A false result from AddScript skips RunScript, but the view is still
						// invalidated and the tree re-pointed below.
						if(JScriptHost.Instance.AddScript(te.Text)) {
							JScriptHost.Instance.RunScript();
						}
						break;
					case ScriptLanguages.VBScript:
						VBScriptHost.Initialise("gob://scripts.example/VBScriptHostEngine" + DateTime.Now.Ticks.ToString(),"gob");
						VBScriptHost.Instance.ScriptHeader="option strict off\r\nImports System\r\nImports gob\r\nImports System.Drawing\r\nImports Geom\r\n";
				    
						VBScriptHost.Instance.AddReference("System.Drawing.dll");
						VBScriptHost.Instance.CurrentGOB = GeometryView.GOBFile;
						VBScriptHost.Instance.CurrentView = GeometryView;
							
						if(VBScriptHost.Instance.AddScript(te.Text)) {
							VBScriptHost.Instance.RunScript();
						}
						break;
					// GCode, text geometry and Excellon text are parsed by the geometry file's own
					// ReadTextStream, so an Excellon script reaches NCFile.ReadTextStream. Any
					// parse errors collected in errs are logged as one message.
					default:
						StringBuilder errs=new StringBuilder();
						using(TextReader tr = new StringReader(te.Text)) {
							GeometryView.GOBFile.ReadTextStream(tr, errs);
							if(errs.Length > 0) {
								ThisApplication.AddLogMessage(errs.ToString());
							}
						}
						break;
				} // switch
				GeometryView.Invalidate();
				// CheckGOBFileType may have replaced the file, so the tree is re-pointed at the
				// current one.
				GOBTree.GOBFile = GeometryView.GOBFile;
				GOBTree.GeometryView = GeometryView;
			} catch (Exception exc) {
				ThisApplication.AddLogMessage("Error executing script!");
				
				ThisApplication.AddLogMessage(exc.Message);
				if(exc.InnerException != null) {
					ThisApplication.AddLogMessage(exc.InnerException.Message);
				}
			} finally {
				Cursor = OldCursor;
				GeometryView.GOBFile.SuspendEvents=false;
			}
		}
		
		/// <summary>
		/// GCode and Excellon always start a fresh file of their own type once the user allows it.
		/// Other languages reuse the current file only when it is exactly GOBFile, and otherwise
		/// start a fresh one in the same way.
		/// </summary>
		public bool CheckGOBFileType(ScriptLanguages lang) {
			if(lang==ScriptLanguages.GCode) {
				// New file if different file type or not modified
				if(GeometryView.GOBFile != null && !GeometryView.GOBFile.CheckModified()) {
					return false;
				}
				// A GCode or Excellon run always gets a fresh file, even when the current one
				// already has that type, so a previous run's output is not kept.
				GeometryView.GOBFile=new GCodeGOBFile();
			} else if(lang==ScriptLanguages.Excellon) {
				// New file if different file type or not modified
				if(GeometryView.GOBFile != null && !GeometryView.GOBFile.CheckModified()) {
					return false;
				}
				GeometryView.GOBFile=new NCFile();
			} else if(GeometryView.GOBFile == null || !GeometryView.GOBFile.GetType().Equals(typeof(GOBFile))) {
				// New file if null or a different file type
				if(GeometryView.GOBFile != null && !GeometryView.GOBFile.CheckModified()) {
					return false;
				}
				// Any subclass, such as NCFile, fails the exact type test above and is replaced
				// here by a plain GOBFile.
				GeometryView.GOBFile=new GOBFile();
			}
			return true;
		}
		
		public TextEdit NewScript(ScriptLanguages lang) {
			TextEdit editor=new TextEdit();
			editor.Dock=DockStyle.Fill;
			editor.DetectUrls=false;
			editor.ScriptLanguage=lang;
			// The tab title is the editor's caption, read through the IDataEdit interface.
			TabPage tp=new TabPage(((IDataEdit)editor).Caption);
			tp.Controls.Add(editor);
			Tabs.TabPages.Add(tp);
			Tabs.SelectedTab=tp;
			editor.Focus();
			// Opening a tab can already replace the geometry file. The result is ignored, so a
			// declined prompt still leaves the new tab open.
			CheckGOBFileType(lang);
			return editor;
		}
		
		public TextEdit NewJavascript() {
			return NewScript(ScriptLanguages.Javascript);
		}
		
		public TextEdit NewVBScript() {
			return NewScript(ScriptLanguages.VBScript);
		}
		
		public TextEdit NewGCode() {
			return NewScript(ScriptLanguages.GCode);
		}
		
		public TextEdit NewTextGeometry() {
			return NewScript(ScriptLanguages.Geometry);
		}
		
		public TextEdit OpenFile() {
			return OpenFile(ScriptLanguages.Unspecified);
		}
		
		public TextEdit OpenFile(ScriptLanguages lang) {
			OpenFileDialog dialog=new OpenFileDialog();
			dialog.Filter=OpenFileFilter;
			dialog.DefaultExt=string.Empty;
			if(dialog.ShowDialog()!=DialogResult.OK) {
				return null;
			}
			return OpenFile(dialog.FileName, lang);
		}
		
		public TextEdit OpenFile(string filename) {
			return OpenFile(filename, ScriptLanguages.Unspecified);
		}
		
		public TextEdit OpenFile(string filename, ScriptLanguages lang) {
			// An explicit language wins, and Unspecified falls back to the file extension.
			// NewScript always returns an editor, so the file opens in the new tab.
			TextEdit editor=NewScript((lang == ScriptLanguages.Unspecified) ? DetermineScriptLanguage(filename) : lang);
			if(editor != null) {
				editor.Open(filename);
			}
			return editor;
		}
		
		private ScriptLanguages DetermineScriptLanguage(string filename) {
			// Extensions are compared case-insensitively, and anything unrecognised is treated as
			// GCode: Board.CNC gives Excellon, part.nc gives GCode.
			if(filename.ToLower().EndsWith(".js")) {
				return ScriptLanguages.Javascript;
			} else if(filename.ToLower().EndsWith(".vbs")) {
				return ScriptLanguages.VBScript;
			} else if(filename.ToLower().EndsWith(".txt")) {
				return ScriptLanguages.Geometry;
			} else if(filename.ToLower().EndsWith(".cnc")) {
				return ScriptLanguages.Excellon;
			} else {
				return ScriptLanguages.GCode;
			}
		}
		
		public void Save() {
			if(CurrentScript==null) {
				return;
			}
			string filename=CurrentScript.Filename;
			CurrentScript.Save();
			// Saving may change the filename, so the language is re-derived from the new
			// extension; saving x.txt as x.vbs turns the tab into VBScript.
			if(filename!=CurrentScript.Filename) {
				CurrentScript.ScriptLanguage=DetermineScriptLanguage(CurrentScript.Filename);
			}
		}
		
		public void SaveAs() {
			if(CurrentScript==null) {
				return;
			}
			string filename=CurrentScript.Filename;
			CurrentScript.SaveAs();
			if(filename!=CurrentScript.Filename) {
				CurrentScript.ScriptLanguage=DetermineScriptLanguage(CurrentScript.Filename);
			}
		}
		
		public void SaveAll() {
			// Saves the editor in every tab, but unlike Save it does not re-derive a language when
			// a filename changes.
			foreach(TabPage tp in Tabs.TabPages) {
				foreach(Control c in tp.Controls) {
					if(c.GetType().Equals(typeof(TextEdit))) {
						((TextEdit)c).Save();
					}
				}
			}
		}
		
		public bool CheckModified() {
			// Returns false at the first editor whose CheckModified refuses, leaving later tabs
			// unchecked; with no tabs the result is true.
			foreach(TabPage tp in Tabs.TabPages) {
				foreach(Control c in tp.Controls) {
					if(c.GetType().Equals(typeof(TextEdit))) {
						if(!((TextEdit)c).CheckModified()) {
							return false;
						}
					}
				}
			}
			return true;
		}

		private void mnuFileNewJavascript_Click(object sender, System.EventArgs e) {
			NewJavascript();
		}

		private void mnuFileNewVBScript_Click(object sender, System.EventArgs e) {
			NewVBScript();
		}

		private void mnuToolsCompile_Click(object sender, System.EventArgs e) {
			Compile();
		}

		private void mnuFileNewGCode_Click(object sender, System.EventArgs e) {
			NewGCode();
		}

		private void mnuFileNewTextGeometry_Click(object sender, System.EventArgs e) {
			NewTextGeometry();
		}

		private void mnuFileOpen_Click(object sender, System.EventArgs e) {
			OpenFile();
		}

		private void mnuFileSave_Click(object sender, System.EventArgs e) {
			Save();
		}

		private void mnuFileSaveAs_Click(object sender, System.EventArgs e) {
			SaveAs();
		}

		private void mnuFileSaveAll_Click(object sender, System.EventArgs e) {
			SaveAll();
		}

		private void ScriptTabView_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			// A false result cancels the close and keeps every tab open.
			if(!CheckModified()) {
				e.Cancel=true;
			}
		}

		private void ScriptTabView_KeyDown(object sender, KeyEventArgs e) {
			// KeyPreview lets the form see these keys before the focused editor does. F5 and F3
			// act only with no modifier, and Ctrl+F and Ctrl+H open the same find and replace
			// dialog.
			if(e.KeyCode == Keys.F5 && e.Modifiers==Keys.None) {
				Compile();
			} else if(e.KeyCode == Keys.F3 && e.Modifiers==Keys.None) {
				FindDialog.FindNext();
			} else if(e.KeyData==(Keys.Control | Keys.F) || e.KeyData == (Keys.Control | Keys.H)) {
				FindDialog.SearchDocument=CurrentScript;
				FindDialog.Show();
			}
		}

		public void CloseCurrent() {
			// Nothing closes without a current script, or when the user keeps unsaved changes.
			if(CurrentScript == null || !CurrentScript.CheckModified()) {
				return;
			}
			// Focus moves to the tab strip before the page is removed and disposed, along with the
			// editor it holds.
			Tabs.Focus();
			TabPage page = Tabs.SelectedTab;
			Tabs.TabPages.Remove(page);
			page.Dispose();
		}

		private void mnuFileClose_Click(object sender, System.EventArgs e) {
			CloseCurrent();
		}

		private void mnuEditUndo_Click(object sender, System.EventArgs e) {
			if(CurrentScript == null) {
				return;
			}
			CurrentScript.Undo();
		}

		private void mnuEditFind_Click(object sender, System.EventArgs e) {
			FindDialog.SearchDocument=CurrentScript;
			FindDialog.Show();
		}

		private void mnuViewTransparent_Click(object sender, System.EventArgs e) {
			try 
			{
				// Toggles between full and half opacity, with the menu check marking the half
				// state; a failure setting Opacity is logged rather than thrown.
				if(this.Opacity==1.0)
				{
					mnuViewTransparent.Checked=true;
					this.Opacity=.5;
				}
				else
				{
					mnuViewTransparent.Checked = false;
					this.Opacity=1.0;
				}
			}
			catch(Exception f)
			{
				ThisApplication.AddLogMessage(f.Message);
			}
		}

		private void mnuToolsStyle_Click(object sender, EventArgs e) {
			if(CurrentScript == null) {
				return;
			}
			CurrentScript.EditTextStyle();
		}
	}
}
