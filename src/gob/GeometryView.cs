/*
 * A Windows Forms control that draws the geometry of a GOBFile and handles viewing and selection
 * with the mouse and keyboard. World points reach the screen through DoPaint's Graphics transform,
 * which scales by m_zoom times the file's Scale, flips Y and moves the origin to m_offset at the
 * client centre. XFormMatrix accumulates rotation and panning, and PaintAxis projects through it.
 * The mouse handlers share m_mouse, the capture flag, _inRotate and _inRubberRectangle to carry a
 * drag from MouseDown through MouseMove to MouseUp. Selection changes go through
 * SelectedPrimitives and the SelectionChanged event, and a GOBFile has to be assigned before the
 * control paints or pans, since those paths read its Scale.
 */
using Geom;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace gob {
    public class GeometryView : UserControl {
        /// <summary>
        /// When true, OnPaint draws into _backBuffer and copies the finished image to the screen in
        /// one step.
        /// </summary>
        private bool ManualDoubleBuffer;
        private Container components;
        private ContextMenu contextMenu1;
        private MenuItem mnuFile;
        private MenuItem mnuFileOpen;
        private GOBFile m_GOBFile;
        /// <summary>
        /// Last mouse position during a drag; during a rubber-band drag an X of -1 means no frame
        /// is on screen yet.
        /// </summary>
        protected Point m_mouse;
        /// <summary>
        /// Pixels per world unit before the file's Scale is applied; ResetTranslations sets it to
        /// DpiX / 25.4, about 3.78 at 96 dpi.
        /// </summary>
        protected float m_zoom;
        /// <summary>
        /// Screen position of the world origin, kept at the centre of the client area.
        /// </summary>
        protected PointF m_offset;
        private MenuItem mnuTest;
        private MenuItem mnuTestSerialiseLayers;
        public RotationModes RotationMode;
        private bool _inRotate;
        private bool _inRubberRectangle;
        private Point _mouseDown;
        public Matrix4x4F XFormMatrix;
        protected Point3FArray _axis;
        public bool AntiAlias;
        public bool ViewAxis;
        public GOBPrimitiveList SelectedPrimitives;
        public GOBTree GOBTree;
        private Bitmap _backBuffer;
        /// <summary>
        /// GetKeyState sets the high bit of its short result while the key is down, making it
        /// negative. Shifting it right 16 bits after promotion to int leaves -1 for a pressed key
        /// and 0 otherwise, which is why callers test "&gt;&gt; 16 != 0".
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetKeyState")]
        private static extern short GetKeyState(Keys keycode);
        /// <summary>
        /// The colour as "r,g,b", the form the setter reads.
        /// </summary>
        public string BackgroundColor {
            get {
                return string.Format("{0},{1},{2}", this.BackColor.R, this.BackColor.G, this.BackColor.B);
            }
            set {
                // Takes the first three comma-separated runs of digits anywhere in the string.
                // With no match the colour is left unchanged, and a number above 255 makes
                // FromArgb throw.
                Regex regex = new Regex("([0-9]+),([0-9]+),([0-9]+)");
                Match match = regex.Match(value);
                if (match.Success) {
                    int red = int.Parse(match.Groups[1].ToString());
                    int green = int.Parse(match.Groups[2].ToString());
                    int blue = int.Parse(match.Groups[3].ToString());
                    this.BackColor = Color.FromArgb(red, green, blue);
                }
            }
        }
        public GeometryView() {
            this.InitializeComponent();
            this.ContextMenu = this.contextMenu1;
            this.SelectedPrimitives = new GOBPrimitiveList();
            this.XFormMatrix = new Matrix4x4F();
            // The X, Y and Z axes, each a line of 10 units from the origin.
            this._axis = new Point3FArray();
            this._axis.Add(new Point3F(0f, 0f, 0f));
            this._axis.Add(new Point3F(10f, 0f, 0f));
            this._axis.Add(new Point3F(0f, 0f, 0f));
            this._axis.Add(new Point3F(0f, 10f, 0f));
            this._axis.Add(new Point3F(0f, 0f, 0f));
            this._axis.Add(new Point3F(0f, 0f, 10f));
            // Zoom stays 1 until the Load handler calls ResetTranslations, which needs a window
            // handle for the DPI.
            this.m_zoom = 1f;
        }
        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent() {
            this.contextMenu1 = new ContextMenu();
            this.mnuFile = new MenuItem();
            this.mnuFileOpen = new MenuItem();
            this.mnuTest = new MenuItem();
            this.mnuTestSerialiseLayers = new MenuItem();
            this.contextMenu1.MenuItems.AddRange(new MenuItem[] { this.mnuFile, this.mnuTest });
            this.mnuFile.Index = 0;
            this.mnuFile.MenuItems.AddRange(new MenuItem[] { this.mnuFileOpen });
            this.mnuFile.Text = "File";
            this.mnuFileOpen.Index = 0;
            this.mnuFileOpen.Text = "Open";
            this.mnuFileOpen.Click += new EventHandler(this.mnuFileOpen_Click);
            this.mnuTest.Index = 1;
            this.mnuTest.MenuItems.AddRange(new MenuItem[] { this.mnuTestSerialiseLayers });
            this.mnuTest.Text = "Test";
            this.mnuTestSerialiseLayers.Index = 0;
            this.mnuTestSerialiseLayers.Text = "Serialise Layers";
            this.mnuTestSerialiseLayers.Click += new EventHandler(this.mnuTestSerialiseLayers_Click);
            base.Name = "GeometryView";
            base.Size = new Size(488, 388);
            base.Resize += new EventHandler(this.GeometryView_Resize);
            base.Load += new EventHandler(this.GeometryView_Load);
            base.MouseUp += new MouseEventHandler(this.GeometryView_MouseUp);
            base.KeyDown += new KeyEventHandler(this.GeometryView_KeyDown);
            base.DoubleClick += new EventHandler(this.GeometryView_DoubleClick);
            base.MouseMove += new MouseEventHandler(this.GeometryView_MouseMove);
            base.MouseDown += new MouseEventHandler(this.GeometryView_MouseDown);
        }
        /// <summary>
        /// Re-centres the origin on the new client size but keeps zoom and rotation, so the drawing
        /// stays centred as the control is resized.
        /// </summary>
        private void GeometryView_Resize(object sender, EventArgs e) {
            this.m_offset.X = base.ClientRectangle.Width / 2f;
            this.m_offset.Y = base.ClientRectangle.Height / 2f;
            base.Invalidate();
        }
        private void mnuFileOpen_Click(object sender, EventArgs e) {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Text Files|*.txt|NC files|*.nc;*.cnc|All Files|*.*";
            dialog.DefaultExt = "*.txt";
            dialog.Multiselect = false;
            if (dialog.ShowDialog(this) == DialogResult.OK) {
                // The extension picks the reader: .cnc or .gbr gives an NCFile, .nc or .tap a
                // GCodeGOBFile, anything else a plain GOBFile. Setting the GOBFile property hooks
                // DocumentModified and clears the selection before the file is read.
                if (dialog.FileName.ToLower().EndsWith(".cnc") || dialog.FileName.ToLower().EndsWith(".gbr")) {
                    this.GOBFile = new NCFile();
                } else if (dialog.FileName.ToLower().EndsWith(".nc") || dialog.FileName.ToLower().EndsWith(".tap")) {
                    this.GOBFile = new GCodeGOBFile();
                } else {
                    this.GOBFile = new GOBFile();
                }
                this.m_GOBFile.ReadFile(dialog.FileName);
                this.ResetTranslations();
                base.Invalidate();
            }
        }
        private void GeometryView_MouseDown(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                // A left press starts rotation when ALT is held in ALT_Left mode, or when the
                // middle button is already down in Left_Middle mode. Capture keeps the drag
                // reporting when the pointer leaves the control.
                if ((((GetKeyState(Keys.Menu) >> 16) != 0) && (this.RotationMode == RotationModes.ALT_Left)) || ((this.RotationMode == RotationModes.Left_Middle) && ((Control.MouseButtons & MouseButtons.Middle) != MouseButtons.None))) {
                    this._inRotate = true;
                    base.Capture = true;
                    this.m_mouse.X = e.X;
                    this.m_mouse.Y = e.Y;
                } else if (this.m_GOBFile != null) {
                    // Without Ctrl the selection is cleared first, so the hit primitive is then
                    // unselected and gets selected; only a Ctrl-click can toggle a selected
                    // primitive off.
                    if ((GetKeyState(Keys.ControlKey) >> 16) == 0) {
                        this.ClearSelections();
                    }
                    GOBPrimitive primitiveAtPoint = this.m_GOBFile.GetPrimitiveAtPoint(e.X, e.Y, this);
                    if (primitiveAtPoint != null) {
                        if (primitiveAtPoint.Selected) {
                            primitiveAtPoint.Selected = false;
                            this.SelectedPrimitives.Remove(primitiveAtPoint);
                            if (this.SelectionChanged != null) {
                                this.SelectionChanged(this, EventArgs.Empty);
                            }
                        } else {
                            primitiveAtPoint.Selected = true;
                            this.SelectedPrimitives.Add(primitiveAtPoint);
                            if (this.SelectionChanged != null) {
                                this.SelectionChanged(this, EventArgs.Empty);
                            }
                        }
                        base.Invalidate();
                    } else {
                        // A press on empty space starts a rubber-band drag; m_mouse is set to -1
                        // so MouseMove knows there is no frame to erase.
                        this._inRubberRectangle = true;
                        base.Capture = true;
                        this._mouseDown.X = e.X;
                        this._mouseDown.Y = e.Y;
                        this.m_mouse.X = -1;
                        this.m_mouse.Y = -1;
                    }
                }
            } else if (e.Button == MouseButtons.Middle) {
                // A middle press starts panning; MouseMove measures each move from the position
                // stored here.
                base.Capture = true;
                this.m_mouse.X = e.X;
                this.m_mouse.Y = e.Y;
            }
        }
        /// <summary>
        /// ControlPaint.DrawReversibleFrame works in screen coordinates and inverts what lies
        /// underneath, so both corners are converted first and drawing the same rectangle twice
        /// erases it. The corners are ordered so width and height are never negative: client
        /// corners (50,40) and (10,70) give X 10, width 40, Y 40, height 30 before the screen
        /// offset.
        /// </summary>
        private void DrawRubberRectangle(Point p1, Point p2) {
            Rectangle rectangle = new Rectangle();
            p1 = base.PointToScreen(p1);
            p2 = base.PointToScreen(p2);
            if (p1.X < p2.X) {
                rectangle.X = p1.X;
                rectangle.Width = p2.X - p1.X;
            } else {
                rectangle.X = p2.X;
                rectangle.Width = p1.X - p2.X;
            }
            if (p1.Y < p2.Y) {
                rectangle.Y = p1.Y;
                rectangle.Height = p2.Y - p1.Y;
            } else {
                rectangle.Y = p2.Y;
                rectangle.Height = p1.Y - p2.Y;
            }
            ControlPaint.DrawReversibleFrame(rectangle, Color.Red, FrameStyle.Dashed);
        }
        private void GeometryView_MouseMove(object sender, MouseEventArgs e) {
            if (this._inRubberRectangle) {
                Point pt = new Point(e.X, e.Y);
                // Draws the previous frame again to erase it before drawing the new one; without
                // this each move would leave a frame behind.
                if (this.m_mouse.X != -1) {
                    this.DrawRubberRectangle(this._mouseDown, this.m_mouse);
                }
                this.m_mouse = pt;
                this.DrawRubberRectangle(this._mouseDown, pt);
            } else {
                if ((e.Button & MouseButtons.Left) != MouseButtons.None) {
                    if ((base.Capture && ((GetKeyState(Keys.Menu) >> 16) != 0)) && (this.RotationMode == RotationModes.ALT_Left) || ((this.RotationMode == RotationModes.Left_Middle) && this._inRotate)) {
                        // 400 pixels of movement equal π radians, so a 100-pixel drag to the right
                        // turns the view by π/4 about Y; vertical movement turns it about X.
                        float angle = ((e.X - this.m_mouse.X) / 400f) * (float) Math.PI;
                        float angleX = ((e.Y - this.m_mouse.Y) / 400f) * (float) Math.PI;
                        this.m_mouse.X = e.X;
                        this.m_mouse.Y = e.Y;
                        this.XFormMatrix.RotX(angleX);
                        this.XFormMatrix.RotY(angle);
                        base.Invalidate();
                        return;
                    }
                }
                if (base.Capture && (e.Button == MouseButtons.Middle)) {
                    // Pixel deltas are divided by m_zoom times the file's Scale to give world
                    // units. Y is negated because screen Y grows downward while world Y grows
                    // upward. With zoom 4 and Scale 1, a 20-pixel drag to the right pans 5 units.
                    this.XFormMatrix.Translate((e.X - this.m_mouse.X) / (this.m_zoom * this.m_GOBFile.Scale), -(e.Y - this.m_mouse.Y) / (this.m_zoom * this.m_GOBFile.Scale), 0f);
                    this.m_mouse.X = e.X;
                    this.m_mouse.Y = e.Y;
                    base.Invalidate();
                }
            }
        }
        private void GeometryView_MouseUp(object sender, MouseEventArgs e) {
            if (this._inRubberRectangle) {
                this._inRubberRectangle = false;
                // If the mouse never moved, m_mouse.X is still -1 and nothing is added. Otherwise
                // the frame is erased and the primitives inside are added to the current
                // selection, which after a Ctrl-press still holds the earlier picks.
                if (this.m_mouse.X != -1) {
                    this.DrawRubberRectangle(this._mouseDown, this.m_mouse);
                    GOBPrimitive[] primitivesWithRectangle = this.GOBFile.GetPrimitivesWithRectangle(this._mouseDown, this.m_mouse, this);
                    for (int i = 0; i < primitivesWithRectangle.Length; i++) {
                        primitivesWithRectangle[i].Selected = true;
                        this.SelectedPrimitives.Add(primitivesWithRectangle[i]);
                    }
                    if (this.SelectionChanged != null) {
                        this.SelectionChanged(this, EventArgs.Empty);
                    }
                    this.m_mouse.X = -1;
                    this.m_mouse.Y = -1;
                    base.Invalidate();
                }
            } else {
                // In Left_Middle mode, releasing a button other than the left ends nothing:
                // rotation and capture stay on until the left button comes up.
                if ((this.RotationMode == RotationModes.Left_Middle) && this._inRotate && (e.Button != MouseButtons.Left)) {
                    return;
                }
                this._inRotate = false;
            }
            base.Capture = false;
        }
        protected override void OnMouseWheel(MouseEventArgs e) {
            // Only the sign of Delta is used, so each wheel event scales zoom by 1.1 once and two
            // steps in give 1.21. Zoom centres on m_offset, not on the pointer.
            if (e.Delta > 0) {
                this.m_zoom *= 1.1f;
                base.Invalidate();
            } else if (e.Delta < 0) {
                this.m_zoom /= 1.1f;
                base.Invalidate();
            }
        }
        /// <summary>
        /// Same mapping as DoPaint's transform but without XFormMatrix: with zoom 2, Scale 1 and
        /// offset (100,50), world (10,5) maps to (120,40).
        /// </summary>
        public PointF TransformToScreen(PointF p) {
            return new PointF((p.X * (this.m_zoom * this.m_GOBFile.Scale)) + this.m_offset.X, (-(this.m_zoom * this.m_GOBFile.Scale) * p.Y) + this.m_offset.Y);
        }
        /// <summary>
        /// Inverse of TransformToScreen: (120,40) with the same values returns (10,5), the division
        /// by a negative factor undoing the Y flip.
        /// </summary>
        public PointF TransformFromScreen(PointF p) {
            return new PointF((p.X - this.m_offset.X) / (this.m_zoom * this.m_GOBFile.Scale), (p.Y - this.m_offset.Y) / -(this.m_zoom * this.m_GOBFile.Scale));
        }
        /// <summary>
        /// Needs the window handle for the DPI. It sets m_zoom to pixels per millimetre, re-centres
        /// the origin and drops all rotation and panning by replacing XFormMatrix.
        /// </summary>
        public void ResetTranslations() {
            using (Graphics graphics = Graphics.FromHwnd(base.Handle)) {
                this.m_zoom = graphics.DpiX / 25.4f;
            }
            this.m_offset.X = base.ClientRectangle.Width / 2f;
            this.m_offset.Y = base.ClientRectangle.Height / 2f;
            this.XFormMatrix = new Matrix4x4F();
        }
        private void GeometryView_Load(object sender, EventArgs e) {
            this.ResetTranslations();
        }
        public void OpenLayersUI() {
            LayerUI layerUI = new LayerUI(this.m_GOBFile.Layers);
            layerUI.ShowDialog(this);
            base.Invalidate();
        }
        private void GeometryView_KeyDown(object sender, KeyEventArgs e) {
            if ((e.Modifiers == Keys.None) && (e.KeyCode == Keys.Delete)) {
                this.DeleteSelectedGeomtry();
            } else if ((e.Modifiers == Keys.Control) && (e.KeyCode == Keys.A)) {
                this.SelectAllVisibleGeometry();
            }
        }
        /// <summary>
        /// Asks for confirmation, removes each selected primitive with SuspendEvents set, then
        /// calls OnModified once and clears the selection.
        /// </summary>
        public void DeleteSelectedGeomtry() {
            if (this.SelectedPrimitives.Count > 0) {
                if (ThisApplication.MsgBox(string.Format("Delete {0} selected objects?", this.SelectedPrimitives.Count)) == DialogResult.OK) {
                    this.GOBFile.SuspendEvents = true;
                    foreach (GOBPrimitive gprim in this.SelectedPrimitives) {
                        this.GOBFile.RemovePrimitive(gprim);
                    }
                    this.GOBFile.SuspendEvents = false;
                    this.GOBFile.OnModified();
                    this.ClearSelections();
                }
            }
        }
        /// <summary>
        /// Resets each primitive's own Selected flag as well as emptying the list so the two agree.
        /// When fireevent is false SelectionChanged is skipped, but the control still repaints.
        /// </summary>
        public void ClearSelections(bool fireevent) {
            foreach (GOBPrimitive primitive in this.SelectedPrimitives) {
                primitive.Selected = false;
            }
            this.SelectedPrimitives.Clear();
            if (fireevent && (this.SelectionChanged != null)) {
                this.SelectionChanged(this, EventArgs.Empty);
            }
            base.Invalidate();
        }
        public void ClearSelections() {
            this.ClearSelections(true);
        }
        /// <summary>
        /// Raises SelectionChanged twice, once from ClearSelections and once after adding the
        /// visible layers' primitives; primitives on hidden layers are not selected.
        /// </summary>
        public void SelectAllVisibleGeometry() {
            this.ClearSelections();
            foreach (GOBLayer layer in this.GOBFile.Layers) {
                if (layer.Visible) {
                    foreach (GOBPrimitive primitive in layer.Primitives) {
                        primitive.Selected = true;
                        this.SelectedPrimitives.Add(primitive);
                    }
                }
            }
            if (this.SelectionChanged != null) {
                this.SelectionChanged(this, EventArgs.Empty);
            }
            base.Invalidate();
        }
        public void SelectGeometry(GOBPrimitive prim) {
            // The type check is exact, so a parent whose type derives from GOBLayer skips the
            // visibility prompt. Cancelling the prompt leaves the current selection untouched.
            if (((prim.Parent != null) && prim.Parent.GetType().Equals(typeof(GOBLayer))) && !((GOBLayer) prim.Parent).Visible) {
                if (ThisApplication.MsgBox("The parent layer is not visible.\r\nWould you like to make it visible?", MessageBoxButtons.OKCancel) != DialogResult.OK) {
                    return;
                }
                ((GOBLayer) prim.Parent).Visible = true;
            }
            this.ClearSelections();
            // Passing a layer itself clears the selection and selects nothing, though
            // SelectionChanged still fires.
            if (!prim.GetType().Equals(typeof(GOBLayer))) {
                prim.Selected = true;
                this.SelectedPrimitives.Add(prim);
            }
            if (this.SelectionChanged != null) {
                this.SelectionChanged(this, EventArgs.Empty);
            }
            base.Invalidate();
        }
        public event EventHandler SelectionChanged;
        public void OnSelectionChanged() {
            if (this.SelectionChanged != null) {
                this.SelectionChanged(this, EventArgs.Empty);
            }
            base.Invalidate();
        }
        /// <summary>
        /// Exposes m_zoom alone; the file's Scale is not included.
        /// </summary>
        public float TransformScale {
            get {
                return this.m_zoom;
            }
            set {
                this.m_zoom = value;
            }
        }
        /// <summary>
        /// Exceptions are swallowed, so settings copied before a failure stay applied and the rest
        /// keep their current values.
        /// </summary>
        public void ReadAppConfig() {
            try {
                this.BackColor = GOBConfig.Defaults.XmlGeometryView_BackgroundColor.ToColor();
                this.AntiAlias = GOBConfig.Defaults.AntiAlias;
                this.ViewAxis = GOBConfig.Defaults.ViewAxis;
                this.RotationMode = GOBConfig.Defaults.RotationMode;
            } catch {
            }
        }
        private void mnuTestSerialiseLayers_Click(object sender, EventArgs e) {
            XmlSerializer serializer = new XmlSerializer(typeof(GOBLayerList));
            // Writes the current file's layer list as XML to a fixed path; only the Test context
            // menu reaches this.
            using (TextWriter writer = new StreamWriter(@"S:\cambam\layers.xml")) {
                serializer.Serialize(writer, this.m_GOBFile.Layers);
                writer.Close();
            }
        }
        public void ZoomToActualSize() {
            this.ResetTranslations();
        }
        public void ZoomToFit() {
            if (this.m_GOBFile != null) {
                PointF min = PointF.Empty;
                PointF max = PointF.Empty;
                this.m_GOBFile.GetExtents(ref min, ref max);
                // Extents containing NaN are treated as no geometry and leave the view alone.
                if (!float.IsNaN(min.X) && !float.IsNaN(min.Y) && (!float.IsNaN(max.X) && !float.IsNaN(min.X))) {
                    float dx = max.X - min.X;
                    float dy = max.Y - min.Y;
                    // A zero width or height, such as a single horizontal line, leaves zoom and
                    // position unchanged.
                    if ((dx != 0f) && (dy != 0f)) {
                        using (Graphics.FromHwnd(base.Handle)) {
                            // Fits the tighter dimension with a 10% margin: client 500×400 and
                            // extents 100×50 give min(5, 8) = 5, then a zoom of 4.5.
                            float scaleX = base.ClientRectangle.Width / dx;
                            float scaleY = base.ClientRectangle.Height / dy;
                            this.m_zoom = Math.Min(scaleX, scaleY);
                            this.m_zoom *= 0.9f;
                        }
                        // dx and dy are reused for the centre of the extents. Its negation divided
                        // by the file's Scale goes into entries 12 and 13 of XFormMatrix and entry
                        // 14 is zeroed, so extents (0,0)–(100,50) with Scale 1 give -50 and -25.
                        // Nothing here invalidates, so callers repaint.
                        dx = (max.X + min.X) / 2f;
                        dy = (max.Y + min.Y) / 2f;
                        this.XFormMatrix.m[12] = -dx / this.m_GOBFile.Scale;
                        this.XFormMatrix.m[13] = -dy / this.m_GOBFile.Scale;
                        this.XFormMatrix.m[14] = 0f;
                    }
                }
            }
        }
        protected void PaintAxis(Graphics g) {
            PointF[] points = this._axis.ToPointFArrayXY(this.XFormMatrix);
            // Axis brightness as a percentage: full 255 with nothing selected, otherwise
            // SelectFade, so 30 gives 255*30/100 = 76 in integer division.
            int fade = 100;
            if (this.SelectedPrimitives.Count > 0) {
                fade = GOBConfig.Defaults.SelectFade;
            }
            // A pen width of 0 draws one pixel wide whatever the Graphics transform's scale.
            using (Pen pen = new Pen(Color.FromArgb((255 * fade) / 100, 0, 0), 0f)) {
                g.DrawLine(pen, points[0], points[1]);
            }
            using (Pen pen2 = new Pen(Color.FromArgb(0, (255 * fade) / 100, 0), 0f)) {
                g.DrawLine(pen2, points[2], points[3]);
            }
            using (Pen pen3 = new Pen(Color.FromArgb(0, 0, (255 * fade) / 100), 0f)) {
                g.DrawLine(pen3, points[4], points[5]);
            }
        }
        protected override void OnPaint(PaintEventArgs e) {
            Graphics graphics;
            // The back buffer is created lazily at the current client size; OnSizeChanged drops it
            // so the next paint builds one that fits.
            if (((this._backBuffer == null) && this.ManualDoubleBuffer)) {
                this._backBuffer = new Bitmap(base.ClientSize.Width, base.ClientSize.Height);
            }
            if (this.ManualDoubleBuffer) {
                graphics = Graphics.FromImage(this._backBuffer);
            } else {
                graphics = e.Graphics;
            }
            // Only the invalidated area is clipped and filled here, because OnPaintBackground does
            // nothing.
            graphics.SetClip(e.ClipRectangle);
            using (SolidBrush brush = new SolidBrush(this.BackColor)) {
                graphics.FillRectangle(brush, e.ClipRectangle);
            }
            this.DoPaint(graphics, 1f);
            graphics.Flush(FlushIntention.Flush);
            if (this.ManualDoubleBuffer) {
                graphics.Dispose();
                e.Graphics.DrawImageUnscaled(this._backBuffer, 0, 0);
            }
        }
        protected void DoPaint(Graphics g, float scale) {
            if (this.AntiAlias) {
                g.SmoothingMode = SmoothingMode.AntiAlias;
            } else {
                g.SmoothingMode = SmoothingMode.HighSpeed;
            }
            // Maps world coordinates to pixels. X is scaled by zoom times the file's Scale times
            // scale, Y by the negative of that so world Y points up, and the origin moves to
            // m_offset. scale is 1 on screen and larger when RenderToBitmap enlarges the output.
            g.Transform = new Matrix((this.m_zoom * this.m_GOBFile.Scale) * scale, 0f, 0f, (-this.m_zoom * this.m_GOBFile.Scale) * scale, this.m_offset.X * scale, this.m_offset.Y * scale);
            if (this.ViewAxis) {
                this.PaintAxis(g);
            }
            this.m_GOBFile.Paint(this, g);
        }
        /// <summary>
        /// A zero-size client returns false before the size ratios would use a zero divisor. The
        /// output uses the larger ratio, so client 400×300 and output 800×900 give max(2, 3) = 3,
        /// scaling the on-screen view rather than refitting it. Failures are logged, not shown, and
        /// return false.
        /// </summary>
        public bool RenderToBitmap(string filename, int cx, int cy) {
            Bitmap image;
            try {
                Rectangle clientRectangle = base.ClientRectangle;
                if ((clientRectangle.Width == 0) || (clientRectangle.Height == 0)) {
                    return false;
                }
                using (image = new Bitmap(cx, cy))
                using (Graphics graphics = Graphics.FromImage(image))
                using (SolidBrush brush = new SolidBrush(this.BackColor)) {
                    graphics.FillRectangle(brush, 0, 0, cx, cy);
                    float scale = Math.Max(((float) cx) / clientRectangle.Width, ((float) cy) / clientRectangle.Height);
                    this.DoPaint(graphics, scale);
                    image.Save(filename);
                }
            } catch (Exception exception) {
                ThisApplication.AddLogMessage(exception.Message);
                return false;
            }
            return true;
        }
        public bool RenderToBitmap(string filename) {
            return this.RenderToBitmap(filename, base.ClientSize.Width, base.ClientSize.Height);
        }
        /// <summary>
        /// Left empty so no separate background erase happens before OnPaint, which fills the area
        /// itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent) {
        }
        protected override void OnSizeChanged(EventArgs e) {
            if (this.ManualDoubleBuffer && (this._backBuffer != null)) {
                this._backBuffer.Dispose();
                this._backBuffer = null;
            }
            base.OnSizeChanged(e);
        }
        public GOBFile GOBFile {
            get {
                return this.m_GOBFile;
            }
            // Subscribes to the new file's DocumentModified and clears the selection; the value
            // must be non-null because the handler is attached straight away.
            set {
                this.m_GOBFile = value;
                this.m_GOBFile.DocumentModified += new EventHandler(this.m_GOBFile_DocumentModified);
                this.ClearSelections();
            }
        }
        /// <summary>
        /// Runs whenever the file reports a change: the selection is cleared and the tree is handed
        /// the same file again, so GOBTree has to be set before any change occurs.
        /// </summary>
        private void m_GOBFile_DocumentModified(object sender, EventArgs e) {
            this.ClearSelections();
            this.GOBTree.GOBFile = this.GOBFile;
        }
        /// <summary>
        /// A double-click with ALT held or the middle button down resets the view and fits the
        /// geometry. The Invalidate is needed because neither call repaints on its own.
        /// </summary>
        private void GeometryView_DoubleClick(object sender, EventArgs e) {
            if (((GetKeyState(Keys.Menu) >> 16) != 0) || ((Control.MouseButtons & MouseButtons.Middle) == MouseButtons.Middle)) {
                this.ResetTranslations();
                this.ZoomToFit();
                base.Invalidate();
            }
        }
    }
}
