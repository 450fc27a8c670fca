/*
 * Provides a script editor window that chooses a language from the file extension and pairs the
 * text with a matching document type on the shared GeometryView. On Compile it either runs the
 * text as JScript through JScriptHost or parses it into that document, then repaints the view and
 * points GOBTree at the result. GeometryView and GOBTree start null and must be assigned before
 * Open, Compile or the New handlers run. ThisApplication holds static window, log and message box
 * helpers used by ScriptView and VBScriptHost. UnsafeBitmap gives pointer access to a locked
 * 24-bit bitmap and turns pixel brightness into a height-map polyline. VBScriptHost builds a VSA
 * Visual Basic engine that exposes app, doc and view globals, compiles wrapped source in AddScript
 * and runs its main method in RunScript.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;
using Geom;
using System.Reflection;

namespace gob
{
	public class ScriptView : System.Windows.Forms.Form
	{
		public TextEdit CodeText;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.MenuItem mnuFileNew;
		private System.Windows.Forms.MenuItem mnuFileOpen;
		private System.Windows.Forms.MenuItem mnuFileClose;
		private System.Windows.Forms.MenuItem mnuFileSave;
		private System.Windows.Forms.MenuItem mnuFileSaveAs;
		private System.Windows.Forms.MenuItem mnuTools;
		private System.Windows.Forms.MenuItem mnuToolsCompile;
		private System.Windows.Forms.MenuItem mnuFileNewJScript;
		private System.Windows.Forms.MenuItem mnuFileNewGCode;
		private System.Windows.Forms.MenuItem mnuFileNewGeometry;
		public GeometryView GeometryView;
		public GOBTree GOBTree;
		/// <summary>
		/// Chooses the Compile branch; it starts as Unspecified, which Compile handles like text
		/// geometry until Open or a New handler sets it.
		/// </summary>
		public ScriptLanguages ScriptLanguage;
		private System.Windows.Forms.MenuItem mnuFileNewVBScript;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ScriptView()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			GeometryView = null;
			GOBTree = null;
			// Set after InitializeComponent so it replaces the designer's all-files filter.
			CodeText.OpenFileFilter = "All Script Files (*.js; *.tap; *.nc; *.txt; *.cnc)|*.js;*.tap;*.nc;*.txt;*.cnc|Javascript (*.js)|*.js|GCode (*.tap; *.nc)|*.tap;*.nc|Text Geometry (*.txt)|*.txt|Drill Files (*.cnc)|*.cnc|All Files (*.*)|*.*";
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
			this.CodeText = new TextEdit();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuFile = new System.Windows.Forms.MenuItem();
			this.mnuFileNew = new System.Windows.Forms.MenuItem();
			this.mnuFileNewJScript = new System.Windows.Forms.MenuItem();
			this.mnuFileNewGCode = new System.Windows.Forms.MenuItem();
			this.mnuFileNewGeometry = new System.Windows.Forms.MenuItem();
			this.mnuFileOpen = new System.Windows.Forms.MenuItem();
			this.mnuFileClose = new System.Windows.Forms.MenuItem();
			this.mnuFileSave = new System.Windows.Forms.MenuItem();
			this.mnuFileSaveAs = new System.Windows.Forms.MenuItem();
			this.mnuTools = new System.Windows.Forms.MenuItem();
			this.mnuToolsCompile = new System.Windows.Forms.MenuItem();
			this.mnuFileNewVBScript = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// CodeText
			// 
			this.CodeText.AcceptsTab = true;
			this.CodeText.AllowDrop = true;
			this.CodeText.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(192)));
			this.CodeText.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.CodeText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.CodeText.Embedded = false;
			this.CodeText.Font = new System.Drawing.Font("Lucida Console", 11.25F);
			this.CodeText.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.CodeText.HideSelection = false;
			this.CodeText.Location = new System.Drawing.Point(0, 0);
			this.CodeText.Name = "CodeText";
			this.CodeText.OpenFileFilter = "All Files (*.*)|*.*";
			this.CodeText.Readonly = false;
			this.CodeText.Size = new System.Drawing.Size(748, 465);
			this.CodeText.TabIndex = 0;
			this.CodeText.Text = "";
			this.CodeText.WordWrap = false;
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
																					this.mnuFileNew,
																					this.mnuFileOpen,
																					this.mnuFileClose,
																					this.mnuFileSave,
																					this.mnuFileSaveAs});
			this.mnuFile.Text = "File";
			// 
			// mnuFileNew
			// 
			this.mnuFileNew.Index = 0;
			this.mnuFileNew.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.mnuFileNewJScript,
																					   this.mnuFileNewVBScript,
																					   this.mnuFileNewGCode,
																					   this.mnuFileNewGeometry});
			this.mnuFileNew.Text = "&New";
			// 
			// mnuFileNewJScript
			// 
			this.mnuFileNewJScript.Index = 0;
			this.mnuFileNewJScript.Text = "&Javascript";
			this.mnuFileNewJScript.Click += new System.EventHandler(this.mnuFileNewJScript_Click);
			// 
			// mnuFileNewGCode
			// 
			this.mnuFileNewGCode.Index = 2;
			this.mnuFileNewGCode.Text = "&GCode";
			this.mnuFileNewGCode.Click += new System.EventHandler(this.mnuFileNewGCode_Click);
			// 
			// mnuFileNewGeometry
			// 
			this.mnuFileNewGeometry.Index = 3;
			this.mnuFileNewGeometry.Text = "&Text Geometry";
			this.mnuFileNewGeometry.Click += new System.EventHandler(this.mnuFileNewGeometry_Click);
			// 
			// mnuFileOpen
			// 
			this.mnuFileOpen.Index = 1;
			this.mnuFileOpen.Text = "&Open";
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
			// mnuTools
			// 
			this.mnuTools.Index = 1;
			this.mnuTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.mnuToolsCompile});
			this.mnuTools.Text = "Tools";
			// 
			// mnuToolsCompile
			// 
			this.mnuToolsCompile.Index = 0;
			this.mnuToolsCompile.Text = "Compile (F5)";
			this.mnuToolsCompile.Click += new System.EventHandler(this.mnuToolsCompile_Click);
			// 
			// mnuFileNewVBScript
			// 
			this.mnuFileNewVBScript.Index = 1;
			this.mnuFileNewVBScript.Text = "VBScript";
			// 
			// ScriptView
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(748, 465);
			this.Controls.Add(this.CodeText);
			this.KeyPreview = true;
			this.Menu = this.mainMenu1;
			this.Name = "ScriptView";
			this.Text = "CAM-BAM!";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ScriptView_KeyDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ScriptView_Closing);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// A false result from CheckModified cancels the close, so the window stays open with its
		/// text.
		/// </summary>
		private void ScriptView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.CodeText.CheckModified() == false)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Shows the editor's open dialog; on failure returns false and leaves the view's document
		/// untouched.
		/// </summary>
		public bool Open()
		{
			if (this.CodeText.Open())
			{
				DetermineScriptLanguage();
				// GCode and Excellon always get a fresh document; the last branch tests exact
				// type, so a leftover GCodeGOBFile or NCFile is replaced by a plain GOBFile, while
				// an existing plain GOBFile keeps its contents.
				if (ScriptLanguage == ScriptLanguages.GCode)
					GeometryView.GOBFile = new GCodeGOBFile();
				else if( ScriptLanguage == ScriptLanguages.Excellon )
					GeometryView.GOBFile = new NCFile();
				else if (GeometryView.GOBFile == null || !GeometryView.GOBFile.GetType().Equals(typeof(GOBFile)))
					GeometryView.GOBFile = new GOBFile();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same steps as Open() but for a given file name; the two bodies must be kept in step.
		/// </summary>
		public bool Open(string filename)
		{
			if (this.CodeText.Open(filename))
			{
				DetermineScriptLanguage();
				if (ScriptLanguage == ScriptLanguages.GCode)
					GeometryView.GOBFile = new GCodeGOBFile();
				else if( ScriptLanguage == ScriptLanguages.Excellon )
					GeometryView.GOBFile = new NCFile();
				else if (GeometryView.GOBFile == null || !GeometryView.GOBFile.GetType().Equals(typeof(GOBFile)))
					GeometryView.GOBFile = new GOBFile();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Matching is case-insensitive, so "PART.TXT" gives Geometry; any other ending, including
		/// .tap, .nc or none, gives GCode, and VBScript is never chosen here.
		/// </summary>
		private void DetermineScriptLanguage()
		{
			if( CodeText.Filename.ToLower().EndsWith(".js") )
				ScriptLanguage = ScriptLanguages.Javascript;
			else if( CodeText.Filename.ToLower().EndsWith(".txt") )
				ScriptLanguage = ScriptLanguages.Geometry;
			else if( CodeText.Filename.ToLower().EndsWith(".cnc") )
				ScriptLanguage = ScriptLanguages.Excellon;
			else
				ScriptLanguage = ScriptLanguages.GCode;
		}

		public void Compile()
		{
			if (GeometryView.GOBFile == null)
				GeometryView.GOBFile = new GOBFile();
			// An empty document gets a "Default" layer, and Modified is reset so that layer alone
			// does not mark the document as changed.
			if (GeometryView.GOBFile.Layers.Count == 0)
			{
				GeometryView.GOBFile.CreateLayer("Default");
				GeometryView.GOBFile.Modified = false;
			}

			// Cleared before each run so the log holds only this compile's messages.
			ThisApplication.ClearLogMessages();
			switch( ScriptLanguage )
			{
				case ScriptLanguages.Javascript:
					// Initialise script host
					JScriptHost.Initialise("cambam://org.peldenor/JScriptHost"+DateTime.Now.Ticks.ToString(), "cambam");
					JScriptHost.Instance.ScriptHeader = "import System;\r\nimport cambam;\r\nimport System.Drawing;\r\nimport Geom;\r\nvar PI = Math.PI;\r\n";
					JScriptHost.Instance.AddReference("System.Drawing.dll");
					JScriptHost.Instance.CurrentGOB = GeometryView.GOBFile;
					// The script runs only if AddScript reports a successful compile.
					if (JScriptHost.Instance.AddScript(CodeText.Text))
					{
						JScriptHost.Instance.RunScript();
					}
					break;
				// Covers GCode, Geometry, Excellon, VBScript and Unspecified: the text goes to
				// ReadTextStream on whichever document Open or the New handlers paired with the
				// language.
				default:
					// Parse the text geometry
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					using (System.IO.StringReader sr = new System.IO.StringReader(CodeText.Text))
					{
						GeometryView.GOBFile.ReadTextStream(sr, sb);
						// Parse messages collected in sb are logged only when there are any.
						if (sb.Length > 0)
							ThisApplication.AddLogMessage(sb.ToString());
					}
					break;

			}
			// The tree is handed the view's document after the run, so it follows any document
			// swapped in by Open or the New handlers.
			GeometryView.Invalidate();
			GOBTree.GOBFile = GeometryView.GOBFile;
			GOBTree.GeometryView = GeometryView;
		}

		private void mnuToolsCompile_Click(object sender, System.EventArgs e)
		{
			Compile();
		}

		/// <summary>
		/// KeyPreview is on, so F5 reaches this handler even while the text box has focus.
		/// </summary>
		private void ScriptView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F5)
			{
				Compile();
			}
		}

		private void mnuFileOpen_Click(object sender, System.EventArgs e)
		{
			Open();
		}

		private void mnuFileClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void mnuFileSave_Click(object sender, System.EventArgs e)
		{
			this.CodeText.Save();
		}

		private void mnuFileSaveAs_Click(object sender, System.EventArgs e)
		{
			this.CodeText.SaveAs();
		}

		/// <summary>
		/// Clears the editor and keeps the current document only when it is exactly a GOBFile.
		/// </summary>
		private void mnuFileNewJScript_Click(object sender, System.EventArgs e)
		{
			this.CodeText.New();
			this.ScriptLanguage = ScriptLanguages.Javascript;
			if (!this.GeometryView.GOBFile.GetType().Equals(typeof(GOBFile)))
				this.GeometryView.GOBFile = new GOBFile();
		}

		/// <summary>
		/// Always replaces the document with a fresh GCodeGOBFile, even if one is already loaded.
		/// </summary>
		private void mnuFileNewGCode_Click(object sender, System.EventArgs e)
		{
			this.CodeText.New();
			this.ScriptLanguage = ScriptLanguages.GCode;
			this.GeometryView.GOBFile = new GCodeGOBFile();
		}

		private void mnuFileNewGeometry_Click(object sender, System.EventArgs e)
		{
			this.CodeText.New();
			this.ScriptLanguage = ScriptLanguages.Geometry;
			if (!this.GeometryView.GOBFile.GetType().Equals(typeof(GOBFile)))
				this.GeometryView.GOBFile = new GOBFile();
		}

		public enum ScriptLanguages
		{
			Unspecified,
			Javascript,
			VBScript,
			GCode,
			Geometry,
			Excellon
		}
	}

	/// <summary>
	/// Static hooks assigned elsewhere; every logging call does nothing while TextLogger is null.
	/// </summary>
	public class ThisApplication
	{
		public static System.Windows.Forms.ListBox TextLogger = null;
		public static System.Windows.Forms.Form TopWindow;
		public static GOBTree TreeView = null;
		public static PropertyGrid ObjectProperties = null;

		public ThisApplication()
		{
		}
		/// <summary>
		/// Splits on CR and LF separately, so "a\r\nb" adds three items: "a", an empty line and
		/// "b".
		/// </summary>
		public static void AddLogMessage(string msg)
		{
			if (TextLogger != null)
			{
				char[] tokens = { '\r', '\n' };
				TextLogger.Items.AddRange(msg.Split(tokens));
			}
		}
		/// <summary>
		/// Logs only when the configured level is at least the message level; with the setting at
		/// 1, a level-2 message is dropped.
		/// </summary>
		public static void AddLogMessage(int DiagnosticLevel, string msg)
		{
			if (GOBConfig.Defaults.DiagnosticLevel < DiagnosticLevel)
				return;
			if (TextLogger != null)
			{
				char[] tokens = { '\r', '\n' };
				TextLogger.Items.AddRange(msg.Split(tokens));
			}
		}
		public static void ClearLogMessages()
		{
			if (TextLogger != null)
			{
				TextLogger.Items.Clear();
			}
		}
		public static DialogResult MsgBox(string msg)
		{
			return MessageBox.Show(ThisApplication.TopWindow, msg, "CAMBAM");
		}
		public static DialogResult MsgBox(string msg, MessageBoxButtons buttons)
		{
			return MessageBox.Show(ThisApplication.TopWindow, msg, "CAMBAM", buttons);
		}
	}
	/// <summary>
	/// Wraps a Bitmap for direct pixel pointer access; PixelAt and the methods named Unsafe... need
	/// LockBitmap first and UnlockBitmap after, while Fill, MakeGreyUnsafeFaster and
	/// GenerateHeightMap lock and unlock by themselves.
	/// </summary>
	public class UnsafeBitmap
	{
		Bitmap m_bmp;
		BitmapData bitmapData = null;
		/// <summary>
		/// Points at the first pixel row only while the bitmap is locked, and is null otherwise.
		/// </summary>
		unsafe Byte* pBase = null;
		/// <summary>
		/// Row length in bytes including padding, set by LockBitmap and used by PixelAt.
		/// </summary>
		int width;

		public unsafe UnsafeBitmap()
		{
		}
		public unsafe UnsafeBitmap(Bitmap bitmap)
		{
			m_bmp = bitmap;
		}
		public unsafe UnsafeBitmap(int cx, int cy)
		{
			m_bmp = new Bitmap(cx, cy, PixelFormat.Format24bppRgb);
		}
		public unsafe UnsafeBitmap(string filename)
		{
			m_bmp = new Bitmap(filename);
		}
		/// <summary>
		/// Releases the wrapped bitmap; the parameterless constructor leaves no bitmap to release.
		/// </summary>
		public void Dispose()
		{
			m_bmp.Dispose();
		}
		/// <summary>
		/// Computes the row length before locking: if PixelData is 3 bytes, a 10-pixel-wide image
		/// gives 30 bytes, rounded up to 32.
		/// </summary>
		public unsafe void LockBitmap()
		{
			GraphicsUnit unit = GraphicsUnit.Pixel;
			RectangleF boundsF = m_bmp.GetBounds(ref unit);
			Rectangle bounds = new Rectangle((int)boundsF.X,
				(int)boundsF.Y,
				(int)boundsF.Width,
				(int)boundsF.Height);

			// Figure out the number of bytes in a row
			// This is <number of pixels * bytes> + <0 to 3 padding bytes>
			width = (int)boundsF.Width * sizeof(PixelData);
			// Rounds up to a multiple of 4: 30 becomes 4 * (7 + 1) = 32, while 32 is left as it
			// is.
			if (width % 4 != 0)
			{
				width = 4 * (width / 4 + 1);
			}

			//Lock Image
			bitmapData = m_bmp.LockBits(bounds, ImageLockMode.ReadWrite,
				PixelFormat.Format24bppRgb);
			pBase = (Byte*)bitmapData.Scan0.ToPointer();
		}
		/// <summary>
		/// Clearing the fields leaves a null pointer rather than one into memory that is no longer
		/// locked.
		/// </summary>
		public unsafe void UnlockBitmap()
		{
			m_bmp.UnlockBits(bitmapData);
			bitmapData = null;
			pBase = null;
		}
		public Point PixelSize
		{
			get
			{
				GraphicsUnit unit = GraphicsUnit.Pixel;
				RectangleF bounds = m_bmp.GetBounds(ref unit);
				return new Point((int)bounds.Width, (int)bounds.Height);
			}
		}
		/// <summary>
		/// Address is base + y * row length + x * pixel size, with no bounds check; with a 32-byte
		/// row and 3-byte pixels, (2, 1) lies 38 bytes in.
		/// </summary>
		public unsafe PixelData* PixelAt(int x, int y)
		{
			return (PixelData*)(pBase + y * width + x * sizeof(PixelData));
		}
		public void Fill(Byte r, Byte g, Byte b)
		{
			LockBitmap();
			UnsafeFill( r, g, b );
			UnlockBitmap();
		}
		/// <summary>
		/// Each row restarts from PixelAt(0, y) so the padding bytes at the end of the previous row
		/// are skipped.
		/// </summary>
		public unsafe void UnsafeFill(Byte r, Byte g, Byte b)
		{
			Point size = PixelSize;
			for (int y = 0; y < size.Y; y++)
			{
				PixelData* pPixel = PixelAt(0, y);

				for (int x = 0; x < size.X; x++)
				{
					pPixel->red = r;
					pPixel->green = g;
					pPixel->blue = b;
					pPixel++;
				}
			}
		}
		/// <summary>
		/// r.Next(100) returns 0 to 99, so 30 gives white about 30% of the time, 0 gives all black,
		/// and 100 or more gives all white.
		/// </summary>
		public unsafe void UnsafeRandomBlackWhiteFill(int whiteprobability)
		{
			System.Random r = new Random();
			Point size = PixelSize;
			for (int y = 0; y < size.Y; y++)
			{
				PixelData* pPixel = PixelAt(0, y);

				for (int x = 0; x < size.X; x++)
				{
					if (r.Next(100) < whiteprobability)
					{
						pPixel->red = 255;
						pPixel->green = 255;
						pPixel->blue = 255;
					}
					else
					{
						pPixel->red = 0;
						pPixel->green = 0;
						pPixel->blue = 0;
					}
					pPixel++;
				}
			}
		}
		/// <summary>
		/// Each channel comes from r.Next(255), so it lies in 0 to 254; other pixels are set black.
		/// </summary>
		public unsafe void UnsafeRandomColourFill(int probability)
		{
			System.Random r = new Random();
			Point size = PixelSize;
			for (int y = 0; y < size.Y; y++)
			{
				PixelData* pPixel = PixelAt(0, y);

				for (int x = 0; x < size.X; x++)
				{
					if (r.Next(100) < probability)
					{
						pPixel->red = (byte)r.Next(255);
						pPixel->green = (byte)r.Next(255);
						pPixel->blue = (byte)r.Next(255);
					}
					else
					{
						pPixel->red = 0;
						pPixel->green = 0;
						pPixel->blue = 0;
					}
					pPixel++;
				}
			}
		}
		public unsafe void UnsafeSetPixel(int x, int y, Byte r, Byte g, Byte b)
		{
			PixelData* pPixel = PixelAt(x, y);

			pPixel->red = r;
			pPixel->green = g;
			pPixel->blue = b;
		}
		public unsafe void UnsafeGetPixel(int x, int y, out byte r, out byte g, out byte b)
		{
			PixelData* pPixel = PixelAt(x, y);

			r = pPixel->red;
			g = pPixel->green;
			b = pPixel->blue;
		}
		public Bitmap Bitmap
		{
			get
			{
				return m_bmp;
			}
		}
		/// <summary>
		/// The channel sum is at most 765 and is added as int before dividing, so (90, 120, 150)
		/// becomes grey 120.
		/// </summary>
		public unsafe void MakeGreyUnsafeFaster()
		{
			Point size = PixelSize;
			this.LockBitmap();
			for (int y = 0; y < size.Y; y++)
			{
				PixelData* pPixel = PixelAt(0, y);

				for (int x = 0; x < size.X; x++)
				{
					byte greyscale = (byte)((pPixel->red + pPixel->green + pPixel->blue) / 3);
					pPixel->red = greyscale;
					pPixel->green = greyscale;
					pPixel->blue = greyscale;
					pPixel++;
				}
			}
			this.UnlockBitmap();
		}
		/// <summary>
		/// Samples every xstep-th and ystep-th pixel, scales brightness so the brightest sample
		/// maps to Zmax and black to Zmin, and replaces the document with one layer holding a
		/// single zigzag line.
		/// </summary>
		public unsafe void GenerateHeightMap(GOBFile gob, float Zmin, float Zmax,
			float XSize, float YSize, float fxstep, float fystep)
		{
			Point size = PixelSize;
			float brightness;
			float maxbrightness = 0;
			float minbrightness = 0;
			float z;
			this.LockBitmap();

			// Default to square pixels
			if (YSize == 0 && XSize == 0)
			{
				YSize = size.Y;
				XSize = size.X;
			}
			else if (YSize == 0)
			{
				YSize = (float)size.Y / (float)size.X * XSize;
			}
			else if (XSize == 0)
			{
				XSize = (float)size.X / (float)size.Y * YSize;
			}
			int xstep;
			int ystep;
			// Default to 200 pixels wide/high
			if (fxstep == 0)
				xstep = Math.Max(Math.Min(size.Y / 200, size.X / 200), 1);
			else
				xstep = Math.Max((int)(size.X * fxstep / XSize), 1);
			if (fystep == 0)
				ystep = Math.Max(Math.Min(size.Y / 200, size.X / 200), 1);
			else
				ystep = Math.Max((int)(size.Y * fystep / YSize), 1);

			int x = 0;
			Color c;
			PixelData* pPixel;
			// First pass only finds the brightest sample, since GetBrightness ranges from 0 to 1.
			for (int y = 0; y < size.Y; y += ystep)
			{
				pPixel = PixelAt(0, y);
				for (x = 0; x < size.X; x += xstep)
				{
					pPixel = PixelAt(x, y);
					c = Color.FromArgb(pPixel->red, pPixel->green, pPixel->blue);
					brightness = c.GetBrightness();
					maxbrightness = Math.Max(brightness, maxbrightness);
					minbrightness = Math.Min(brightness, minbrightness);
				}
			}
			// minbrightness starts at 0 and brightness is never negative, so this subtraction
			// leaves the maximum as it is. An all-black image makes this 0, and then every point
			// lies at Zmin.
			maxbrightness -= minbrightness;
			if (maxbrightness == 0)
				maxbrightness = 1;
			float ptx, pty, ptz;
			int row = 0;
			x = size.X;
			Point3FArray pts = new Point3FArray();
			// Even rows go left to right and odd rows right to left, so each row joins the next at
			// the same end; with width 10 and step 3 an even row takes 0, 3, 6, 9 and exits at 12,
			// and the odd row starts at 12 - 3 = 9.
			for (int y = 0; y < size.Y; y += ystep)
			{
				// Y is flipped because image row 0 is the top: with YSize 50 and 200 rows, row 0
				// maps to 50 and row 100 to 25.
				pty = (float)y / (float)size.Y * YSize;
				pPixel = PixelAt(0, y);
				if (row % 2 == 0)
				{
					for (x = 0; x < size.X; x += xstep)
					{
						pPixel = PixelAt(x, y);
						ptx = (float)x / (float)size.X * XSize;
						c = Color.FromArgb(pPixel->red, pPixel->green, pPixel->blue);
						brightness = c.GetBrightness();
						// With Zmin -2, Zmax 0 and brightness 0.5 of a maximum 1, the point lies
						// at -1.
						ptz = Zmin + (float)brightness / (float)maxbrightness * (Zmax - Zmin);
						pts.Add(new Point3F(ptx, YSize - pty, ptz));
					}
				}
				else
				{
					for (x -= xstep; x >= 0; x -= xstep)
					{
						pPixel = PixelAt(x, y);
						ptx = (float)x / (float)size.X * XSize;
						c = Color.FromArgb(pPixel->red, pPixel->green, pPixel->blue);
						brightness = c.GetBrightness();
						ptz = Zmin + (float)brightness / (float)maxbrightness * (Zmax - Zmin);
						pts.Add(new Point3F(ptx, YSize - pty, ptz));
					}
				}
				row++;
			}
			// The document is cleared only after sampling, then receives a new active blue
			// "BitmapHeight" layer holding the line.
			gob.NewFile();
			gob.ActiveLayer = gob.CreateLayer("BitmapHeight");
			gob.ActiveLayer.Color = System.Drawing.Color.Blue;
			gob.ActiveLayer.Primitives.Add(new GOBLine(pts));
			this.UnlockBitmap();
		}
	}
	/// <summary>
	/// Usage order is Initialise, set CurrentGOB and CurrentView, AddScript to compile, then
	/// RunScript.
	/// </summary>
	public class VBScriptHost : Microsoft.Vsa.BaseVsaSite, Microsoft.Vsa.IVsaSite
	{
		private Microsoft.Vsa.IVsaEngine m_Engine;
		private Microsoft.Vsa.IVsaItems m_Items;
		private Microsoft.Vsa.IVsaCodeItem m_code;
		private string m_scripthead;
		public gob.GOBFile CurrentGOB;
		public GeometryView CurrentView;

		public static void Initialise(string moniker, string rootnamespace)
		{
			Instance = new VBScriptHost(moniker, rootnamespace);
		}
		/// <summary>
		/// Each Initialise replaces this with a new host and engine.
		/// </summary>
		public static VBScriptHost Instance = null;
		public ScriptApplication m_ScriptApp = null;
		private VBScriptHost(string moniker, string rootnamespace)
		{
			try
			{
				m_Engine = new Microsoft.VisualBasic.Vsa.VsaEngine();
				m_Engine.RootMoniker = moniker;

				m_Engine.Site = this;
				m_Engine.InitNew();

				// The tick count makes each engine name distinct across repeated Initialise calls.
				m_Engine.Name = "VBScriptHostEngine" + DateTime.Now.Ticks.ToString();
				m_Engine.RootNamespace = rootnamespace;

				m_Engine.SetOption("fast", false);
				m_Engine.SetOption("autoRef", true);
				m_Engine.SetOption("strict", false);
				m_Engine.GenerateDebugInfo = true;

				m_Items = m_Engine.Items;
				Microsoft.Vsa.IVsaReferenceItem systemReference =
					(Microsoft.Vsa.IVsaReferenceItem)m_Items.CreateItem(
					"system.dll",
					Microsoft.Vsa.VsaItemType.Reference,
					Microsoft.Vsa.VsaItemFlag.None);

				systemReference.AssemblyName = "system.dll";

				Microsoft.Vsa.IVsaReferenceItem mscorlibReference =
					(Microsoft.Vsa.IVsaReferenceItem)m_Items.CreateItem(
					"mscorlib.dll",
					Microsoft.Vsa.VsaItemType.Reference,
					Microsoft.Vsa.VsaItemFlag.None);

				mscorlibReference.AssemblyName = "mscorlib.dll";
				Assembly a = Assembly.GetExecutingAssembly();
				// References the running assembly by file location so scripts can use its types,
				// such as those named by the globals below.
				Microsoft.Vsa.IVsaReferenceItem gobReference =
					(Microsoft.Vsa.IVsaReferenceItem)m_Items.CreateItem(
					a.Location,
					Microsoft.Vsa.VsaItemType.Reference,
					Microsoft.Vsa.VsaItemFlag.None);

				gobReference.AssemblyName = a.Location;


				// The TypeString of each global must match the object GetGlobalInstance returns
				// for that name.
				Microsoft.Vsa.IVsaGlobalItem appItem =
					(Microsoft.Vsa.IVsaGlobalItem)m_Items.CreateItem(
					"app",
					Microsoft.Vsa.VsaItemType.AppGlobal,
					Microsoft.Vsa.VsaItemFlag.None);

				appItem.TypeString = "gob.ScriptApplication";


				Microsoft.Vsa.IVsaGlobalItem docItem =
					(Microsoft.Vsa.IVsaGlobalItem)m_Items.CreateItem(
					"doc",
					Microsoft.Vsa.VsaItemType.AppGlobal,
					Microsoft.Vsa.VsaItemFlag.None);

				docItem.TypeString = "gob.GOBFile";


				Microsoft.Vsa.IVsaGlobalItem viewItem =
					(Microsoft.Vsa.IVsaGlobalItem)m_Items.CreateItem(
					"view",
					Microsoft.Vsa.VsaItemType.AppGlobal,
					Microsoft.Vsa.VsaItemFlag.None);

				viewItem.TypeString = "gob.GeometryView";

				m_code =
					(Microsoft.Vsa.IVsaCodeItem)m_Items.CreateItem(
					"VBScript",
					Microsoft.Vsa.VsaItemType.Code,
					Microsoft.Vsa.VsaItemFlag.None);

				m_ScriptApp = new ScriptApplication();
			}
			catch (Exception e)
			{
				ThisApplication.AddLogMessage(e.Message);
				throw e;
			}
		}
		public void AddObject()
		{
		}
		public void AddReference(string dllname, string name)
		{
			Microsoft.Vsa.IVsaReferenceItem reference =
				(Microsoft.Vsa.IVsaReferenceItem)m_Items.CreateItem(
				dllname,
				Microsoft.Vsa.VsaItemType.Reference,
				Microsoft.Vsa.VsaItemFlag.None);

			reference.AssemblyName = name;
		}
		public void AddReference(string dllname)
		{
			AddReference(dllname, dllname);
		}
		/// <summary>
		/// Resets a running engine, runs it, then finds gob.VBScript case-insensitively and throws
		/// if it is missing; errors are logged with the inner message, which carries the script's
		/// own exception when Invoke wraps it.
		/// </summary>
		public void RunScript()
		{
			try
			{
				if (m_Engine.IsRunning)
					m_Engine.Reset();
				m_Engine.Run();
				Type typ = m_Engine.Assembly.GetType("gob.VBScript", true, true);
				MethodInfo method = typ.GetMethod("main");
				method.Invoke(this, null);
				// Dispose all objects
				m_Engine.Reset();

				m_Engine.RevokeCache();
			}
			catch (Exception e)
			{
				ThisApplication.AddLogMessage(e.Message);
				if (e.InnerException != null && e.InnerException.Message.Length > 0)
					ThisApplication.AddLogMessage(e.InnerException.Message);
			}
		}
		/// <summary>
		/// Wraps the script in the header, a module named VBScript and a PI constant; the header
		/// and the two added lines shift every compiler line number, which OnCompilerError undoes.
		/// </summary>
		public bool AddScript(string strScript)
		{
			if (m_Engine.IsRunning)
				m_Engine.Reset();
			m_code.SourceText = ScriptHeader + "\r\n" +
				"module VBScript\r\n" +
				"const PI = Math.PI\r\n"
				+ strScript + "\r\n" +
				"end module";

			try
			{
				// Compiler errors arrive through OnCompilerError; exceptions thrown here are
				// logged and give false.
				return m_Engine.Compile();
			}
			catch (System.Exception e)
			{
				ThisApplication.AddLogMessage(e.Message);
				return false;
			}
		}
		/// <summary>
		/// Reads the whole file and compiles it; errors opening or reading the file are not caught
		/// here.
		/// </summary>
		public bool LoadScript(string filename)
		{

			string script;

			using (System.IO.StreamReader sr = new System.IO.StreamReader(filename))
			{
				script = sr.ReadToEnd();
				sr.Close();
			}

			return AddScript(script);
		}
		public string ScriptHeader
		{
			get
			{
				return m_scripthead;
			}
			set
			{
				m_scripthead = value;
			}
		}
		#region IVsaSite Members

		bool Microsoft.Vsa.IVsaSite.OnCompilerError(Microsoft.Vsa.IVsaError error)
		{
			string[] lines = this.ScriptHeader.Split('\n');
			int hlines = lines.Length + 2;
			ThisApplication.AddLogMessage(String.Format("Line={0} - {1}", error.Line - hlines, error.Description));
			return true;
		}
		/// <summary>
		/// Returns whatever CurrentGOB and CurrentView hold when the engine asks; any other name is
		/// logged and yields null.
		/// </summary>
		object Microsoft.Vsa.IVsaSite.GetGlobalInstance(string name)
		{
			switch (name)
			{
				case "app":
					return m_ScriptApp;
				case "doc":
					return CurrentGOB;
				case "view":
					return CurrentView;
			}
			ThisApplication.AddLogMessage(String.Format("VBScript Error : Unknown object {0}", name));
			return null;
		}
		#endregion
	}
}
