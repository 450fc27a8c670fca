/*
 * Holds one machining operation: the cutting settings shown in a property grid and saved as XML
 * under "mop", the IDs of the drawing primitives it cuts, and the toolpaths made from them.
 * GenerateToolpaths(GOBFile) turns each primitive into polylines, orients each by milling and
 * spindle direction, offsets it by the cutter radius and, while CutWidth is not yet reached,
 * offsets the result again, collecting every pass in ToolPaths. GetZLayers gives the depths each
 * path is cut at, GetGCodeOrigin the point G-code is written relative to, and Paint draws the
 * paths at those depths. Methods that read _gobfile need it set first by the GOBFile constructor,
 * GenerateToolpaths(GOBFile) or Paint.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Xml.Serialization;
using gob;

namespace CAM
{
    [XmlRoot("mop")]
    public partial class MachineOp
    {
        private string _OutFile;
        private float _clearanceZ;
        private float _ZStart;
        private float _ZFinish;
        private float _ZStep;
        private float _ZFinal;
        private CutOrderingOption _CutOrdering;
        private float _CutWidth;
        private float _StepOver;
        private float _PlungeFeedrate;
        private float _CutFeedrate;
        private float _Tolerance;
        private float _CutterDiameter;
        private InsideOutside _InsideOutside;
        private MillingDirectionOptions _MillingDirection;
        private SpindleDirection _SpindleDirection;
        private GCodeOriginOption _GCodeOrigin;
        /// <summary>
        /// Left out of the XML; it is saved through the string property GCodeOriginOffSet instead,
        /// so the text Point3F's ToString writes must be readable by its Parse.
        /// </summary>
        [XmlIgnore()]
        public Geom.Point3F _GCodeOriginOffSet;
        private string _CustomMOPHeader;
        private string _CustomMOPFooter;
        /// <summary>
        /// Bounding corners of the geometry, used by GetGCodeOrigin; Undefined from the no-argument
        /// constructor until _GetGeometryExtrema fills them.
        /// </summary>
        private Geom.Point3F _GeomExtremaMin;
        private Geom.Point3F _GeomExtremaMax;

        private string _Name;

        /// <summary>
        /// IDs of the primitives this op cuts, looked up in the file by GenerateToolpaths(GOBFile);
        /// saved as a "primitive" element holding one "prim" per ID.
        /// </summary>
        private int[] _PrimitiveIds;

        [System.ComponentModel.Editor(typeof(GOBFileNameEditor),
            typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Description("Filename of the gcode file to create")]
        [System.ComponentModel.Category("Destination")]
        public string OutFile
        {
            get { return _OutFile; }
            set { _OutFile = value; }
        }

        [System.ComponentModel.Category("Cutting Depth")]
        [System.ComponentModel.Description("The Z clearance plane")]
        public float ClearanceZ
        {
            get { return _clearanceZ; }
            set { _clearanceZ = value; }
        }

        [System.ComponentModel.Category("Cutting Depth")]
        [System.ComponentModel.Description("The Z start location")]
        public float ZStart
        {
            get { return _ZStart; }
            set { _ZStart = value; }
        }

        [System.ComponentModel.Category("Cutting Depth")]
        [System.ComponentModel.Description("The final Z depth")]
        public float ZFinish
        {
            get { return _ZFinish; }
            set { _ZFinish = value; }
        }

        [System.ComponentModel.Category("Cutting Depth")]
        [System.ComponentModel.Description("Z depth per step")]
        public float ZStep
        {
            get { return _ZStep; }
            set { _ZStep = value; }
        }

        [System.ComponentModel.Category("Cutting Depth")]
        [System.ComponentModel.Description("The final Z depth step")]
        public float ZFinal
        {
            get { return _ZFinal; }
            set { _ZFinal = value; }
        }

        [System.ComponentModel.Category("Cutting Depth")]
        [System.ComponentModel.Description("Controls whether to cut to depth first or all cuts on this level first.")]
        [System.ComponentModel.DefaultValue(CutOrderingOption.LevelFirst)]
        public CutOrderingOption CutOrdering
        {
            get { return _CutOrdering; }
            set { _CutOrdering = value; }
        }

        [System.ComponentModel.Category("Step Over")]
        [System.ComponentModel.Description("The total width of the cut excluding the cutter diameter")]
        public float CutWidth
        {
            get { return _CutWidth; }
            set { _CutWidth = value; }
        }

        [System.ComponentModel.Category("Step Over")]
        [System.ComponentModel.Description("The cut is increased by this amount each step")]
        public float StepOver
        {
            get { return _StepOver; }
            set { _StepOver = value; }
        }

        [System.ComponentModel.Category("Feedrates")]
        [System.ComponentModel.Description("The feed rate to use when plunging")]
        public float PlungeFeedrate
        {
            get { return _PlungeFeedrate; }
            set { _PlungeFeedrate = value; }
        }

        [System.ComponentModel.Category("Feedrates")]
        [System.ComponentModel.Description("The feed rate to use when cutting")]
        public float CutFeedrate
        {
            get { return _CutFeedrate; }
            set { _CutFeedrate = value; }
        }

        [System.ComponentModel.DefaultValue(0.01f)]
        public float Tolerance
        {
            get { return _Tolerance; }
            set { _Tolerance = value; }
        }

        public float CutterDiameter
        {
            get { return _CutterDiameter; }
            set { _CutterDiameter = value; }
        }

        [System.ComponentModel.DefaultValue(CAM.InsideOutside.Outside)]
        public InsideOutside InsideOutside
        {
            get { return _InsideOutside; }
            set { _InsideOutside = value; }
        }

        [System.ComponentModel.DefaultValue(MillingDirectionOptions.Conventional)]
        public MillingDirectionOptions MillingDirection
        {
            get { return _MillingDirection; }
            set { _MillingDirection = value; }
        }

        [System.ComponentModel.DefaultValue(CAM.SpindleDirection.CW)]
        public SpindleDirection SpindleDirection
        {
            get { return _SpindleDirection; }
            set { _SpindleDirection = value; }
        }

        [System.ComponentModel.DefaultValue(GCodeOriginOption.DrawingOrigin)]
        public GCodeOriginOption GCodeOrigin
        {
            get { return _GCodeOrigin; }
            set { _GCodeOrigin = value; }
        }

        /// <summary>
        /// Saved as an attribute named OriginOffSet; the setter parses text such as "0,0,0" into
        /// the point field.
        /// </summary>
        [XmlAttribute("OriginOffSet")]
        [System.ComponentModel.DefaultValue("0,0,0")]
        public string GCodeOriginOffSet
        {
            get { return _GCodeOriginOffSet.ToString(); }
            set { _GCodeOriginOffSet = Geom.Point3F.Parse(value); }
        }

        [System.ComponentModel.DefaultValue("")]
        public string CustomMOPHeader
        {
            get { return _CustomMOPHeader; }
            set { _CustomMOPHeader = value; }
        }

        [System.ComponentModel.DefaultValue("")]
        public string CustomMOPFooter
        {
            get { return _CustomMOPFooter; }
            set { _CustomMOPFooter = value; }
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        [XmlArray("primitive")]
        [XmlArrayItem("prim", typeof(int))]
        [System.ComponentModel.Browsable(false)]
        public int[] PrimitiveIds
        {
            get { return _PrimitiveIds; }
            set { _PrimitiveIds = value; }
        }

        /// <summary>
        /// Not saved, so a loaded op has the empty array from the constructor until
        /// GenerateToolpaths(GOBFile) runs.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [XmlIgnore()]
        public GOBPolyLine[] ToolPaths
        {
            get { return _ToolPaths; }
            set { _ToolPaths = value; }
        }

        /// <summary>
        /// The drawing this op last worked on; set by the GOBFile constructor,
        /// GenerateToolpaths(GOBFile) and Paint, and read when offsetting paths and finding
        /// extrema.
        /// </summary>
        GOBFile _gobfile;
        GOBPolyLine[] _ToolPaths;

        /// <summary>
        /// Chains through the MachiningOptions constructor, so the op starts with the file's
        /// defaults, then records the IDs of the given primitives.
        /// </summary>
        public MachineOp(GOBFile gobfile, GOBPrimitiveList plist) : this(gobfile.MachiningOptions)
        {
            _gobfile = gobfile;

            // add all the prim ID's from the current selection to the ID array
            ArrayList array = new ArrayList();
            // Primitives whose ID is zero or less are skipped and so never get toolpaths.
            foreach (GOBPrimitive prim in plist)
                if (prim.ID > 0)
                    array.Add(prim.ID);
            _PrimitiveIds = (int[])array.ToArray(typeof(int));

            // ToolPaths stays empty until GenerateToolpaths(GOBFile) is called.
            _ToolPaths = new GOBPolyLine[0]; 
        }

        /// <summary>
        /// Rebuilds ToolPaths from scratch: refreshes the extrema, then for each stored ID in order
        /// converts the primitive to one or more polylines and appends the paths generated from
        /// each. IDs not found in the file are skipped without a message.
        /// </summary>
        public void GenerateToolpaths(GOBFile gobfile)
        {
            _gobfile = gobfile;

            _GetGeometryExtrema();

            // generate toolpaths for each
            GOBPolyLine[] paths;
            ArrayList array = new ArrayList();
            foreach (int id in PrimitiveIds)
            {
                GOBPrimitive prim = gobfile.FindPrimitive(id);
                if (prim != null)
                {
                    if (prim is GOBPolyLine)
                    {
                        paths = GenerateToolpaths((GOBPolyLine)prim);
                        array.AddRange(paths);
                    }
                    else if (prim is GOBSpline)
                    {
                        // Splines are flattened to a polyline within the op's Tolerance before
                        // offsetting.
                        paths = GenerateToolpaths(((GOBSpline)prim).ToPolyLineNew(Tolerance));
                        array.AddRange(paths);
                    }
                    else if (prim is GOBText)
                    {
                        // Text can give several polylines, each offset on its own; TextCurveSteps
                        // is read from the file's machining options, not from the op.
                        foreach(GOBPolyLine text in ((GOBText)prim).ToPolyLineArray(_gobfile.MachiningOptions.TextCurveSteps))
                        {
                            paths = GenerateToolpaths(text);
                            array.AddRange(paths);
                        }
                    }
                    else if (prim is GOBCircle)
                    {
                        paths = GenerateToolpaths(((GOBCircle)prim).ToPolyLine());
                        array.AddRange(paths);
                    }
                    else if (prim is GOBRectangle)
                    {
                        paths = GenerateToolpaths(((GOBRectangle)prim).ToPolyLine());
                        array.AddRange(paths);
                    }
                    else
                    {
                        // Other primitive types only log a warning and add no paths.
                        ThisApplication.AddLogMessage(string.Format("WARNING! Machine ops not yet supported for {0}",  prim.GetType().ToString()));
                    }
                }
            }

            // Replaces the old paths even when no primitive gave any, leaving an empty array.
            _ToolPaths = (GOBPolyLine[])array.ToArray(typeof(GOBPolyLine));
        }

        /// <summary>
        /// Orients a copy of poly for the milling side and direction, gets every offset pass from
        /// GenerateToolpathsRecrusive and returns them in reverse order, so the first pass, one
        /// cutter radius from the outline, ends up last.
        /// </summary>
        public GOBPolyLine[] GenerateToolpaths(GOBPolyLine poly)
        {
            GOBPolyLine[] paths = null;

            ArrayList array = new ArrayList();

            GOBPolyLine p = new GOBPolyLine(poly);
            // With an Unknown direction or the spindle Off the path keeps its own order.
            if (p.Direction != Geom.RotationDirection.Unknown && SpindleDirection != SpindleDirection.Off)
            {
                // Net effect: conventional milling leaves inside paths running the spindle's
                // direction and outside paths the opposite one; climb milling swaps these. For
                // example, spindle CW, conventional, outside: a path whose Direction equals CW is
                // reversed.
                if (MillingDirection == MillingDirectionOptions.Conventional)
                {
                    // Both enums are compared through their int values, so matching members of
                    // RotationDirection and SpindleDirection must share numbers.
                    if (InsideOutside == InsideOutside.Inside && (int)p.Direction != (int)SpindleDirection)
                        p.Reverse();
                    else if (InsideOutside == InsideOutside.Outside && (int)p.Direction == (int)SpindleDirection)
                        p.Reverse();
                }
                else if (MillingDirection == MillingDirectionOptions.Climb)
                {
                    if (InsideOutside == InsideOutside.Inside && (int)p.Direction == (int)SpindleDirection)
                        p.Reverse();
                    else if (InsideOutside == InsideOutside.Outside && (int)p.Direction != (int)SpindleDirection)
                        p.Reverse();
                }
            }

            paths = GenerateToolpathsRecrusive(p, 0);
            foreach (GOBPolyLine path in paths)
            {
                path.Update();
                // Logs the spindle direction once per generated path, at Info level.
                ThisApplication.AddLogMessage(LOGLEVEL.Info, this.SpindleDirection.ToString());
            }

            array.AddRange(paths);

            array.Reverse();
            
            return (GOBPolyLine[])array.ToArray(typeof(GOBPolyLine));
        }

        /// <summary>
        /// Offsets poly once, then, while CutWidth is not yet reached, offsets each resulting path
        /// again, listing each level's paths before those made from them. offset only counts the
        /// distance covered so far and decides when to stop; each pass itself is made with a
        /// stepover of 0.
        /// </summary>
        public GOBPolyLine[] GenerateToolpathsRecrusive(GOBPolyLine poly, float offset)
        {
            ArrayList array = new ArrayList();

            GOBPolyLine[] paths = GenerateToolpaths(poly, 0);
            array.AddRange(paths);

            // Stops when either width is zero or offset is within 0.0001 of CutWidth. The step is
            // capped at what is left, so offset never passes CutWidth: CutWidth 2.5 and StepOver 1
            // give offsets 0, 1, 2, 2.5, four levels of passes.
            if (CutWidth > 0 && StepOver > 0 && Math.Abs(CutWidth - offset) > 0.0001 )
            {
                float step = Math.Min(StepOver, CutWidth - offset);

                foreach (GOBPolyLine path in paths)
                {
                    path.Update();
                    paths = GenerateToolpathsRecrusive(path, offset + step);
                    array.AddRange(paths);
                }
            }

            return (GOBPolyLine[])array.ToArray(typeof(GOBPolyLine));
        }

        /// <summary>
        /// Offsets poly by the cutter radius plus stepover toward the side InsideOutside picks,
        /// splits the result where it crosses itself, keeps pieces on the correct side and not too
        /// near poly, then joins pieces within Tolerance. For example, CutterDiameter 6 and
        /// stepover 0.5 give 3.5, made -3.5 for an inside cut on a path with positive direction.
        /// </summary>
        public GOBPolyLine[] GenerateToolpaths(GOBPolyLine poly, Single stepover)
        {
            //calculate the offset - getting the cutter radius + stepover
            float offset = Math.Abs(CutterDiameter/2) + stepover;
            ArrayList array = new ArrayList();

            Int32 dir = (Int32)poly.Direction;

            //Modify the offset so its +ve when we need to move inside a closed polyline / backwards
            if (dir > 0)
            {
                if (InsideOutside == InsideOutside.Inside)
                    offset = -offset;
            }
            else if (dir < 0)
            {
                if (InsideOutside == InsideOutside.Outside)
                    offset = -offset;
            }
            else
            {
                // A direction of 0 is handled like a positive one: only inside cuts negate the
                // offset.
                if (InsideOutside == InsideOutside.Inside)
                    offset = -offset;
            }

            GOBPolyLine path = poly.CreateOffsetPolyLine(offset);

            foreach (GOBPolyLine p in path.SplitAtLoopPoints())
            {
                p.RemoveDuplicatePoints();
                // Single-point pieces are dropped, as are pieces PolyWithinRange finds within
                // offset * 0.99f of poly; the factor keeps the sign and trims the size by 1%, e.g.
                // -3.5 becomes -3.465. _gobfile must already be set here.
                if (p.Points.Count > 1 && !(poly.PolyWithinRange(p, offset * 0.99f, _gobfile)))
                {
                    // With no direction a piece is kept without a side test; otherwise outside
                    // cuts drop pieces inside poly and inside cuts drop pieces outside it.
                    if(dir == 0)
                        array.Add(p);
                    else if (InsideOutside == InsideOutside.Outside)
                    {
                        if (!(poly.PolyLineInsidePolyLine(p)))
                            array.Add(p);
                    }
                    else if(!(poly.PolyLineOutsidePolyLine(p)))
                        array.Add(p);
                }
            }       

            // Check if a line runs into itself
            GOBPolyLine[] pieces = (GOBPolyLine[])array.ToArray(typeof(GOBPolyLine));
            ArrayList temp = new ArrayList();
            // The loop ends only when JoinPolyLines returns null. After each join the entries left
            // in pieces are dropped from array and pieces is rebuilt from what remains; the final
            // pieces is appended after the joined lines.
            while (true)
            {
                GOBPolyLine joined = GOBPolyLine.JoinPolyLines(ref pieces, Tolerance);
               

                if (joined == null) break;
               
                    foreach (GOBPolyLine line in pieces)
                       array.Remove(line);
                    pieces = (GOBPolyLine[])array.ToArray(typeof(GOBPolyLine));
                    
                    temp.Add(joined);
            }
            temp.AddRange(pieces);
            
            return (GOBPolyLine[])temp.ToArray(typeof(GOBPolyLine));
        }

        /// <summary>
        /// Asks the file's machining options for the geometry extrema, passing the whole file
        /// rather than only this op's primitives, and stores them in the two cached fields;
        /// _gobfile must be set.
        /// </summary>
        void _GetGeometryExtrema()
        {
            _gobfile.MachiningOptions.GetGeometryExtrema(_gobfile, ref _GeomExtremaMin, ref _GeomExtremaMax);
        }

        /// <summary>
        /// Returns the stored offset plus, for every choice but DrawingOrigin, a point of the
        /// extrema box. With min (0,0), max (100,50) and offset (1,1,0), Center gives (51,26,0) and
        /// TopLeft (1,51,0); Z always comes from the offset alone. Extrema are computed here only
        /// while still Undefined, so a changed drawing keeps the old box until
        /// GenerateToolpaths(GOBFile) runs. A GCodeOrigin value not in the switch returns the
        /// offset unchanged.
        /// </summary>
        public Geom.Point3F GetGCodeOrigin()
        {
            // return the calculated offset with the origin position

            if (_GeomExtremaMin.IsUndefined)
                _GetGeometryExtrema();




            Geom.Point3F p = _GCodeOriginOffSet;
            switch (GCodeOrigin)
            {
                case GCodeOriginOption.DrawingOrigin:
                    return p;

                case GCodeOriginOption.BottomLeft:
                    p.X += _GeomExtremaMin.X;
                    p.Y += _GeomExtremaMin.Y;
                    return p;

                case GCodeOriginOption.CenterLeft:
                    p.X += (_GeomExtremaMin.X);
                    p.Y += (_GeomExtremaMin.Y + _GeomExtremaMax.Y)/2;
                    return p;

                case GCodeOriginOption.TopLeft:
                    p.X += (_GeomExtremaMin.X);
                    p.Y += (_GeomExtremaMax.Y);
                    return p;

                case GCodeOriginOption.TopCenter:
                    p.X += (_GeomExtremaMin.X + _GeomExtremaMax.X) / 2;
                    p.Y += (_GeomExtremaMax.Y);
                    return p;

                case GCodeOriginOption.TopRight:
                    p.X  += (_GeomExtremaMax.X);
                    p.Y  += (_GeomExtremaMax.Y);
                    return p;

                case GCodeOriginOption.CenterRight:
                    p.X += (_GeomExtremaMax.X);
                    p.Y += (_GeomExtremaMin.Y + _GeomExtremaMax.Y) / 2;
                    return p;

                case GCodeOriginOption.BottomRight:
                    p.X += (_GeomExtremaMax.X);
                    p.Y += (_GeomExtremaMin.Y);
                    return p;

                case GCodeOriginOption.BottomCenter:
                    p.X += (_GeomExtremaMin.X + _GeomExtremaMax.X) / 2;
                    p.Y += (_GeomExtremaMin.Y);
                    return p;

                case GCodeOriginOption.Center:
                    p.X += (_GeomExtremaMin.X + _GeomExtremaMax.X) / 2;
                    p.Y += (_GeomExtremaMin.Y + _GeomExtremaMax.Y) / 2;
                    return p;
            }

            return p;
        }

        /// <summary>
        /// Returns the depths to cut at, highest first, ending at ZFinish. It may rewrite the op's
        /// own settings: ZFinish above ZStart is lowered to ZStart, and a negative ZStep or ZFinal
        /// is made positive, each with a log message.
        /// </summary>
        public Single[] GetZLayers()
        {
            float z;
            // The only case that returns no layers; otherwise ZFinish is always the last entry.
            if (float.IsNaN(ZStart) || float.IsNaN(ZFinish))
                return new float[] { };

            if (ZFinish > ZStart)
            {
                ThisApplication.AddLogMessage("ZFinish > ZStart : Changing ZFinish = ZStart");
                ZFinish = ZStart;
            }

            if (ZStep < 0)
            {
                ThisApplication.AddLogMessage("Changing ZStep to be +ve");
                ZStep = -ZStep;
            }

            if (ZFinal < 0)
            {
                ThisApplication.AddLogMessage("Changing ZFinal to be +ve");
                ZFinal = -ZFinal;
            }

            ArrayList zlayers = new ArrayList();
            // ZStart itself is never a layer. Example: ZStart 0, ZFinish -5, ZStep 2, ZFinal 0.5
            // give -2 and -4 from the loop, then -4.5 and -5, four layers. With ZStep 0 the loop
            // adds nothing.
            z = Math.Max(ZStart - ZStep, ZFinish);
                for (; (z > ZFinish + ZFinal) && (ZStep > 0); z -= ZStep)
                {
                    zlayers.Add(z);
                }
            
            // The finishing layer ZFinal above ZFinish is added only when ZFinal is positive and
            // that depth lies below ZStart.
            if (ZFinish + ZFinal < ZStart && ZFinal > 0)
            {
                z = ZFinish + ZFinal;
                zlayers.Add(z);
            }

            zlayers.Add(ZFinish);

            return (Single[])zlayers.ToArray(typeof(Single));
        }

        /// <summary>
        /// Offsets from CutWidth down to 0, StepOver apart, with a shorter last gap when CutWidth
        /// is not a multiple of StepOver. CutWidth 3, StepOver 1 gives 3, 2, 1, 0; CutWidth 2.4
        /// gives count floor(2.9)+1 = 3, then 2.4 - 2 &gt; 0.0001 makes it 4: 2.4, 1.4, 0.4, 0. A
        /// zero width or step gives just 0.
        /// </summary>
        public float[] GetStepOffsets()
        {
            if (CutWidth == 0 || StepOver == 0)
                return new float[] { 0 };

            int count = (int) Math.Floor((CutWidth + 0.5f * StepOver) / StepOver) + 1;
            if ((CutWidth - (count - 1) * StepOver) > 0.0001)
                count++;

            float[] offsets = new float[count];

            float offset = CutWidth;
            for (int i = 0; i < count - 1; i++, offset -= StepOver)
                offsets[i] = offset;
            offsets[count - 1] = 0;

            return offsets;
        }

        

        /// <summary>
        /// Draws the toolpaths into g and, when selected, a cross at the G-code origin. It sets
        /// _gobfile from the view and, through GetZLayers, may change the op's Z settings.
        /// </summary>
        public void Paint(GeometryView gv, Graphics g, Pen arcpen, Pen linepen, bool selected)
        {
            _gobfile = gv.GOBFile;

            Single[] zlayers = GetZLayers();
            
            // Happens only when ZStart or ZFinish is NaN; the paths are then drawn at their own Z.
            if (zlayers.Length == 0)
            {
                // no zstep so just paint the lines
                foreach (GOBPolyLine path in ToolPaths)
                {
                    // draw previews for each offset size
                    path.Paint(gv.XFormMatrix, g, arcpen, linepen);
                }
            }
            else
            {
                foreach (Single z in zlayers)
                {
                    foreach(GOBPolyLine path in ToolPaths)
                    {
                        // Each layer draws a copy of every path with Z set to that layer, keeping
                        // X, Y, bulges and closure.
                        GOBPolyLine p = new GOBPolyLine();
                        p.Closed = path.Closed;
                        foreach(PolyLineItem item in path.Points)
                        {
                            p.Points.Add(new PolyLineItem(new Geom.Point3F(item.Point.X, item.Point.Y, z), item.Bulge));
                        }
                        p.Paint(gv.XFormMatrix, g, arcpen, linepen);
                    }
                    // Layers run highest first, so Top shows only the first one.
                    if (gv.GOBFile.MachiningOptions.ToolpathLayerShow == ToolpathLayerShowOptions.Top)
                        break;
                }
            }

            // now show the GCode origin position
            if (selected)
            {
                Geom.Point3F origin = GetGCodeOrigin();
                if (!origin.IsUndefined)
                {
                    // Pen width 2 and cross half-size 5 are divided by the file scale and the view
                    // scale, so both shrink in drawing units as either scale grows.
                    using (Pen pen = new Pen(GOBConfig.Defaults.XmlSelectColor.ToColor(), 2 / (gv.GOBFile.Scale * gv.TransformScale)))
                    {
                        origin *= gv.XFormMatrix;
                        float size = 5/gv.TransformScale/gv.GOBFile.Scale;
                        g.DrawLine(pen, origin.X - size, origin.Y - size, origin.X + size, origin.Y + size);
                        g.DrawLine(pen, origin.X - size, origin.Y + size, origin.X + size, origin.Y - size);
                    }
                }
            }
                
        }


    }
}
