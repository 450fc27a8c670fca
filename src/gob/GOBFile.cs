/*
 * Holds a drawing document as named layers of primitives, together with machining options and
 * machine operations, and lets it be drawn, hit-tested, saved and reopened. Geometry comes in two
 * ways: ReadFile(string) parses one primitive per text line into the active layer, and Open
 * deserializes a whole XML document into a temporary object whose contents Copy moves here. Edits
 * call OnModified, which raises DocumentModified unless SuspendEvents is set and marks the
 * document modified; Save, Open and NewFile clear that flag, and CheckModified asks before unsaved
 * work is discarded. An id table numbers primitives separately from the layers. GCodeGOBFile
 * instead reads a G-code program and rebuilds its moves as lines and arcs on three fixed layers.
 */
using Geom;
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;
using CAM;

namespace gob
{
        /// <summary>
        /// XmlInclude lets the serializer write and read a GCodeGOBFile through this root type.
        /// </summary>
        [XmlRoot("GOBFile")]
        [XmlInclude(typeof(gob.GCodeGOBFile))]
    public class GOBFile:IDataEdit
    {
        protected string _Name;
        [XmlAttribute("Name")]
        public string Name 
        {
            get  { return _Name;}
            set {_Name = value;}
        } 

        [XmlArray("layers"),
        XmlArrayItem("layer", typeof(GOBLayer))]
        [Browsable(false)]
        public GOBLayerList Layers;

            /// <summary>
            /// Saved as an ordinary element; its ShowToolpaths and ToolpathVisiblility settings
            /// decide in Paint which machine operations are drawn.
            /// </summary>
            public  MachiningOptions MachiningOptions;           

            [XmlArray("machineops"), 
            XmlArrayItem("mop", typeof(MachineOp)),
            Browsable(false)]
            public MachineOps MachineOps;
        /// <summary>
        /// Layer that Add puts new primitives into; it is saved only by name, through
        /// ActiveLayerName.
        /// </summary>
        protected GOBLayer _Activelayer;

        /// <summary>
        /// Factor from document units to mm, applied to extents and used to convert screen
        /// tolerances; the Scale setter maps 0 to 1 so a zero entered there does not reach the
        /// divisions in Paint and GetPrimitiveAtPoint.
        /// </summary>
        protected float _scale;
        [DefaultValue(1.0f),XmlAttribute("Scale"), 
        Description("Scale document units to mm.  For example, use 25.4 if units are inches.")]
        public float Scale 
        { get { return _scale;} set {_scale = (value==0f)?1f:value;}}

        /// <summary>
        /// Path used by Save; null means the document has no file yet, so Save falls back to
        /// SaveAs.
        /// </summary>
        [XmlIgnore]
        public string m_Filename;

        /// <summary>
        /// The index, layer list and operations list must exist before ClearAll, which clears them;
        /// Modified is reset at the end because ClearAll sets it.
        /// </summary>
        public GOBFile()
        {
            _scale = GOBConfig.Defaults.DocScale;
            Layers = new GOBLayerList(this);
            MachiningOptions = new MachiningOptions();
            MachineOps = new MachineOps();
            _MaxID = 0;
            _PrimitiveIndex = new System.Collections.Hashtable();
            ClearAll();
            m_Filename = null;
            Name = "Untitled";
            Modified = false;
        }



		/// <summary>
		/// Imports a text file through ReadTextStream; all parse errors collected in the builder
		/// are logged as one message. In the base ReadTextStream, NewFile clears m_Filename, so a
		/// later Save asks for a path.
		/// </summary>
		public virtual void ReadFile(string filename)
		{
			using(StreamReader sr = new StreamReader(filename))
			{
                StringBuilder sb = new StringBuilder();
				ReadTextStream(sr, sb);
                if (sb.Length > 0)
                    ThisApplication.AddLogMessage(sb.ToString());
			}
            // The name is the file name without its folder, e.g. part.gob, and OnModified marks
            // the import as unsaved.
            Name = new FileInfo(filename).Name;
            OnModified();
		}

        /// <summary>
        /// Read in the gob file from a stream. Error messages are appended to errs.
        /// </summary>
		public virtual void ReadTextStream(System.IO.TextReader tr, StringBuilder errs)
		{
			string line;
    
			long linecount = 0;
            int n;
			// NewFile asks about unsaved changes and starts a fresh document whose active layer is
			// Default; if the user cancels, nothing is read.
			if (!NewFile()) return;
			while((line =tr.ReadLine())!=null)
			{
				linecount++;
				// Everything from // onward is dropped, so a line holding only // text becomes
				// blank after trimming and is skipped.
				n = line.IndexOf("//");
				if(n!=-1)
				{
					line = line.Substring(0,n);
				}
				line = line.Trim();
				if(line.Length==0)
					continue; // continue looping if line is empty
				
				// linecount is passed so ParseString can tie messages in errs to the source line;
				// a null result is ignored.
				GOBPrimitive gp = GOBPrimitive.ParseString(line, errs, linecount);
                if(gp!=null)
                {
                    // This is an exact type check: a parsed layer changes which layer the
                    // following lines go into rather than being added as a primitive.
                    if(gp.GetType().Equals(typeof(GOBLayer)))
                    {                      
                        // A repeated layer line switches back to the existing layer.
                        if(!HasLayer(((GOBLayer)gp).Name))
                            this.Layers.Add((GOBLayer)gp);
                        SetActiveLayer(((GOBLayer)gp).Name);
                    }
                    else
                    {
                        // Any other primitive goes into the active layer, which stays Default
                        // until a layer line appears.
                        Add(gp);
                    }
                }
			}
		}

        /// <summary>
        /// Takes over the other document's layer list, options, operations, active layer, scale and
        /// filename by assignment. It then points each layer's Parent at this document. The id
        /// index and the event handlers of this document are left untouched.
        /// </summary>
        public void Copy(gob.GOBFile gf)
        {
            this.Name = gf.Name;
            this.Layers = gf.Layers;
            this.MachiningOptions = gf.MachiningOptions;
            this.MachineOps = gf.MachineOps;
            this.ActiveLayer = gf._Activelayer;
            this._scale = gf._scale;
            this.m_Filename = gf.m_Filename;
            foreach(GOBLayer gl in this.Layers)
                gl.Parent = this;
        }

        /// <summary>
        /// Draws in three passes so that later ones sit on top: machine operations when toolpaths
        /// are shown, then unselected primitives of visible layers, then selected primitives.
        /// </summary>
        public virtual void Paint(GeometryView gv, System.Drawing.Graphics g)
        {
            int fade = GOBConfig.Defaults.SelectFade;
            float threshold = GOBConfig.Defaults.SelectBrightnessThreshold;
            if (this.MachiningOptions.ShowToolpaths)
            {
                using (Pen penD3 = new Pen(Color.FromArgb(50, 50, 255), 0F))
                using (Pen penMove = new Pen(Color.FromArgb(0, 128, 50), 0F))
                    foreach (MachineOp s in this.MachineOps)
                    {
                        // When ToolpathVisiblility is not All, only the operation currently in the
                        // property panel is drawn; the last argument tells each operation whether
                        // it is that one.
                        if (MachiningOptions.ToolpathVisiblility == ToolpathShowOptions.All || ThisApplication.ObjectProperties.SelectedObject == s)
                            s.Paint(gv, g, penMove, penD3, (ThisApplication.ObjectProperties.SelectedObject == s));
                    }
            }


            foreach (GOBLayer gl in this.Layers)
            {
                if (gl.Visible)
                {
                    Color c = gl.Color;
                    // Example of the dimming below: with fade 50, a layer colour of (200,100,0) is
                    // drawn as (100,50,0).
                    if(gv.SelectedPrimitives.Count > 0)
                    {
                        // While anything is selected, unselected layers are dimmed to fade percent,
                        // and very dark results get a fixed grey so they stay visible.
                        c = Color.FromArgb(c.R*fade/100, c.G*fade/100, c.B*fade/100);
                        if(c.GetBrightness()<threshold)
                            c = Color.FromArgb(40,40,40);

                    }
                    // The layer pen width is in document units; selected primitives are skipped
                    // here and drawn in the last pass.
                    using (Pen p = new Pen(c, gl.PenWidth))
                        foreach (GOBPrimitive gp in gl.Primitives)
                            if (!gp.Selected)
                                gp.Paint(gv, g, p);
                }
            }
            if (gv.SelectedPrimitives.Count > 0)
            {
                foreach (GOBLayer gl in this.Layers)
                    if (gl.Visible)
                    {
                        // Selected primitives use the configured selection colour and a width of
                        // at least 2/(scale × view scale), unless the layer pen is wider; e.g.
                        // scale 1 and view scale 4 give 0.5.
                        using (Pen p = new Pen(GOBConfig.Defaults.XmlSelectColor.ToColor(),
                            Math.Max(2.0F / (this._scale * gv.TransformScale), gl.PenWidth)))
                            foreach (GOBPrimitive gp in gl.Primitives)
                                if (gp.Selected)
                                    gp.Paint(gv, g, p);
                    }
            }
        }

        /// <summary>
        /// _MaxID is the last number AddPrimitive handed out, and _PrimitiveIndex maps ids to
        /// primitives for FindPrimitive; ClearAll resets both, so numbering restarts at 1.
        /// </summary>
        protected int _MaxID;
        protected System.Collections.Hashtable _PrimitiveIndex;
        /// <summary>
        /// Leaves no layers at all; callers such as NewFile and ExtractGcodeGeometry add layers
        /// afterwards.
        /// </summary>
        public  void ClearAll()
        {
            this.Layers.Clear();
            _MaxID = 0;
            _PrimitiveIndex.Clear();
            this.MachineOps.Clear();
            OnModified();
        }

        /// <summary>
        /// A duplicate name throws; a layer created while no layer is active becomes the active
        /// one.
        /// </summary>
        public GOBLayer CreateLayer(string layername)
        {
            if (this.HasLayer(layername))
            {
                throw new Exception(string.Format("Layer - \"{0}\" already exisits!", layername));
            }
            var newlayer = new GOBLayer(layername);
            this.Layers.Add(newlayer);
            if(_Activelayer == null)
                _Activelayer = newlayer;
            OnModified();
            return newlayer;
        }

        public bool HasLayer(string layername)
        {
            return Layers.ContainsKey(layername);
        }
        
        [XmlIgnore, Browsable(false)]
        public GOBLayer ActiveLayer 
        { get  {return _Activelayer;}
            set { _Activelayer = value; }
        }
        /// <summary>
        /// The active layer is saved as this name; on load the setter goes through SetActiveLayer,
        /// which throws if no layer with that name is present.
        /// </summary>
        [XmlElement("ActiveLayer")]
        public string ActiveLayerName 
        { 
            get  {return ActiveLayer.Name;}
            set {this.SetActiveLayer( value ); }
        }

        public void SetActiveLayer(string name)
        {
            if (this.HasLayer(name))
                _Activelayer = Layers[name];
            else
                throw new Exception(string.Format("Layer - \"{0}\" not found!", name));
        }


        /// <summary>
        /// Appends to the active layer's primitive list, so an active layer must be set first.
        /// </summary>
        public void Add(GOBPrimitive prim)
        {
            _Activelayer.Primitives.Add(prim);
            OnModified();
        }

        /// <summary>
        /// Both outputs start as NaN. The first primitive's box is taken whole, and so is each
        /// following box while any bound is still NaN; after that, boxes are merged by min and max.
        /// With no visible primitive the result stays NaN. The bounds are finally multiplied by
        /// _scale, e.g. a maximum of (2,1) with scale 25.4 becomes (50.8,25.4).
        /// </summary>
        public  void GetExtents(ref PointF min, ref PointF max)
        {
            PointF pmin = new PointF(float.NaN, float.NaN),
                pmax = new PointF(float.NaN, float.NaN);
            min = pmin;
            max = pmax;
            bool isfirst = true;

            foreach (object obj in this.Layers)
            {
                GOBLayer gl = (GOBLayer)obj;
                if (gl.Visible)
                    for (int i = 0; i < gl.Primitives.Count; i++)
                    {
                        gl.Primitives[i].GetExtents(ref pmin, ref pmax);
                        if (isfirst || float.IsNaN(min.X) || float.IsNaN(max.X) || float.IsNaN(min.Y) || float.IsNaN(max.Y))
                        {
                            min = pmin;
                            max = pmax;
                            isfirst = false;
                        }
                        else
                        {
                            max.X = Math.Max(max.X, pmax.X);
                            max.Y = Math.Max(max.Y, pmax.Y);
                            min.X = Math.Min(min.X, pmin.X);
                            min.Y = Math.Min(min.Y, pmin.Y);
                        }
                    }
            }
            min.X *= _scale; min.Y *= _scale;
            max.X *= _scale; max.Y *= _scale;
        }

        /// <summary>
        /// Gets the primitve at a point.  x,y are in screen coords.  Does a transformation back into primitive units and finds the intersection.
        /// </summary>
        public GOBPrimitive GetPrimitiveAtPoint(int x, int y, GeometryView gv)
        {
            // The screen point is converted to document space before any primitive is tested.
            PointF p = gv.TransformFromScreen(new PointF(x, y));
            Geom.Point2F sp = new Point2F(p.X, p.Y);
            foreach (GOBLayer gl in this.Layers)
            {
                if (gl.Visible)
                {
                    // The tolerance is 3 divided by the view's TransformScale or half the pen
                    // width, whichever is larger, then divided by _scale. For example, view scale
                    // 2 and pen 1 give max(1.5, 0.5) = 1.5, which is about 0.059 with scale 25.4.
                    // The first hit in layer order is returned.
                    float f = Math.Max(3.0F / gv.TransformScale, gl.PenWidth / 2.0F);
                    f /= this._scale;

                    foreach (GOBPrimitive gp in gl.Primitives)
                    {
                        if (gp.PointIntersect(sp, gv, f))
                            return gp;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The corners may arrive in any order, because the rectangle is built from their minimum
        /// and span after conversion; WithinRect decides which primitives of visible layers are
        /// collected.
        /// </summary>
        public GOBPrimitive[] GetPrimitivesWithRectangle(PointF p1, PointF p2, GeometryView gv)
        {
            p1 = gv.TransformFromScreen(p1);
            p2 = gv.TransformFromScreen(p2);
            RectangleF rf = new RectangleF(Math.Min(p1.X,p2.X), Math.Min(p1.Y,p2.Y),Math.Abs(p1.X - p2.X), Math.Abs(p1.Y - p2.Y));

            ArrayList arr = new ArrayList();
            foreach (GOBLayer gl in this.Layers)
                if (gl.Visible)
                    foreach (GOBPrimitive gp in gl.Primitives)
                        if (gp.WithinRect(rf, gv))
                            arr.Add(gp);
            return (GOBPrimitive[])arr.ToArray(typeof(GOBPrimitive));
        }

        #region IDataEdit Members

        [Browsable(false)]
        public virtual string OpenFileFilter
        { get { return "GOB Files (*.gob)|*.gob"; } }
        [Browsable(false)]
        public virtual string DefaultExtension
        { get { return ".gob"; } }

        /// <summary>
        /// Saves through Save, which asks for a path when the document has no file yet.
        /// </summary>
        public bool Update()
        {
            return this.Save();
        }

        public bool HasChanges()
        {
            return Modified;
        }

        public string Caption
        {
            get { return this.Name; }
        }

        public bool AutoSave
        {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// Returns true when the caller may discard the current contents: nothing changed, the user
        /// chose No, or the user chose Yes and the save worked. Cancel or a failed save returns
        /// false.
        /// </summary>
        public virtual bool CheckModified()
        {
            if (!((IDataEdit)this).HasChanges()) return true;
            DialogResult dr = System.Windows.Forms.MessageBox.Show(ThisApplication.TopWindow,
                String.Format("Save changes to '{0}'?",
                    ((IDataEdit)this).Caption), "Text Modified",
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            switch (dr)
            {
                case DialogResult.Cancel:
                    return false;
                case DialogResult.Yes:
                    return ((IDataEdit)this).Update();
            }
            return true;
        }

        public virtual bool Save()
        {
            if (m_Filename != null)
                return this.Save(m_Filename);
            else
                return this.SaveAs();
        }

        /// <summary>
        /// Suggests the current path, or the document name when unsaved, with .gob appended if
        /// missing, e.g. Untitled becomes Untitled.gob; cancelling the dialog returns false.
        /// </summary>
        public virtual bool SaveAs()
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            if (m_Filename == null)
                saveFileDialog1.FileName = this.Name;
            else
                saveFileDialog1.FileName = m_Filename;
            if (!saveFileDialog1.FileName.EndsWith(this.DefaultExtension))
                saveFileDialog1.FileName += this.DefaultExtension;
            saveFileDialog1.Title = "Save File";
            saveFileDialog1.Filter = OpenFileFilter;
            saveFileDialog1.DefaultExt = DefaultExtension;
            if (saveFileDialog1.ShowDialog() != System.Windows.Forms.DialogResult.OK) return false;
            return this.Save(saveFileDialog1.FileName);
        }

        /// <summary>
        /// The path is stored before writing, so it is kept even if WriteFile fails; Modified is
        /// cleared only on success.
        /// </summary>
        public virtual bool Save(string filename)
        {
            m_Filename = filename;
            if (!WriteFile())
                return false;
            Modified = false;
            return true;
        }

        /// <summary>
        /// OnModified tells listeners the contents were replaced, and the flag is then cleared
        /// because a new empty document has nothing to save.
        /// </summary>
        public virtual bool NewFile()
        {
            if (!CheckModified()) return false;
            ClearAll();
            _Activelayer = new GOBLayer("Default");
            Layers.Add(_Activelayer);
            m_Filename = null;
            Name = "Untitled";
            this.Scale = GOBConfig.Defaults.DocScale;
            OnModified();
            this.Modified = false;
            return true;
        }

        public virtual bool Open()
        {
            if (!CheckModified()) return false;
            System.Windows.Forms.OpenFileDialog dialog1 = new System.Windows.Forms.OpenFileDialog();
            dialog1.Filter = OpenFileFilter;
            dialog1.DefaultExt = DefaultExtension;
            if (dialog1.ShowDialog() != System.Windows.Forms.DialogResult.OK) return false;
            // the question was answered above, so Open(filename) does not ask it again
            Modified = false;
            return this.Open(dialog1.FileName);
        }

        /// <summary>
        /// Environment variables in the path are expanded, e.g. %TEMP%\a.gob. The document is
        /// cleared before reading, so after a read error it stays empty and false is returned.
        /// </summary>
        public virtual bool Open(string filename)
        {
            if (!CheckModified()) return false;
            ClearAll();
            m_Filename = System.Environment.ExpandEnvironmentVariables(filename);
            if (!ReadFile()) return false;
            Modified = false;
            return true;
        }

        /// <summary>
        /// Suspend events during long operations.
        /// </summary>
        [XmlIgnore]
        public bool SuspendEvents = false;
        /// <summary>
        /// Set by OnModified and tested by HasChanges and CheckModified; like SuspendEvents, it is
        /// not serialized.
        /// </summary>
        [XmlIgnore]
        public bool Modified = false;

        /// <summary>
        /// Deserializes into a separate GOBFile and moves its contents in with Copy; the filename
        /// is set on that object first because Copy overwrites m_Filename from it. DTD processing
        /// is prohibited and no resolver is set, so no external entities or documents are fetched.
        /// Events stay suspended until finally, one OnModified follows a successful read, and
        /// errors are shown in a message box and return false.
        /// </summary>
        protected virtual bool ReadFile()
        {
            try
            {
                SuspendEvents = true;
                System.IO.TextReader reader = null;
                Layers.Clear();
                System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(GOBFile));
                using (reader = new System.IO.StreamReader(m_Filename))
                using (System.Xml.XmlTextReader xmlReader = new System.Xml.XmlTextReader(reader))
                {
                    xmlReader.WhitespaceHandling = System.Xml.WhitespaceHandling.Significant;
                    xmlReader.Normalization = true;
                    xmlReader.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                    xmlReader.XmlResolver = null;
                    GOBFile m = (GOBFile)s.Deserialize(xmlReader);
                    m.m_Filename = m_Filename;
                    this.Copy(m);

                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ThisApplication.TopWindow, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            finally { SuspendEvents = false; }
            OnModified();
            return true;
        }

        /// <summary>
        /// Writes the public fields and properties not marked XmlIgnore, so the filename, the
        /// flags, the ActiveLayer reference and GCodeGOBFile's GCode are left out. An error is
        /// shown and returns false, which keeps Save from clearing Modified.
        /// </summary>
        protected virtual bool WriteFile()
        {
            try
            {
                System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(GOBFile));
                using (System.IO.TextWriter writer = new System.IO.StreamWriter(m_Filename))
                {
                    s.Serialize(writer, this);
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ThisApplication.TopWindow, ex.Message,
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            return true;
        } 

        /// <summary>
        /// An ID of 0 means unassigned, and _MaxID is advanced past any id already taken; e.g. with
        /// _MaxID 2 and id 3 in use, the primitive gets 4. A non-zero id is kept, but one already
        /// in the index throws. Explicit ids do not move _MaxID, which is why the loop must skip
        /// numbers that are taken.
        /// </summary>
        public void AddPrimitive(gob.GOBPrimitive prim)
        {
            if (prim.ID == 0)
            {
                int n;
                do
                {
                    n = ++_MaxID ;                    
                }
                while (_PrimitiveIndex.ContainsKey(n));
                prim.ID = n;
            }
            else
            {
                if (_PrimitiveIndex.ContainsKey (prim.ID))
                    throw new Exception ("Duplicate primitive id!");
            }
            this._PrimitiveIndex.Add(prim.ID, prim);
            OnModified();
        }

        /// <summary>
        /// Detaches the primitive only when its parent is exactly a GOBLayer, then drops its id
        /// from the index if present; for a primitive not in the document, only OnModified runs.
        /// </summary>
        public void RemovePrimitive(gob.GOBPrimitive prim)
        {
            if (prim.Parent != null && prim.Parent.GetType().Equals(typeof(GOBLayer)))
            {
                ((GOBLayer)prim.Parent).Primitives.Remove(prim);
                prim.Parent = null;
            }
            if (this._PrimitiveIndex.ContainsKey(prim.ID))
                this._PrimitiveIndex.Remove(prim.ID);
            OnModified();
        }
        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public gob.GOBPrimitive FindPrimitive(int ID)
        {
            if (this._PrimitiveIndex.ContainsKey(ID))
                return (GOBPrimitive)this._PrimitiveIndex[ID];
            else
                return null;
        }
        #region Event handlers

        /// <summary>
        /// Occurs when the document is altered.
        /// </summary>
        [field: NonSerialized()]
        public event System.EventHandler DocumentModified;

        /// <summary>
        /// Modified is set even while events are suspended, so a long operation still leaves the
        /// document marked changed.
        /// </summary>
        public void OnModified()
        {
            if (DocumentModified != null && !SuspendEvents) DocumentModified(this, new System.EventArgs());
            Modified = true;
        }
        #endregion

    }

    /// <summary>
    /// GOBFile with a GCode member.
    /// </summary>
    public class GCodeGOBFile : GOBFile
    {
        /// <summary>
        /// Holds the parsed program; it is XmlIgnore, so saving keeps only the extracted geometry.
        /// </summary>
        [XmlIgnore]
        public GCodeFile GCode;

        public GCodeGOBFile()
        {
            GCode = new GCodeFile();
        }
        /// <summary>
        /// Overidden to extract the geometry from the gcode file
        /// </summary>
        public override void ReadTextStream(System.IO.TextReader tr, StringBuilder errs)
        {
            // Unlike the base version, this does not call NewFile, so no save prompt appears; the
            // whole stream is read as G-code and then converted.
            GCode.ReadTextStream(tr, errs);
            ExtractGcodeGeometry();            
        }
        /// <summary>
        /// Replays the program block by block, keeping the position in GCode's fields, which start
        /// at zero in absolute mode. Consecutive straight moves of one kind are collected into a
        /// single GOBLine, on Linear for G01 and on Rapids for any other block with axis words.
        /// Each G02 or G03 becomes a GOBArc on Arcs. finally restores events and fires one
        /// OnModified, even after an early return or a logged error.
        /// </summary>
        protected void ExtractGcodeGeometry()
        {
            this.ClearAll();
            try
            {
                this.SuspendEvents = true;
                this.CreateLayer("Linear");
                this.CreateLayer("Arcs");
                this.CreateLayer("Rapids");
                // An empty program leaves only the three empty layers.
                if (this.GCode.GCodes == null) return;
                if (this.GCode.GCodes.Length == 0) return;
                Point3FArray pts = new Point3FArray();
                bool inseq = false;
                this.GCode.X = 0;
                this.GCode.Y = 0;
                this.GCode.Z = 0;
                this.GCode.A = 0;
                this.GCode.B = 0;
                this.GCode.C = 0;
                this.GCode.I = 0;
                this.GCode.J = 0;
                this.GCode.F = 0;

                this.GCode.DistanceMode = GCodeFile.DistanceModes.Absolute;
                GcodeOpCode goc = null;
                float lastx, lasty, lastz;
                bool isaxispresent = false;
                for (int i = 0; i < this.GCode.GCodes.Length; i++)
                {
                    goc = this.GCode.GCodes[i];
                    // The previous position is needed for incremental moves, for the start of a
                    // new polyline and for the arc start.
                    lastx = this.GCode.X;
                    lasty = this.GCode.Y;
                    lastz = this.GCode.Z;
                    isaxispresent = false;
                    // G20 and G21 set the single document scale to 25.4 or 1 as the program runs,
                    // so the last one seen applies to the whole drawing.
                    if (goc.OpCode == GcodeOpCode.OpCodes.G90)
                        this.GCode.DistanceMode = GCodeFile.DistanceModes.Absolute;
                    else if (goc.OpCode == GcodeOpCode.OpCodes.G91)
                        this.GCode.DistanceMode = GCodeFile.DistanceModes.Incremental;
                    else if (goc.OpCode == GcodeOpCode.OpCodes.G20)
                    { this._scale = 25.4f;}
                    else if (goc.OpCode == GcodeOpCode.OpCodes.G21)
                    { this._scale = 1f; }
                    else
                    {
                        // in incremental mode the axis words are added to the last position
                        bool incremental = this.GCode.DistanceMode == GCodeFile.DistanceModes.Incremental;
                        for (int j = 0; j < goc.Parameter.Length; j++)
                        {
                            // D, G and H words are ignored, and A, B, C, I, J and F are stored as
                            // modal values without adding the previous position; only X, Y and Z
                            // count as motion.
                            switch (goc.Parameter[j].OpCode)
                            {
                                case GcodeOpCode.OpCodes.D:
                                case GcodeOpCode.OpCodes.G:
                                case GcodeOpCode.OpCodes.H:
                                    break;
                                case GcodeOpCode.OpCodes.X:
                                    this.GCode.X = goc.Parameter[j].Value + (incremental ? lastx : 0);
                                    isaxispresent = true;
                                    break;
                                case GcodeOpCode.OpCodes.Y:
                                    this.GCode.Y = goc.Parameter[j].Value + (incremental ? lasty : 0);
                                    isaxispresent = true;
                                    break;
                                case GcodeOpCode.OpCodes.Z:
                                    this.GCode.Z = goc.Parameter[j].Value + (incremental ? lastz : 0);
                                    isaxispresent = true;
                                    break;
                                case GcodeOpCode.OpCodes.A:
                                    this.GCode.A = goc.Parameter[j].Value;
                                    break;
                                case GcodeOpCode.OpCodes.B:
                                    this.GCode.B = goc.Parameter[j].Value;
                                    break;
                                case GcodeOpCode.OpCodes.C:
                                    this.GCode.C = goc.Parameter[j].Value;
                                    break;
                                case GcodeOpCode.OpCodes.I:
                                    this.GCode.I = goc.Parameter[j].Value;
                                    break;
                                case GcodeOpCode.OpCodes.J:
                                    this.GCode.J = goc.Parameter[j].Value;
                                    break;
                                case GcodeOpCode.OpCodes.F:
                                    this.GCode.F = goc.Parameter[j].Value;
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Blocks without X, Y or Z draw nothing, even if they set I, J or F.
                        if (isaxispresent) // if X or Y or Z
                        {
                            if (goc.OpCode == GcodeOpCode.OpCodes.G02 ||
                                goc.OpCode == GcodeOpCode.OpCodes.G03)
                            {
                                GOBPrimitive gl;
                                // A pending polyline is closed before the arc so that it keeps its
                                // own layer.
                                if (inseq)
                                {
                                    this.Add(new gob.GOBLine(pts));
                                    inseq = false;
                                    pts.Clear();
                                }
                                // Arc geometry from the current I/J centre offsets. In incremental
                                // mode I/J are taken as offsets from the previous point, otherwise
                                // as an absolute centre; fi,fj is always the start point minus the
                                // centre's negation, e.g. last (10,0), absolute I=5 J=0 gives
                                // fi=-5, fj=0, centre (5,0), radius 5.
                                float fi, fj, newcx, newcy;
                                if (this.GCode.DistanceMode == GCodeFile.DistanceModes.Incremental)
                                {
                                    fi = this.GCode.I;
                                    fj = this.GCode.J;
                                    newcx = lastx + fi;
                                    newcy = lasty + fj;
                                }
                                else
                                {
                                    fi = this.GCode.I - lastx;
                                    fj = this.GCode.J - lasty;
                                    newcx = this.GCode.I;
                                    newcy = this.GCode.J;
                                }

                                // fmag is the radius, and the two points below are unit vectors
                                // from the centre to the previous and the new position.
                                float fmag = (float)Math.Sqrt(fi*fi + fj*fj);
                                PointF pstart, pend;
                                // For G02 the two points swap roles, so the arc is always
                                // described counter-clockwise from its first angle. For example, a
                                // G03 from (10,0) to (5,5) around (5,0) gives start 0, end 90 and
                                // sweep 90, and the same move as G02 gives start 90, end 0 and
                                // sweep 270.
                                if (goc.OpCode == GcodeOpCode.OpCodes.G02)
                                {
                                    pstart = new PointF(-fi / fmag, -fj / fmag);
                                    pend = new PointF((this.GCode.X - newcx) / fmag, (this.GCode.Y - newcy) / fmag);
                                }
                                else
                                {
                                    pend = new PointF(-fi / fmag, -fj / fmag);
                                    pstart = new PointF((this.GCode.X - newcx) / fmag, (this.GCode.Y - newcy) / fmag);
                                }

                                // X is clamped to [-1,1] so rounding cannot push Acos outside its
                                // domain; the angle is mirrored to 360 minus itself when Y is
                                // negative, giving 0 to 360.
                                if (pstart.X < -1) pstart.X = -1;
                                if (pstart.X > 1) pstart.X = 1;
                                if (pend.X < -1) pend.X = -1;
                                if (pend.X > 1) pend.X = 1;
                                float fstartAngle = (float)(180.0F*Math.Acos(pend.X) / Math.PI);
                                if (pend.Y < 0) fstartAngle=360f-fstartAngle;
                                float fsweepAngle;
                                float fendAngle = (float)(180.0F * Math.Acos(pstart.X)/(Math.PI));
                                if (pstart.Y < 0) fendAngle = 360f - fendAngle;
                                fsweepAngle = fendAngle-fstartAngle;
                                if (fsweepAngle < 0) fsweepAngle += 360f;
                                // Sweeps above 359 are replaced by 360 minus the sweep, e.g. 359.5
                                // becomes 0.5.
                                if (fsweepAngle > 359f)
                                {
                                    ThisApplication.AddLogMessage("Large arc sweep angle inverted");
                                    fsweepAngle = 360f - fsweepAngle;
                                }
                                // The arc is placed at the new Z.
                                gl = new GOBArc(new Point3F(newcx, newcy, this.GCode.Z), fmag, fstartAngle, fsweepAngle);
                                SetActiveLayer("Arcs");
                                this.Add(gl);
                            }
                            else
                            {
                                if (inseq)
                                {
                                    // A move of the other kind ends the current polyline; it is
                                    // added before SetActiveLayer switches, so it lands on the
                                    // layer it was built for.
                                    if (goc.OpCode != GcodeOpCode.OpCodes.G01 && ActiveLayer.Name != "Rapids" 
                                        || goc.OpCode == GcodeOpCode.OpCodes.G01 && ActiveLayer.Name != "Linear")
                                    {
                                        this.Add(new gob.GOBLine(pts));
                                        inseq = false;
                                        pts.Clear();
                                    }
                                }
                                if (inseq == false)
                                {
                                    // A new polyline starts at the previous position; e.g. from
                                    // (0,0), G00 X1, G01 X2 and G01 X3 give a Rapids line
                                    // (0,0)-(1,0) and a Linear line (1,0)-(2,0)-(3,0).
                                    pts.Add(new Point3F(lastx, lasty, lastz));
                                    inseq = true;
                                    if (goc.OpCode == GcodeOpCode.OpCodes.G01)
                                        SetActiveLayer("Linear");
                                    else
                                        SetActiveLayer("Rapids");
                                }
                                pts.Add(new Point3F(this.GCode.X, this.GCode.Y, this.GCode.Z));
                            }
                        }
                    }
                }
                // The last open polyline is added after the loop.
                if (inseq)
                    this.Add(new gob.GOBLine(pts));
            }
            catch (Exception ex)
            {
                ThisApplication.AddLogMessage(ex.Message);
            }
            finally
            {
                this.SuspendEvents = false;
                OnModified();
            }
        }
    }
}
