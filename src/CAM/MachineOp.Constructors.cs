using System;
using Geom;

namespace CAM
{
    /// <summary>
    /// The constructors of a machining operation
    /// </summary>
    public partial class MachineOp
    {
        /// <summary>
        /// An empty op with the values its DefaultValue attributes state, so that XmlSerializer,
        /// which leaves those values out of the file, reads them back the same
        /// </summary>
        public MachineOp()
        {
            _Tolerance = 0.01f;
            _InsideOutside = InsideOutside.Outside;
            _SpindleDirection = SpindleDirection.CW;
            _CustomMOPHeader = "";
            _CustomMOPFooter = "";
            _PrimitiveIds = new int[0];
            _ToolPaths = new gob.GOBPolyLine[0];
            _GeomExtremaMin = Point3F.Undefined;
            _GeomExtremaMax = Point3F.Undefined;
        }

        /// <summary>
        /// An op that takes the document's machining defaults, the reverse of
        /// MachiningOptions.CopyDefaults
        /// </summary>
        public MachineOp(MachiningOptions mo) : this()
        {
            ClearanceZ = mo.ClearanceZ;
            CutFeedrate = mo.CutFeedrate;
            CutterDiameter = mo.CutterDiameter;
            GCodeOrigin = mo.GCodeOrigin;
            GCodeOriginOffSet = mo.GCodeOriginOffSet;
            InsideOutside = mo.InsideOutside;
            OutFile = mo.OutFile;
            PlungeFeedrate = mo.PlungeFeedrate;
            ZFinal = mo.ZFinal;
            ZFinish = mo.ZFinish;
            ZStart = mo.ZStart;
            ZStep = mo.ZStep;
            CutWidth = mo.CutWidth;
            StepOver = mo.StepOver;
            Tolerance = mo.Tolerance;
            CutOrdering = mo.CutOrdering;
            CustomMOPHeader = mo.CustomMOPHeader;
            CustomMOPFooter = mo.CustomMOPFooter;
            MillingDirection = mo.MillingDirection;
            SpindleDirection = mo.SpindleDirection;
        }
    }
}
