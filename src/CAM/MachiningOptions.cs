/*
 * Holds the machining settings of a drawing as properties with backing fields, so they can be
 * edited in a property grid and stored with XmlSerializer. Category and Description attributes
 * group and label the properties in the grid. DefaultValue attributes mark the values the
 * constructor sets; the grid shows those as unchanged and the serializer leaves them out.
 * CopyDefaults takes most settings from one MachineOp, and GetGeometryExtrema finds the bounding
 * box of the primitives a file's machine ops use. The G-code writer reads OutFile, NumberFormat,
 * DistanceMode and the custom file header and footer from here.
 */
using System;
using System.Xml.Serialization;
using System.Drawing.Design;

using Geom;

namespace CAM
{
	/// <summary>
    ///  Defines the machining options in CamBam
	/// </summary>
	public class MachiningOptions
	{
        /// <summary>
        /// Fields without a DefaultValue attribute are not set by the constructor: numbers start at
        /// zero and _OutFile starts null.
        /// </summary>
        private bool _ShowToolpaths;
        private ToolpathShowOptions _ToolpathVisiblility;
        private ToolpathLayerShowOptions _ToolpathLayerShow;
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
		private gob.GCodeFile.DistanceModes _DistanceMode;
		private string _NumberFormat;
		private int _SplineCurveSteps;
		private int _TextCurveSteps;
		private float _Tolerance;
		private float _CutterDiameter;
		private InsideOutside _InsideOutside;
        private MillingDirectionOptions _MillingDirection;
        private SpindleDirection _SpindleDirection;
		private GCodeOriginOption _GCodeOrigin;
        /// <summary>
        /// The serializer skips this point field; the offset is saved instead through the string
        /// property GCodeOriginOffSet, as the attribute OriginOffSet.
        /// </summary>
        [XmlIgnore]
        public Point3F _GCodeOriginOffSet;
        private string _CustomMOPHeader;
        private string _CustomMOPFooter;
        private string _CustomFileHeader;
        private string _CustomFileFooter;

        /// <summary>
        /// The fields take the values their DefaultValue attributes state
        /// </summary>
        public MachiningOptions()
        {
            // Each value set here must match the DefaultValue attribute of its property. Otherwise
            // the grid and the serializer treat the starting value as a change.
            _ShowToolpaths = true;
            _ToolpathVisiblility = ToolpathShowOptions.All;
            _ToolpathLayerShow = ToolpathLayerShowOptions.Top;
            _CutOrdering = CutOrderingOption.LevelFirst;
            _DistanceMode = gob.GCodeFile.DistanceModes.Incremental;
            // '0.#####' writes up to five decimals with no trailing zeros, so 1.5 prints as 1.5
            // and 2 as 2. The writer also uses this format to decide whether two values are the
            // same, so fewer decimals make it drop more near-equal words.
            _NumberFormat = "0.#####";
            _Tolerance = 0.01f;
            _InsideOutside = InsideOutside.Outside;
            _MillingDirection = MillingDirectionOptions.Conventional;
            _SpindleDirection = SpindleDirection.CW;
            _GCodeOrigin = GCodeOriginOption.DrawingOrigin;
            _CustomMOPHeader = "";
            _CustomMOPFooter = "";
            _CustomFileHeader = "";
            // '|' separates output lines, so the default footer writes M05 and M30 on separate
            // lines.
            _CustomFileFooter = "M05|M30";
        }

		[System.ComponentModel.DefaultValue(true), System.ComponentModel.Category("Toolpath Visibility")]
		public bool ShowToolpaths
		{
			get {return _ShowToolpaths;}
			set {_ShowToolpaths = value;}
		}

        [System.ComponentModel.DefaultValue(ToolpathShowOptions.All), System.ComponentModel.Category("Toolpath Visibility")]
        public ToolpathShowOptions ToolpathVisiblility
        {
            get { return _ToolpathVisiblility; }
            set { _ToolpathVisiblility = value; }
        }

        [System.ComponentModel.DefaultValue(ToolpathLayerShowOptions.Top), System.ComponentModel.Category("Toolpath Visibility")]
        public ToolpathLayerShowOptions ToolpathLayerShow
        {
            get { return _ToolpathLayerShow; }
            set { _ToolpathLayerShow = value; }
        }

        /// <summary>
        /// The writer uses this path for a whole set of ops, and for a single op that has no path
        /// of its own.
        /// </summary>
        [System.ComponentModel.EditorAttribute(typeof(gob.GOBFileNameEditor), typeof(UITypeEditor)), System.ComponentModel.Category("Destination"), System.ComponentModel.Description("Filename of the gcode file to create")]
		public string OutFile
		{
			get {return _OutFile;}
			set {_OutFile = value;}
		}



		
		/// <summary>
		/// The Z clearance plane
		/// </summary>
        [System.ComponentModel.Description("The Z clearance plane"), System.ComponentModel.Category("Cutting Depth")]
        public float ClearanceZ
		{
			get {return _clearanceZ;}
			set {_clearanceZ = value;}
		}

		/// <summary>
		/// The Z start position
		/// </summary>
		[System.ComponentModel.Category("Cutting Depth"),System.ComponentModel.Description("The Z start location")]
        public float ZStart
		{
			get {return _ZStart;}
			set {_ZStart = value;}
		}
		/// <summary>
		/// The Z finishing position
		/// </summary>
		[System.ComponentModel.Category("Cutting Depth"),System.ComponentModel.Description("The final Z depth")]
        public float ZFinish
		{
			get {return _ZFinish;}
			set {_ZFinish = value;}
		}
		/// <summary>
		/// The amount to change grow z each step
		/// </summary>
		[System.ComponentModel.Description("Z depth per step"), System.ComponentModel.Category("Cutting Depth")]
        public float ZStep
		{
			get {return _ZStep;}
			set {_ZStep = value;}
		}

		/// <summary>
		/// The Z final step
		/// </summary>
		[System.ComponentModel.Category("Cutting Depth"), System.ComponentModel.Description("The final Z depth step")]
        public float ZFinal
		{
			get { return _ZFinal; }
			set { _ZFinal = value; }
		}
        [System.ComponentModel.Category("Cutting Depth"), System.ComponentModel.Description("Controls whether to cut to depth first or all cuts on this level first."), System.ComponentModel.DefaultValue(CutOrderingOption.LevelFirst)]
        public CutOrderingOption CutOrdering
        {
            get { return _CutOrdering; }
            set { _CutOrdering = value; }
        }
        /// <summary>
        /// The total width of the cut
        /// </summary>
        [System.ComponentModel.Category("Step Over"), System.ComponentModel.Description("The total width of the cut excluding the cutter diameter")]
        public float CutWidth
        {
            get { return _CutWidth; }
            set { _CutWidth = value; }
        }
        /// <summary>
        /// The amount to grow the cut each step
        /// </summary>
        [System.ComponentModel.Category("Step Over"), System.ComponentModel.Description("The cut is increased by this amount each step")]
        public float StepOver
        {
            get { return _StepOver; }
            set { _StepOver = value; }
        }
	
		/// <summary>
		/// The speed at which the tool should plunge
		/// </summary>
		[System.ComponentModel.Category("Feedrates"),System.ComponentModel.Description("The feed rate to use when plunging")]
        public float PlungeFeedrate
		{
			get {return _PlungeFeedrate;}
			set {_PlungeFeedrate = value;}
		}
		/// <summary>
		/// The speed at which the tool should feed when cutting
		/// </summary>
		[System.ComponentModel.Description("The feed rate to use when cutting"), System.ComponentModel.Category("Feedrates")]
        public float CutFeedrate
		{
			get {return _CutFeedrate;}
			set {_CutFeedrate = value;}
		}

    
        [System.ComponentModel.Category("Options"), System.ComponentModel.Description("NOTE:  This only affects the arc I,J coordinates.  It does not affect G90/G91 codes"),System.ComponentModel.DefaultValue(gob.GCodeFile.DistanceModes.Incremental)]
        public gob.GCodeFile.DistanceModes DistanceMode
        {
            get { return _DistanceMode; }
            set { _DistanceMode = value; }
        }

        [System.ComponentModel.Category("Options"), System.ComponentModel.Description("The number format to use when writing coordinates to the output file"),System.ComponentModel.DefaultValue("0.#####")]
        public string NumberFormat
        {
            get { return _NumberFormat; }
            set { _NumberFormat = value; }
        }

        [System.ComponentModel.Category("Options"), System.ComponentModel.Description("Higher number makes smoother curves but larger output files")]
        public int SplineCurveSteps
        {
            get { return _SplineCurveSteps; }
            set { _SplineCurveSteps = value; }
        }
        [System.ComponentModel.Category("Options"), System.ComponentModel.Description("Higher number makes smoother curves but larger output files")]
        public int TextCurveSteps
        {
            get { return _TextCurveSteps; }
            set { _TextCurveSteps = value; }
        }
        [System.ComponentModel.DefaultValue(0.01f)]
        public float Tolerance
        {
            get { return _Tolerance; }
            set { _Tolerance = value; }
        }
		/// <summary>
		/// CutterDiameter has no DefaultValue and starts at zero. The writer uses the op's own
		/// diameter to decide when a nearby start point is reached without lifting.
		/// </summary>
		public float CutterDiameter
		{
			get {return _CutterDiameter;}
			set{_CutterDiameter = value;}
		}
		[System.ComponentModel.DefaultValue(InsideOutside.Outside)]
		public InsideOutside InsideOutside
		{
			get {return _InsideOutside;}
			set {_InsideOutside = value;}
		}

		[System.ComponentModel.DefaultValue(MillingDirectionOptions.Conventional)]
		public MillingDirectionOptions MillingDirection
		{
			get {return _MillingDirection;}
			set {_MillingDirection = value;}
		}
		[System.ComponentModel.DefaultValue(SpindleDirection.CW)]
		public SpindleDirection SpindleDirection
		{
			get {return _SpindleDirection;}
			set {_SpindleDirection = value;}
		}

		[System.ComponentModel.DefaultValue(GCodeOriginOption.DrawingOrigin)]
		public GCodeOriginOption GCodeOrigin
		{
			get {return _GCodeOrigin;}
			set {_GCodeOrigin = value;}
		}
		[System.ComponentModel.DefaultValue("0,0,0"), XmlAttribute("OriginOffSet")]
		public string GCodeOriginOffSet
		{
			// The getter formats the point as text and the setter parses it back with
			// Point3F.Parse.
			get {return _GCodeOriginOffSet.ToString();}
			set {_GCodeOriginOffSet = Point3F.Parse(value);}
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
        [System.ComponentModel.DefaultValue("")]
        public string CustomFileHeader
        {
            get { return _CustomFileHeader; }
            set { _CustomFileHeader = value; }
        }
        [System.ComponentModel.DefaultValue("M05|M30")]
        public string CustomFileFooter
        {
            get { return _CustomFileFooter; }
            set { _CustomFileFooter = value; }
        }
		/// <summary>
		/// Copies most settings from an op, including OutFile and the op header and footer. The
		/// display options, DistanceMode, NumberFormat, curve steps, and file header and footer are
		/// not copied and keep their current values.
		/// </summary>
		public void CopyDefaults(MachineOp mop)
		{
			ClearanceZ = mop.ClearanceZ;
			CutFeedrate = mop.CutFeedrate;
			CutterDiameter = mop.CutterDiameter;
			GCodeOrigin = mop.GCodeOrigin;
			GCodeOriginOffSet  =mop.GCodeOriginOffSet;
			InsideOutside  = mop.InsideOutside;
			OutFile =mop.OutFile;
			PlungeFeedrate  =mop.PlungeFeedrate;
			ZFinal =mop.ZFinal ;
			ZFinish =mop.ZFinish ;
			ZStart =mop.ZStart ;
			ZStep =mop.ZStep ;
			CutWidth = mop.CutWidth;
			StepOver = mop.StepOver;
            Tolerance = mop.Tolerance;
            CutOrdering = mop.CutOrdering;
            CustomMOPHeader = mop.CustomMOPHeader;
            CustomMOPFooter = mop.CustomMOPFooter;
            MillingDirection = mop.MillingDirection;
            SpindleDirection = mop.SpindleDirection;
		}

        public void GetGeometryExtrema(gob.GOBFile gobfile, ref Point3F min, ref Point3F max)
        {
    	    // Both bounds start Undefined; if there are no ops, or no primitive is found, they are
    	    // returned Undefined.
    	    min = Point3F.Undefined;
        	max = Point3F.Undefined;
            Point3F p1 = Point3F.Undefined;
            Point3F p2 = Point3F.Undefined;

            gob.GOBPrimitive prim;
            // Primitives are looked up by id across every op. An id with no primitive is skipped,
            // and a primitive used by several ops is visited again without changing the result.
            foreach (MachineOp mop in gobfile.MachineOps)
            {
                foreach (int ind in mop.PrimitiveIds)
                {
                    prim = gobfile.FindPrimitive(ind);
                    if (prim != null)
                    {
                        // p1 and p2 are passed by ref and overwritten for each primitive.
                        prim.GetExtrema(ref p1, ref p2);
                        // The first defined extreme is taken whole; later ones widen the box axis
                        // by axis, and undefined ones are ignored. Example: boxes (0,0,0)-(10,5,0)
                        // and (-2,1,0)-(4,8,3) give min (-2,0,0) and max (10,8,3).
                        if (min.IsUndefined)
                            min = p1;
                        else if (!p1.IsUndefined)
                        {
                            min.X = Math.Min(min.X, p1.X);
                            min.Y = Math.Min(min.Y, p1.Y);
                            min.Z = Math.Min(min.Z, p1.Z);
                        }
                        if (max.IsUndefined)
                            max = p2;
                        else if (!p2.IsUndefined)
                        {
                            max.X = Math.Max(max.X, p2.X);
                            max.Y = Math.Max(max.Y, p2.Y);
                            max.Z = Math.Max(max.Z, p2.Z);
                        }
                    }
                }
            }
        }
	}
}
