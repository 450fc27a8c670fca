/*
 * A RichTextBox that edits one plain-text file, tracks unsaved edits with the Modified flag and
 * implements IDataEdit so a host can read its caption and save it. New and Open call CheckModified
 * before dropping the current text. ReadFile and WriteFile are the only methods that touch the
 * disk, and each successful load or save clears Modified and copies the caption into the parent
 * control's Text. The context menu, key handlers and drag-drop add block indenting, inserted
 * stamps, pasting as plain text and launching clicked links. When Embedded is set, saving skips
 * the disk write but still raises FileSaved.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Web;


namespace gob
{
	/// <summary>
	/// this control allows you to edit text, useful for textual representations of data
	/// (such as connection diagrams, etc)
	/// </summary>
	public class TextEdit : 
        System.Windows.Forms.RichTextBox, 
        IDataEdit
    {
        #region Private Data Members
        private System.Windows.Forms.ContextMenu TextEditContextMenu;
        /// <summary>
        /// Holds a caption given by the caller; when set it overrides the file name everywhere
        /// IDataEdit.Caption is used.
        /// </summary>
        protected string	m_Caption;		// this is not used other than for Tab Text
		protected string	m_Filename;
		protected bool		m_Readonly;
        protected bool      m_Embedded;
        private TextStyle   m_TextStyle;
		#endregion
        #region Public Data Members
        public ScriptLanguages ScriptLanguage;
        #endregion

		public TextEdit()
		{
            ScriptLanguage = ScriptLanguages.Unspecified;
            InitializeComponent();
            InitialiseContextMenu();
            this.ContextMenu = TextEditContextMenu;

            m_Caption = null;
			m_Filename = null;
			m_Readonly = false;
            m_Embedded = false;
            _OpenFileFilter = "All Files (*.*)|*.*"; // that's Windows notation!

            // The style must be applied before SetTabStops further down, because the tab width is
            // measured in the current Font.
            m_TextStyle = GOBConfig.Defaults.ScriptTextStyle;

            this.BackColor          = m_TextStyle.BackgroundColor;
            this.ForeColor          = m_TextStyle.FontColor;
            this.Font               = m_TextStyle.TextFont;

            this.LinkClicked +=new LinkClickedEventHandler(TextEdit_LinkClicked);
            this.KeyDown += new KeyEventHandler(TextEdit_KeyDown);          

            this.AllowDrop = true;
            this.DragEnter += new DragEventHandler(TextEdit_DragEnter);
            this.DragDrop += new DragEventHandler(TextEdit_DragDrop);

            WordWrap = false;

            AcceptsTab = true;
            // Every later load calls SetTabStops again, because the stops are applied by selecting
            // all of the text present at the time.
            this.SetTabStops(4);
            BorderStyle = BorderStyle.None;
            // Keeps the selection visible after focus leaves, so GotoLine and the indent commands
            // still show what they picked.
            HideSelection = false;
            // Cleared last so that the setup above does not count as an unsaved edit.
            Modified = false;
		}

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // TextEdit
            // 
            this.Name = "TextEdit";
            this.ResumeLayout(false);
        }

        private void InitialiseContextMenu()
        {
            this.TextEditContextMenu = new System.Windows.Forms.ContextMenu();
            MenuItem m;

            m = new MenuItem("&File");
            this.TextEditContextMenu.MenuItems.Add(m);

            MenuItem m2;

            m2 = new MenuItem("&New");
            m2.Click += new EventHandler(this.FileNew_Click);
            m.MenuItems.Add(m2);

            m2 = new MenuItem("&Open");
            m2.Click += new EventHandler(this.FileOpen_Click);
            m.MenuItems.Add(m2);

            m2 = new MenuItem("&Save");
            m2.Click += new EventHandler(this.FileSave_Click);
            m.MenuItems.Add(m2);

            m2 = new MenuItem("Save &As");
            m2.Click += new EventHandler(this.FileSaveAs_Click);
            m.MenuItems.Add(m2);

            m = new MenuItem("&Tools");
            this.TextEditContextMenu.MenuItems.Add(m);

            m2 = new MenuItem("&Text Style");
            m2.Click += new EventHandler(this.TextStyle_Click);
            m.MenuItems.Add(m2);
        }

        /// <summary>
        /// Places 32 tab stops, each tabwidth average letters apart, across the whole current text.
        /// The letter width is the width of the 26 capitals divided by 26 and rounded, so a
        /// measured width of 182 gives 7, and a tabwidth of 4 gives stops at 28, 56 and so on up to
        /// 896 pixels.
        /// </summary>
        public void SetTabStops(int tabwidth)
        {
            int[] arrTabStops = new int[32];
            string tstr = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            Graphics g = this.CreateGraphics();
            PointF p = new PointF(0.0f, 0.0f);
            StringFormat f = StringFormat.GenericTypographic;
            SizeF size = g.MeasureString(tstr, Font, p, f);
            g.Dispose();
            int letter_width = (int)(0.5f + size.Width / tstr.Length);

            int mul = tabwidth * letter_width;
            // A width of zero would place every stop at 0, so it is raised to one pixel.
            if (mul == 0f) {
                mul = 1;
            }
            for (int n = 0; n < arrTabStops.Length; n++)
            {
                arrTabStops[n] = (n + 1) * mul;
            }
            // SelectionTabs only affects the selected text, so everything is selected first and
            // the caret is then put back at the start.
            SelectAll();
            SelectionTabs = arrTabStops;
            Refresh();
            Select(0, 0);
        }

		// constructors
		public TextEdit(string filename) : this()
		{
			// Runs after this(), so the menu, style and tab setup are ready before the file is
			// read; the result of the open is discarded.
			this.OpenTextFile(filename);
        }

		public TextEdit(string filename, string caption) : this()
		{
			m_Caption = caption;
			this.OpenTextFile(filename);
        }

		// IDataEdit implementation
		bool IDataEdit.Update()
		{ 
			// A host's save request goes through the normal Save, so it may open a Save As dialog
			// when there is no file name.
			return this.Save();
		}

		bool IDataEdit.HasChanges()
		{
			return this.Modified;
		}

		string IDataEdit.Caption
		{
			get {
				// The priority is: explicit caption, then the file name without its folder (so a
				// path ending in a.txt gives a.txt), then untitled.
				if (m_Caption != null) return m_Caption;
				if (m_Filename != null) return Path.GetFileName(m_Filename);
                return "untitled"; 
			}
		}


		//
		// Save settings
		//

		bool IDataEdit.AutoSave { get { return false; } }


        #region PublicMethods
		// check to see if the control is modified, and if so warn the user and give them a chance to save
		// return false if the save goes wrong or if the user clicked 'Cancel'
		public virtual bool CheckModified()
		{
			// Returns true whenever the caller may go ahead and discard the text: nothing changed,
			// the user chose No, or the chosen save succeeded.
			if (((IDataEdit)this).HasChanges() == false) return true;
			
			DialogResult result = MessageBox.Show(this, 
				String.Format("Save changes to '{0}'?", ((IDataEdit)this).Caption), 
				"Text Modified",
				MessageBoxButtons.YesNoCancel, 
				MessageBoxIcon.Question);
			switch (result) {
			case DialogResult.Cancel: return false;
			case DialogResult.Yes: return ((IDataEdit)this).Update();
			}
			return true;	// 'No'
		}


		// Create a new (empty) text file
		// user is asked to save current (if allowed) and abandon current changes
		public virtual bool New()
		{
			if ( CheckModified() == false ) return false;
			this.Clear();
			m_Filename = null;
			Modified = false;
			UpdateParentCaption();
            return true;
		}

		// query for a filename to open
		public virtual bool Open()
		{
			if ( CheckModified() == false ) return false;

			// Any current changes were settled by CheckModified above, before the dialog is shown.
			OpenFileDialog filedlg = new OpenFileDialog();
			filedlg.Filter = OpenFileFilter;
			filedlg.DefaultExt = DefaultExtension;
			DialogResult result = filedlg.ShowDialog();
			if (result != DialogResult.OK) return false;

			string[] filenames = filedlg.FileNames;
			if (filenames.Length != 1) {
				MessageBox.Show(this, "You can only specify one file!");
				return false;
			}
			
			// the question was answered above, so Open(filename) does not ask it again
			Modified = false;
			return Open(filenames[0]);
		}

		public virtual bool Open(string filename)
		{
			return Open(filename, false);
		}

		public virtual bool Open(string filename, bool bReadonly)
		{
			if ( CheckModified() == false ) return false;
			
			this.Clear();
			m_Filename = Environment.ExpandEnvironmentVariables(filename);
			if (ReadFile() == false) return false;
			
			// This sets the RichTextBox ReadOnly property, not the m_Readonly field behind the
			// Readonly property.
			ReadOnly = bReadonly;
			Modified = false;
			UpdateParentCaption();
			return true;
		}


		// Display Save File Dialog to allow you to set Filename, then save to that file.
		public virtual bool SaveAs()
		{
			SaveFileDialog savedlg = new SaveFileDialog();
			savedlg.FileName = m_Filename;
			savedlg.Title = "Save File";
			savedlg.Filter = OpenFileFilter;
			savedlg.DefaultExt = DefaultExtension;
			DialogResult result = savedlg.ShowDialog();
			if ( result != DialogResult.OK ) return false;
			return Save(savedlg.FileName);
		}


		// Save to the current filename. If it doesn't have one, will call SaveAs to query for one.
		public virtual bool Save()
		{
			// An embedded editor saves even with no file name, since Save(string) never writes to
			// disk in that mode.
			if ( m_Filename != null || m_Embedded )
				return Save(m_Filename);

			return SaveAs();
		}

        public event EventHandler FileSaved;

		// Save to the provided filename, set the current filename to the provided one.
		public virtual bool Save(string filename)
		{
			// The new name is stored before the write, so it stays current even when the write
			// fails.
			m_Filename = filename;
			// When embedded, the write is skipped and only the FileSaved event and the cleared
			// Modified flag mark the save.
			if (m_Embedded == false && WriteFile() == false)
				return false;
            if (FileSaved != null)
                FileSaved(this, EventArgs.Empty);
			
			Modified = false;
			UpdateParentCaption();
			return true;
		}


		// These functions will currently just read/write Text, but you can override these
		// to read/write other things (for example, you might have text formatting instructions
		// interleaved with the text, etc)
		protected virtual bool ReadFile()
		{
			try {
				using (FileStream fs = new FileStream(m_Filename, FileMode.Open, FileAccess.Read))
				using (StreamReader sr = new StreamReader(fs)) {
					// Files larger than 4 GiB are refused: the user is told and New() resets the
					// editor before false is returned.
					if ( fs.Length > 4* (long)1024*1024*1024 ) {	// max 4GB
						MessageBox.Show(this, "File is too big!");
						New();
						return false;
					}
					Text = sr.ReadToEnd();
					// Tab stops are applied again because the loaded text replaces the text they
					// were set on.
					SetTabStops(4);
					Select(0, 0);
					sr.Close();
					fs.Close();
				}
			} catch ( Exception e ) {
				MessageBox.Show(this, e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			return true;
		}

		protected virtual bool WriteFile()
		{
			try {
				// FileMode.Create overwrites an existing file, so the whole text is written out
				// each time.
				using (FileStream fs = new FileStream(m_Filename, FileMode.Create, FileAccess.Write))
				using (StreamWriter sw = new StreamWriter(fs)) {
					sw.Write(this.Text.ToCharArray(), 0, this.Text.Length);
					sw.Close();
				}
            } catch ( Exception e ) {
				MessageBox.Show(this, e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			return true;
		}


		// convenience function, to avoid conflicts with property
		public void OpenTextFile(string filename)
		{
			// Failures are only shown to the user through the message boxes inside ReadFile;
			// nothing is returned.
			Open(filename);
        }

		public virtual string Filename 
		{
			get { return m_Filename; }
		}

		public virtual bool Readonly 
		{
			get { return m_Readonly; }
			set { m_Readonly = value; }
		}

		// you can subclass to change these or set them programatically
		protected string _OpenFileFilter;
		public virtual string OpenFileFilter
		{
			get { return _OpenFileFilter; }
			set { _OpenFileFilter = value; }
		}
		public virtual string DefaultExtension
		{
			// Null means the file dialogs add no default extension; a subclass can return one.
			get { return null; }
		}

		public bool Embedded 
		{
			get { return m_Embedded; }
			set { m_Embedded = value; }
		}

        #endregion PublicMethods
        #region EventHandlers
        /// <summary>
        /// Keeps the hosting control's title (such as a tab page) in step with the current caption
        /// after each New, Open and Save.
        /// </summary>
        private void UpdateParentCaption()
		{
			if (Parent != null) Parent.Text = ((IDataEdit)this).Caption;
		}
        #region Menu Events
        private void FileNew_Click(object sender, EventArgs e)
        {
            this.New();
        }

        private void FileOpen_Click(object sender, EventArgs e)
        {
            this.Open();
        }

        private void FileSave_Click(object sender, EventArgs e)
        {
            this.Save();
        }

        private void FileSaveAs_Click(object sender, EventArgs e)
        {
            this.SaveAs();
        }

        private void TextStyle_Click(object sender, EventArgs e)
        {
            EditTextStyle();
        }

        /// <summary>
        /// Shows the text style in a property grid inside a modal dialog, which edits the
        /// m_TextStyle object directly; once the dialog closes, its colours and font are copied
        /// back onto the control.
        /// </summary>
        public void EditTextStyle()
        {
            DSGenericPropertyGrid pg = new DSGenericPropertyGrid();
            pg.SelectedObject = m_TextStyle;
            ControlWrapper wrapper = new ControlWrapper(pg);
            wrapper.ShowDialog(this);

            this.BackColor = m_TextStyle.BackgroundColor;
            this.ForeColor = m_TextStyle.FontColor;
            this.Font = m_TextStyle.TextFont;
            Refresh();
        }
        #endregion Menu Events

        #region Keyboard Events
        private void TextEdit_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            string link_url = e.LinkText;
            string args = null;
            if (link_url.StartsWith("file://")) {
                link_url = HttpUtility.UrlDecode(link_url.Substring(7));
                bool in_quotes = false;
                int i;
                for (i = 0; i < link_url.Length; ++i) {
                    if (link_url[i] == '\"')
                        in_quotes = !in_quotes;
                    else if (link_url[i] == ' ' && in_quotes == false)
                        break;
                }
                args = link_url.Substring(i).Trim();
                link_url = link_url.Substring(0, i).Trim();
                System.Diagnostics.Process.Start(link_url, args);
            } else {
                // Any other link is handed as it stands to Process.Start with no arguments, which
                // opens it in its default handler.
                System.Diagnostics.Process.Start(link_url, args);
            }
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Returning false keeps Ctrl+Tab from being handled as a dialog navigation key.
            if (keyData == (Keys.Control | Keys.Tab))
                return false;
            else
                return base.ProcessDialogKey(keyData);
        }        
      
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool do_clipdata = false;

            // Tab and Shift+Tab indent or unindent only while some text is selected; with no
            // selection they fall through and a plain tab is typed.
            if (msg.Msg == 0x100 || msg.Msg == 0x104) {
                switch (keyData) {
                    case (Keys.Tab | Keys.Shift):
                        if (SelectionLength <= 0)
                            break;
                        UnindentSelection();
                        return true;

                    case (Keys.Tab):
                        if (SelectionLength <= 0)
                            break;
                        IndentSelection();                        
                        return true;

                    case (Keys.Control | Keys.V):
                        do_clipdata = true;
                        break;

                    case (Keys.Shift | Keys.Insert):
                        do_clipdata = true;
                        break;
                }
            }

            // Before a paste, the clipboard is replaced by just its text form, so the paste brings
            // in no rich formatting.
            if (do_clipdata && Clipboard.GetDataObject() != null &&
                Clipboard.GetDataObject().GetDataPresent(DataFormats.Text, true)) {
                Clipboard.SetDataObject(
                    Clipboard.GetDataObject().GetData(DataFormats.Text, true));
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }
        #endregion Keyboard Events

        #region Indentation Events and Functions
        /// <summary>
        /// Ctrl+; inserts a line with today's date and weekday, Ctrl+/ inserts a line of 80
        /// slashes, and Ctrl+S saves.
        /// </summary>
        private void TextEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == (Keys.Control | Keys.OemSemicolon)) {
                SelectedText = System.DateTime.Now.ToString("[yyyy-MM-dd] ddd") + "\r\n";
            } else if (e.KeyData == (Keys.Control | Keys.OemQuestion)) {
                this.SelectedText = new string('/', 80) + "\r\n";
            } else if (e.KeyData == (Keys.Control | Keys.S)) {
                Save();
            }
        }

        /// <summary>
        /// Puts a tab at the start of every line in the selection and then selects the new text, so
        /// "a\nb" becomes "\ta\n\tb".
        /// </summary>
        public void IndentSelection()
        {
            if (this.SelectionLength == 0) {
                return;
            }          
            // A final newline is dropped from the selection so the line after it is not indented.
            if (this.SelectedText[this.SelectedText.Length-1] == '\n')
                this.SelectionLength--;                        
            string selection = "";
            int start = this.SelectionStart;
            int length = this.SelectionLength;

            selection = this.SelectedText;


            // quick n dirty.
            int pos = 0;
            // Because index 0 now holds the inserted tab, any newline that is found lies past 0,
            // so the pos > 0 test below only rules out the not-found case.
            selection = selection.Insert(0, "\t");

            while (pos != -1) {
                pos = selection.IndexOf("\n", pos);
                if (pos > 0)
                {
                    // Moving pos onto the inserted tab makes the next search start after the
                    // newline that was just handled.
                    selection = selection.Insert(pos + 1, "\t");
                    pos += 1;                 
                    if (pos >= selection.Length) {                        
                        break;
                    }
                }
            }

            this.SelectedText = selection;
            this.SelectionStart = start;
            this.SelectionLength = selection.Length;
        }

        /// <summary>
        /// Removes one tab from the start of each selected line and then selects the result, so
        /// "\ta\n\tb\nc" becomes "a\nb\nc"; lines that do not start with a tab are left as they
        /// are.
        /// </summary>
        public void UnindentSelection()
        {
            if (this.SelectionLength == 0) {
                return;
            }
            string selection = "";
            int start = this.SelectionStart;
            int length = this.SelectionLength;

            selection = this.SelectedText;

            int pos = 0;

            int nl1 = 0;
            int tab1 = 0;

            // The first line has no newline in front of it, so it is checked separately: its tab
            // is removed only if it sits at index 0.
            nl1 = selection.IndexOf("\n", pos);
            tab1 = selection.IndexOf("\t", pos);
            
            // only a tab that begins a line is removed
            if (tab1 < nl1 || nl1 == -1) {
                if (tab1 == 0)
                    selection = selection.Remove(tab1, 1);
            }

            pos = 0;
            bool done = false;
            while (!done) {
                // For each newline at pos, the tab found after it is removed only when it comes
                // directly after the newline, at pos + 1, and before the next newline.
                pos = selection.IndexOf("\n", pos);
                nl1 = selection.IndexOf("\n", pos+1);

                if (pos < 0)
                    done = true;
                if (pos > -1) {
                    tab1 = selection.IndexOf("\t", pos);
                    if (tab1 < nl1 || nl1 == -1)
                    {
                        if (tab1 == pos + 1)
                            selection = selection.Remove(tab1, 1);
                    }

                    pos = pos + 1;
                    if (pos >= selection.Length) {                        
                        done = true;
                    }
                }
            }


            // Replacing SelectedText moves the caret, so the start is restored and the selection
            // is widened to cover the shorter text.
            this.SelectedText = selection;
            this.SelectionStart = start;
            this.SelectionLength = selection.Length;
        }
        #endregion Indentation Events and Functions

        #region DragDrop Events
        /// <summary>
        /// Only dragged files are accepted; other data shows the no-drop cursor.
        /// </summary>
        void TextEdit_DragEnter(object sender, DragEventArgs e)
        {            
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Scroll | DragDropEffects.Copy | DragDropEffects.Move;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        void TextEdit_DragDrop(object sender, DragEventArgs e)
        {
            string[] filenames = (string[])e.Data.GetData(DataFormats.FileDrop);
            
            // Dropped files are not opened: each path is typed at the caret on its own line.
            foreach (string filename in filenames) {
                SelectedText = filename + "\r\n";
            }
        }
        #endregion DragDrop Events
        #endregion EventHandlers

        #region gob TextEdit Specific Events
        public void GotoLine(int lnum)
        {
            int pointpos = this.GetCharIndexFromPosition(new Point(1, 1));            
            int start = 0;
            // Adds each earlier line's length plus one for its line break to find where line lnum
            // starts; lnum counts from zero and must be below the line count, because Lines[lnum]
            // is indexed directly.
            for (int i = 0; i < lnum; ++i) {
                start = start + this.Lines[i].Length + 1;               
            }
            
            this.Focus();           
            // The caret goes to the end of the line, not its start: for lines "ab" and "cde",
            // GotoLine(1) gives 3 + 3 = 6.
            SelectionStart = start + this.Lines[lnum].Length;            
            SelectionLength = 0;
            ScrollToCaret();         
        }        
        #endregion gob TextEdit Specific Events        
    }
}
