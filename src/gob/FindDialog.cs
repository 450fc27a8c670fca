/*
 * Implements a find-and-replace dialog over a RichTextBox. Every search goes through a regular
 * expression built from the dialog options, with plain text escaped first. FindFirst compiles the
 * pattern and turns on find mode. FindNext then selects each match in turn from a stored start
 * offset and wraps to the start once nothing more is found. ReplaceMatch swaps the current match
 * and moves on, and Replace All repeats it from offset 0. Any change to an option ends find mode,
 * so the next Find rebuilds the pattern, and closing the dialog only hides it.
 */
namespace gob
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Text.RegularExpressions;

	public class FindDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox FindWhat;
		private System.Windows.Forms.CheckBox bMatchCase;
		private System.Windows.Forms.CheckBox bMatchWholeWord;
		private System.Windows.Forms.CheckBox bUseRegex;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox ReplaceWith;
		private System.Windows.Forms.Button btnFind;
		private System.Windows.Forms.Button btnReplace;
		private System.Windows.Forms.Button btnReplaceAll;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Button btnMarkAll;
		private System.Windows.Forms.GroupBox SearchWhat;
		private System.Windows.Forms.RadioButton optCurrentDoc;
		private System.Windows.Forms.RadioButton optAllOpenDocs;
		private System.Windows.Forms.RadioButton optSelectionOnly;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;


		/// <summary>
		/// The text box that is searched and edited; SearchDocument can swap it.
		/// </summary>
		private RichTextBox m_Document = null;

		/// <summary>
		/// Offset where the next match attempt begins; after an empty match at the very end it can
		/// be one past the text length, which FindNext treats as no match.
		/// </summary>
		private int m_istart;
		/// <summary>
		/// Successful matches since the last FindFirst; Replace All reports this count.
		/// </summary>
		private int m_imatches;

		public enum SearchDomain
		{
			CurrentDocument = 1,
			AllOpenDocuments,
			Selection
		}

		private Regex m_regex = null;
		/// <summary>
		/// Result of the last FindNext, which ReplaceMatch replaces.
		/// </summary>
		private Match m_Match = null;

		/// <summary>
		/// True from a successful FindFirst until ResetFind; FindNext and ReplaceMatch do nothing
		/// while it is false, and the Find button uses it to choose a fresh search or the next
		/// match.
		/// </summary>
		private bool m_bInFind = false;
		
		/// <summary>
		/// Set during Replace All so the wrap-around message box is not shown mid-loop.
		/// </summary>
		private bool m_bInReplaceAll = false;

		public FindDialog()
		{
			InitializeComponent();
		}

		public FindDialog (System.Windows.Forms.RichTextBox parent) : this()
		{
			m_Document = parent;
			// FindFirst activates this owner so the document window, not the dialog, has focus
			// while matches are selected.
			this.Owner = ThisApplication.TopWindow;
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.FindWhat = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.bMatchCase = new System.Windows.Forms.CheckBox();
			this.bMatchWholeWord = new System.Windows.Forms.CheckBox();
			this.bUseRegex = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.ReplaceWith = new System.Windows.Forms.ComboBox();
			this.btnFind = new System.Windows.Forms.Button();
			this.btnReplace = new System.Windows.Forms.Button();
			this.btnReplaceAll = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.btnMarkAll = new System.Windows.Forms.Button();
			this.SearchWhat = new System.Windows.Forms.GroupBox();
			this.optSelectionOnly = new System.Windows.Forms.RadioButton();
			this.optCurrentDoc = new System.Windows.Forms.RadioButton();
			this.optAllOpenDocs = new System.Windows.Forms.RadioButton();
			this.SearchWhat.SuspendLayout();
			this.SuspendLayout();
			// 
			// FindWhat
			// 
			this.FindWhat.Location = new System.Drawing.Point(92, 8);
			this.FindWhat.Name = "FindWhat";
			this.FindWhat.Size = new System.Drawing.Size(288, 21);
			this.FindWhat.TabIndex = 0;
			this.FindWhat.TextChanged += new System.EventHandler(this.OnSearchDetailChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 23);
			this.label1.TabIndex = 1;
			this.label1.Text = "Find what:";
			// 
			// bMatchCase
			// 
			this.bMatchCase.Location = new System.Drawing.Point(8, 56);
			this.bMatchCase.Name = "bMatchCase";
			this.bMatchCase.TabIndex = 2;
			this.bMatchCase.Text = "Match case";
			this.bMatchCase.CheckedChanged += new System.EventHandler(this.OnSearchDetailChanged);
			// 
			// bMatchWholeWord
			// 
			this.bMatchWholeWord.Location = new System.Drawing.Point(8, 80);
			this.bMatchWholeWord.Name = "bMatchWholeWord";
			this.bMatchWholeWord.Size = new System.Drawing.Size(154, 24);
			this.bMatchWholeWord.TabIndex = 3;
			this.bMatchWholeWord.Text = "Match whole word";
			this.bMatchWholeWord.CheckedChanged += new System.EventHandler(this.OnSearchDetailChanged);
			// 
			// bUseRegex
			// 
			this.bUseRegex.Location = new System.Drawing.Point(8, 104);
			this.bUseRegex.Name = "bUseRegex";
			this.bUseRegex.Size = new System.Drawing.Size(154, 24);
			this.bUseRegex.TabIndex = 4;
			this.bUseRegex.Text = "Use Regular Expressions";
			this.bUseRegex.CheckedChanged += new System.EventHandler(this.OnSearchDetailChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 28);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 23);
			this.label2.TabIndex = 6;
			this.label2.Text = "Replace with:";
			// 
			// ReplaceWith
			// 
			this.ReplaceWith.Location = new System.Drawing.Point(92, 28);
			this.ReplaceWith.Name = "ReplaceWith";
			this.ReplaceWith.Size = new System.Drawing.Size(288, 21);
			this.ReplaceWith.TabIndex = 1;
			this.ReplaceWith.TextChanged += new System.EventHandler(this.OnSearchDetailChanged);
			// 
			// btnFind
			// 
			this.btnFind.Location = new System.Drawing.Point(396, 8);
			this.btnFind.Name = "btnFind";
			this.btnFind.TabIndex = 6;
			this.btnFind.Text = "Find";
			this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
			// 
			// btnReplace
			// 
			this.btnReplace.Location = new System.Drawing.Point(396, 36);
			this.btnReplace.Name = "btnReplace";
			this.btnReplace.TabIndex = 7;
			this.btnReplace.Text = "Replace";
			this.btnReplace.Click += new System.EventHandler(this.btnReplace_Click);
			// 
			// btnReplaceAll
			// 
			this.btnReplaceAll.Location = new System.Drawing.Point(396, 64);
			this.btnReplaceAll.Name = "btnReplaceAll";
			this.btnReplaceAll.TabIndex = 8;
			this.btnReplaceAll.Text = "Replace All";
			this.btnReplaceAll.Click += new System.EventHandler(this.btnReplaceAll_Click);
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(396, 120);
			this.btnClose.Name = "btnClose";
			this.btnClose.TabIndex = 10;
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// btnMarkAll
			// 
			this.btnMarkAll.Enabled = false;
			this.btnMarkAll.Location = new System.Drawing.Point(396, 92);
			this.btnMarkAll.Name = "btnMarkAll";
			this.btnMarkAll.TabIndex = 9;
			this.btnMarkAll.Text = "Mark All";
			// 
			// SearchWhat
			// 
			this.SearchWhat.Controls.Add(this.optSelectionOnly);
			this.SearchWhat.Controls.Add(this.optCurrentDoc);
			this.SearchWhat.Controls.Add(this.optAllOpenDocs);
			this.SearchWhat.Location = new System.Drawing.Point(172, 60);
			this.SearchWhat.Name = "SearchWhat";
			this.SearchWhat.Size = new System.Drawing.Size(208, 96);
			this.SearchWhat.TabIndex = 5;
			this.SearchWhat.TabStop = false;
			this.SearchWhat.Text = "Search";
			// 
			// optSelectionOnly
			// 
			this.optSelectionOnly.Enabled = false;
			this.optSelectionOnly.Location = new System.Drawing.Point(8, 64);
			this.optSelectionOnly.Name = "optSelectionOnly";
			this.optSelectionOnly.Size = new System.Drawing.Size(160, 24);
			this.optSelectionOnly.TabIndex = 1;
			this.optSelectionOnly.Text = "Selection Only";
			this.optSelectionOnly.CheckedChanged += new System.EventHandler(this.OnSearchDetailChanged);
			// 
			// optCurrentDoc
			// 
			this.optCurrentDoc.Checked = true;
			this.optCurrentDoc.Location = new System.Drawing.Point(8, 16);
			this.optCurrentDoc.Name = "optCurrentDoc";
			this.optCurrentDoc.Size = new System.Drawing.Size(160, 24);
			this.optCurrentDoc.TabIndex = 0;
			this.optCurrentDoc.TabStop = true;
			this.optCurrentDoc.Text = "Current document";
			this.optCurrentDoc.CheckedChanged += new System.EventHandler(this.OnSearchDetailChanged);
			// 
			// optAllOpenDocs
			// 
			this.optAllOpenDocs.Enabled = false;
			this.optAllOpenDocs.Location = new System.Drawing.Point(8, 40);
			this.optAllOpenDocs.Name = "optAllOpenDocs";
			this.optAllOpenDocs.Size = new System.Drawing.Size(160, 24);
			this.optAllOpenDocs.TabIndex = 0;
			this.optAllOpenDocs.Text = "All open documents";
			this.optAllOpenDocs.CheckedChanged += new System.EventHandler(this.OnSearchDetailChanged);
			// 
			// FindDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(484, 166);
			this.Controls.Add(this.SearchWhat);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnFind);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.ReplaceWith);
			this.Controls.Add(this.bUseRegex);
			this.Controls.Add(this.bMatchWholeWord);
			this.Controls.Add(this.bMatchCase);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.FindWhat);
			this.Controls.Add(this.btnReplace);
			this.Controls.Add(this.btnReplaceAll);
			this.Controls.Add(this.btnMarkAll);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FindDialog";
			this.Text = "FindDialog";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FindDialog_Closing);
			this.SearchWhat.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	

		public void ResetFind()
		{
			btnFind.Text = "Find";
			m_bInFind = false;
		}

		public void FindFirst()
		{
			// A fresh search starts at the caret or selection start.
			FindFirst(m_Document.SelectionStart);
		}

		public void FindFirst(int startpos)
		{
			m_imatches = 0;
			m_istart = startpos;

			// Multiline makes ^ and $ match at line breaks, which the whole-word wrapper relies
			// on.
			RegexOptions rxo = System.Text.RegularExpressions.RegexOptions.Multiline;

			if (!bMatchCase.Checked)
				rxo |= System.Text.RegularExpressions.RegexOptions.IgnoreCase;

			string searchstr;
			if (bUseRegex.Checked)
			{
				searchstr = FindWhat.Text;
			}
			else
			{
				// Use regular expressions anyway, to avoid special characters having meanings
				searchstr = Regex.Escape(FindWhat.Text);
			}

			if( bMatchWholeWord.Checked )
			{
				// A word must be bounded by whitespace or a line edge, so "cat" matches in "a cat
				// sat" but not in "a cat." because the period follows it.
				searchstr = "(?<=^|\\s+)(?:" + searchstr + ")(?=$|\\s+)";
			}



			try
			{
				// An invalid user pattern throws ArgumentException here, leaving find mode off.
				m_regex = new Regex(searchstr, rxo);
			}
			catch (ArgumentException ex)
			{
				// a malformed pattern is reported and starts no search
				MessageBox.Show(this, ex.Message);
				return;
			}

			btnFind.Text = "Find Next";
			m_bInFind = true;

			this.Owner.Activate();
			m_Document.Focus();

			FindNext();
		}

		public void FindNext()
		{
			if (m_bInFind == false)
				return;

			// past the end, as after an empty match at the end, there is nothing more to find
			m_Match = m_istart > m_Document.Text.Length ? Match.Empty : m_regex.Match(m_Document.Text, m_istart);
			
			// A match at index 5 of length 3 selects characters 5 to 7, and the next search starts
			// at 8.
			if (m_Match.Success)
			{
				m_imatches++;

				m_Document.Select(m_Match.Index, m_Match.Length);
				// an empty match, such as an end of line, moves the next search on by one
				m_istart = m_Match.Index + Math.Max(m_Match.Length, 1);
			}
			else
			{
				if (!m_bInReplaceAll)
					MessageBox.Show(this, "Reached end of document, starting from beginning");

				// Find mode stays on, so the next FindNext searches from the top.
				m_istart = 0;
			}
			return;
		}


		private void btnFind_Click(object sender, System.EventArgs e)
		{
			if (m_bInFind == false)
			{
				FindFirst();	// Wasnt already in find - do a fresh search
			}
			else
			{
				FindNext();		// Was already in find - find more
			}			
		}


		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Enter and Escape are handled before the focused control sees them; returning true
			// consumes the key.
			if(msg.Msg == 0x0100 || msg.Msg == 0x0104)			// 0x0100  -on key down, 0x0104 - sys key down
			{
				switch (keyData)
				{
					case Keys.Enter:
					{
						btnFind_Click(this, null);
						return true;
					}                    
					
					case Keys.Escape:
					{						
						HideMe();
						return true;
					}
				}
			}

			return base.ProcessCmdKey (ref msg, keyData);
		}

		private void FindDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling the close keeps this instance alive, with its options and search state,
			// for the next time it is shown.
			e.Cancel = true;
			HideMe();
		}

		private void HideMe()
		{
			m_Document.Focus();
			this.Visible = false;
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			HideMe();
		}

		private void OnSearchDetailChanged(object sender, System.EventArgs e)
		{
			// Any option change makes the compiled pattern stale, so the next Find starts over
			// with FindFirst.
			ResetFind();
		}

		// Public properties for programmatic control
		public string SearchExpression
		{
			get
			{
				return FindWhat.Text;
			}
			set
			{
				FindWhat.Text = value;
				ResetFind();
			}
		}

		public string ReplaceExpression
		{
			get
			{
				return ReplaceWith.Text;
			}
			set
			{
				ReplaceWith.Text = value;
				ResetFind();
			}
		}

		public bool MatchCase
		{
			get
			{
				return bMatchCase.Checked;
			}
			set
			{
				bMatchCase.Checked = value;
				ResetFind();
			}
		}

		public bool MatchWholeWord
		{
			get
			{
				return bMatchWholeWord.Checked;
			}
			set
			{
				bMatchWholeWord.Checked = value;
				ResetFind();
			}
		}

		public bool UseRegex
		{
			get
			{
				return bUseRegex.Checked;
			}
			set
			{
				bUseRegex.Checked = value;
				ResetFind();
			}
		}

		public SearchDomain Domain
		{
			get
			{
				if (optCurrentDoc.Checked)
					return SearchDomain.CurrentDocument;

				if (optAllOpenDocs.Checked)
					return SearchDomain.AllOpenDocuments;

				if (optSelectionOnly.Checked)
					return SearchDomain.Selection;

				// Reached when no radio button is checked.
				return SearchDomain.CurrentDocument;
			}
			set
			{
				switch (value)
				{
					case SearchDomain.CurrentDocument:
						optCurrentDoc.Checked = true;
						break;

					case SearchDomain.AllOpenDocuments:
						optAllOpenDocs.Checked = true;
						break;

					case SearchDomain.Selection:
						optSelectionOnly.Checked = true;
						break;
				}
				// A value outside the enum leaves the radio buttons as they are but still resets
				// the search.
				ResetFind();
			}

		}


		public object SearchDocument
		{
			get
			{
				return m_Document;
			}
			set
			{
				// A value that is not a RichTextBox throws InvalidCastException.
				m_Document = (RichTextBox)value;
				ResetFind();
				FindWhat.Focus();
			}
		}

		public void ReplaceMatch()
		{
			if (m_bInFind == true && m_Match.Success == true)
			{
				string s;

				if (bUseRegex.Checked)
				{
					// Result expands substitutions such as $1 from the match; in plain mode the
					// text is inserted as typed.
					s = m_Match.Result(ReplaceWith.Text);
				}
				else
				{
					s = ReplaceWith.Text;
				}

				// Resume searching just past the inserted text so the replacement itself is never
				// matched again. For example, a match at index 10 replaced with "xyz" makes the
				// next search start at 13, and one more after an empty match.
				m_istart = m_Match.Index + s.Length + (m_Match.Length == 0 ? 1 : 0);
				// the found match is replaced, wherever the caret has moved since
				m_Document.Select(m_Match.Index, m_Match.Length);
				// Assigning SelectedText replaces the selection and shifts later text by the
				// length difference, which the m_istart computed above already accounts for.
				m_Document.SelectedText = s;

				FindNext();
			}
		}

		private void btnReplace_Click(object sender, System.EventArgs e)
		{
			ReplaceMatch();
		}

		private void btnReplaceAll_Click(object sender, System.EventArgs e)
		{
			m_bInReplaceAll = true;
			
			// Replace All always scans from the document start, whatever the caret position.
			FindFirst(0);
			do
			{
				// Each pass replaces the current match and finds the next; the loop stops when a
				// search fails or when the pattern did not compile.
				ReplaceMatch();
			} while (m_bInFind && m_Match.Success);

			m_bInReplaceAll = false;

			// Every counted match was replaced once, so the find count is the replacement count.
			MessageBox.Show(this, string.Format("{0} matches replaced", m_imatches));
		}

	}
}
