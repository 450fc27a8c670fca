/*
 * Turns machine operations into G-code text and writes it to a file. GenerateGCodeFile sets the
 * order: Start clears the buffer and machine state, the header sets units and absolute mode and
 * lifts the tool, the tool paths are added, the footer lifts again, and WriteFile saves the
 * buffer. Every move goes through AppendMove. It compares each axis, feed and arc word with the
 * last value written and writes only the ones that changed, so the fields _x to _f hold the
 * machine's modal state. CheckPosition and AppendPolyLine use AppendMove to approach a start point
 * and to trace lines and arcs.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;
using Geom;
using System.Xml.Serialization;

namespace CAM
{
    /// <summary>
    ///  For writing out machine ops as gcode
    /// </summary>
    public partial class MachineOpToGCode
    {
        private gob.GOBFile _gobfile;
        private MachineOps _mops;
        public string OutFile;
        private StringBuilder _sb;
        // The current location and tool status
        private float _x, _y, _z, _i, _j, _f;

        private Point3F _goffset; //  The G54 coordinate system is determined by this offset
        /// <summary>
        /// The first op of _mops, set by GenerateGCodeFile. Its clearance height, feedrates and
        /// cutter diameter drive every move, so it must be set before Clearance or CheckPosition
        /// runs.
        /// </summary>
        private MachineOp _mop;
        private SpindleDirection _spindle = SpindleDirection.Off;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gobfile">The GOB object to create gcode for</param>
        public MachineOpToGCode(gob.GOBFile gobfile, MachineOps mops)
        {
            _gobfile = gobfile;
            _mops = mops;
            OutFile = gobfile.MachiningOptions.OutFile;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gobfile">The GOB object to create gcode for</param>
        /// <param name="mop">The MachineOps to create gcode for</param>
        public MachineOpToGCode(gob.GOBFile gobfile, MachineOp mop)
        {
            _gobfile = gobfile;
            // The single op goes into a new list so GenerateGCodeFile works the same way for both
            // constructors.
            _mops = new MachineOps();
            _mops.Add(mop);
            OutFile = mop.OutFile;
            // An op whose own output path is null or empty falls back to the file-wide path in the
            // machining options.
            if (OutFile == null || OutFile == String.Empty)
                OutFile = gobfile.MachiningOptions.OutFile;
        }
        /// <summary>
        /// Call this to write out the gcode file
        /// </summary>
        public void GenerateGCodeFile()
        {
            // Start must run first: it creates the buffer that Append writes to and sets the state
            // to NaN, so the first moves write every axis.
            Start();
            // Only the first op's settings are used for clearance and feeds; an empty list throws
            // here.
            _mop = _mops[0];

            // Write out the machine ops
            WriteHeader();
            AppendToolPaths();

            WriteFooter();
            
            WriteFile();
        }

        /// <summary>
        /// Resets the output buffer and the current machine state
        /// </summary>
        public void Start()
        {
            _sb = new StringBuilder();
            // NaN means unknown. _FIsSame never treats NaN as equal, so the next Clearance and
            // AppendMove write every coordinate instead of assuming a position.
            _x = _y = _z = _i = _j = _f = float.NaN; //Default to current location
            _spindle = SpindleDirection.Off;
        }
        
        /// <summary>
        /// Writes the gcode file
        /// </summary>
        public void WriteFile()
        {
            try
            {
                // Passing false overwrites any existing file instead of appending to it.
                using (StreamWriter sw = new StreamWriter(OutFile, false))
                {
                    sw.Write(_sb.ToString());
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                // Write errors, such as a bad path, are shown in a message box and not rethrown,
                // so the caller gets no sign of failure.
                gob.ThisApplication.MsgBox(e.Message);
            }
        }

        #region Helper Methods 

        /// <summary>
        /// Appends a line to the gcode string
        /// </summary>
        /// <param name="s"></param>
        public void Append(string s)
        {
            // Every line ends in CR LF whatever the platform.
            _sb.Append(s + "\r\n");
        }


        /// <summary>
        /// Writes the file header
        /// </summary>
        public void WriteHeader()
        {
            Append("( This file was created automatically using CAMBAM )");
            Append("( http://www.toolpath-author.example/CAMBAM )");
            Append(string.Format("( {0} )",System.DateTime.Now.ToString()));
            // A scale of exactly 1 writes millimetres (G21); any other scale writes inches (G20).
            if (_gobfile.Scale == 1)
                Append("G21");
            else
                Append("G20");
            Append("G90");
            string s = _gobfile.MachiningOptions.CustomFileHeader;
            // Each '|'-separated piece becomes its own line and blank pieces are skipped, so
            // 'G17||G40' gives two lines.
            string[] ss = s.Split('|');
            foreach (string sss in ss)
            {
                if (sss.Trim().Length > 0)
                    Append(sss);
            }
            // Lifts the tool before any cutting; since _z is NaN after Start, this always writes a
            // G00.
            Clearance();

        }

        /// <summary>
        /// Writes the file footer.
        /// </summary>
        public void WriteFooter()
        {
            // Lifts before the end commands; with the default footer 'M05|M30' the file ends with
            // a lift, then M05, then M30.
            Clearance();
            string s = _gobfile.MachiningOptions.CustomFileFooter;
            string[] ss = s.Split('|');
            foreach (string sss in ss)
            {
                if (sss.Trim().Length > 0)
                    Append(sss);
            }
        }

        /// <summary>
        /// Appends the clearance move
        /// </summary>
        public void Clearance()
        {
            // Compares raw floats, so a NaN Z always triggers the lift, and _z then holds the
            // clearance height.
            if (_z != _mop.ClearanceZ)
            {
                Append(String.Format("G00 Z{0}", _mop.ClearanceZ.ToString(_gobfile.MachiningOptions.NumberFormat, CultureInfo.InvariantCulture)));
                _z = _mop.ClearanceZ;
            }
        }

        /// <summary>
        /// Compares two values as they will appear in the file: each is printed with NumberFormat
        /// and parsed back. With '0.#####', 1.000001 and 1.000004 both become 1 and count as the
        /// same, so no repeated word is written. NaN equals nothing, not even NaN.
        /// </summary>
        private bool _FIsSame(float f1, float f2)
        {
            float f1a = float.Parse(f1.ToString(_gobfile.MachiningOptions.NumberFormat));
            float f2a = float.Parse(f2.ToString(_gobfile.MachiningOptions.NumberFormat));

            return (f1a == f2a);
        }


        /// <summary>
        /// Move the machine to the specified co-ordinates
        /// </summary>
        /// <param name="code">The gcode to use (G00,G01,G02,G03)</param>
        /// <param name="x">The absolute X location to move to</param>
        /// <param name="y">The absolute Y location to move to</param>
        /// <param name="z">The absolute Z location to move to</param>
        /// <param name="i">The I parameter for the move</param>
        /// <param name="j">The J parameter for the move</param>
        /// <param name="f">The feedrate</param>
        public void AppendMove(string code, float x, float y, float z, float i, float j, float f)
        {
            if (_FIsSame(x - _goffset.X , _x - _goffset.X) && _FIsSame(y - _goffset.Y, _y - _goffset.Y) && _FIsSame(z - _goffset.Z, _z - _goffset.Z))
                return; //Nothing to do

            string s = code;
       
            // F is modal. It is written only when it differs from the last feed written, or when
            // none has been written yet. A NaN feed, as from AppendRapid, leaves both the line and
            // _f unchanged.
            if (!_FIsSame(_f, f) || float.IsNaN(_f))
            {
                if (float.IsNaN(f) == false)
                {
                    _f = f;
                    s = s + string.Format(" F{0}", f.ToString(_gobfile.MachiningOptions.NumberFormat, CultureInfo.InvariantCulture));
                }
            }
            // Each axis word is written only if it changed or is unknown, and it is printed
            // relative to _goffset while _x keeps the unshifted value. Example: with an offset of
            // X 10, a move from x 15 to x 25 writes X15.
            if (!_FIsSame(_x - _goffset.X, x - _goffset.X) || float.IsNaN(_x))
            {
                _x = x;
                float a = x-_goffset.X;
                s = s + string.Format(" X{0}", a.ToString(_gobfile.MachiningOptions.NumberFormat, CultureInfo.InvariantCulture));
            }
            if (!_FIsSame(_y - _goffset.Y, y - _goffset.Y) || float.IsNaN(_y))
            {
                _y = y;
                float a = y-_goffset.Y;
                s = s + string.Format(" Y{0}", a.ToString(_gobfile.MachiningOptions.NumberFormat, CultureInfo.InvariantCulture));
            }
            if (!_FIsSame(_z - _goffset.Z, z - _goffset.Z) || float.IsNaN(_z))
            {
                _z = z;
                float a = z-_goffset.Z;
                s = s + string.Format(" Z{0}", a.ToString(_gobfile.MachiningOptions.NumberFormat, CultureInfo.InvariantCulture));
            }
            if (!_FIsSame(_i,i) || float.IsNaN(_i))
            {
                if (float.IsNaN(i) == false)
                {
                    _i = i;
                    if (_gobfile.MachiningOptions.DistanceMode == gob.GCodeFile.DistanceModes.Absolute)
                    {
                        float a = i-_goffset.X;
                        s = s + string.Format(" I{0}", a.ToString(_gobfile.MachiningOptions.NumberFormat, CultureInfo.InvariantCulture));
                    }
                    else
                        s = s + string.Format(" I{0}", i.ToString(_gobfile.MachiningOptions.NumberFormat, CultureInfo.InvariantCulture));
                }
            }
            if (!_FIsSame(_j,j) || float.IsNaN(_j))
            {
                if (float.IsNaN(j) == false)
                {
                    _j = j;
                    if (_gobfile.MachiningOptions.DistanceMode == gob.GCodeFile.DistanceModes.Absolute)
                    {
                        float a = j-_goffset.Y;
                        s = s + string.Format(" J{0}", a.ToString(_gobfile.MachiningOptions.NumberFormat, CultureInfo.InvariantCulture));
                    }
                    else
                        s = s + string.Format(" J{0}", j.ToString(_gobfile.MachiningOptions.NumberFormat, CultureInfo.InvariantCulture));
                }
            }

            // The line is written only if something was added after the G word.
            if (s.Trim().Length > code.Length)
                Append(s.Trim());
        }

        public void AppendMove(string code, float x, float y, float z, float f)
        {
            AppendMove(code, x, y, z, _i, _j, f);
        }

        public void AppendRapid(float x, float y, float z)
        {
            // A NaN feed adds no F word and keeps the modal feed.
            AppendMove("G00", x, y, z, _i, _j, float.NaN);
        }

        public void CheckPosition(float x, float y, float z)
        {
            // Chooses the route to (x, y, z) by distance; nothing is written when all three
            // already match as printed.
            if (float.IsNaN(_x) || float.IsNaN(_y) || float.IsNaN(_z) || !_FIsSame(_x, x) || !_FIsSame(_y,y) || !_FIsSame(_z, z))
            {
                // Same X and Y: only Z changes, at the plunge feedrate, whether the tool goes down
                // or up.
                if (_FIsSame(_x , x) && _FIsSame(_y , y))
                {
                    if (!_FIsSame(_z , z))
                    {
                        // We were already at position x,y
                        AppendMove("G01", x, y, z, _mop.PlungeFeedrate);
                    }
                    

                    return;
                }
                // A point within one cutter diameter in XY is reached without lifting. Squared
                // distances are compared, so with diameter 3 a step from (0,0) to (2,2) gives 8 <=
                // 9.
                if (float.IsNaN(_x) == false && float.IsNaN(_y) == false && float.IsNaN(_z) == false &&
                    ((_x - x) * (_x - x) + (_y - y) * (_y - y) <= (_mop.CutterDiameter * _mop.CutterDiameter)))
                {
                    if (_FIsSame(_z, z))
                    {
                        AppendMove("G01", x, y, z, _mop.CutFeedrate);
                        return;
                    }
                    else
                    {
                        // Going deeper cuts across at the current depth and then plunges. Going
                        // shallower rises in place and then cuts across. Either way the horizontal
                        // move runs at the higher of the two depths.
                        if (z < _z)
                        {
                            AppendMove("G01", x, y, _z, _mop.CutFeedrate);
                            AppendMove("G01", x, y, z, _mop.PlungeFeedrate);
                            return;
                        }
                        else
                        {
                            AppendRapid(_x, _y, z);
                            AppendMove("G01", x, y, z, _mop.CutFeedrate);
                            return;
                        }

                    }
                }

                // For a far or unknown start the tool lifts to clearance, rapids across at that
                // height, then plunges. This is the route taken right after Start, because a NaN X
                // or Y fails every comparison above.
                Clearance(); //Rise to clearance because we are about to move horizontally
                AppendRapid(x, y, _z);
                AppendMove("G01", x, y, z, _mop.PlungeFeedrate);
            }
        }
        public void CheckPosition(Point3F p, float ZVal)
        {
            // A NaN ZVal keeps the point's own Z; any other value replaces it.
            if (float.IsNaN(ZVal))
            {
                CheckPosition(p.X,p.Y,p.Z);
            }
            else
            {
                CheckPosition(p.X,p.Y,ZVal);
            }
        }
        #endregion
        /// <summary>
        /// Append the gcode for a PolyLine
        /// </summary>
        /// <param name="pline">A PolyLine GOBOBject</param>
        /// <param name="ZVal">The Z depth to use, or NaN to use the points' own Z</param>
        public void AppendPolyLine(gob.GOBPolyLine pline, float ZVal)
        {
            // A polyline with fewer than two points has no segment and writes nothing, not even
            // the approach move.
            if (pline.Points.Count < 2)
                return;
            // pli2 is the start of the current segment and holds its bulge; pli1 is the segment's
            // end. The loop runs until pli2 becomes Undefined.
            gob.PolyLineItem pli1 = gob.PolyLineItem.Undefined;
            gob.PolyLineItem pli2 = pline.Points[0];

            //Move to the start
            CheckPosition(pli2.Point,ZVal);

            float angle;
            gob.GOBArc arc;
            float ii, jj;

            Point3F p1 = pline.Points[0].Point;
            if (!float.IsNaN(ZVal))
                p1.Z = ZVal;
            Point3F p2 = p1; //Silly, but make the compiler shutup
            // For a closed polyline, i equal to Count wraps to point 0 to close the shape, and the
            // next index gives Undefined and ends the loop. With three closed points the segments
            // are 0-1, 1-2 and 2-0.
            for (int i=1; !pli2.IsUndefined; i++)
            {
                if (i < pline.Points.Count)
                    pli1 = pline.Points[i];
                else if (pline.Closed && i==pline.Points.Count)
                    pli1 = pline.Points[0];
                else
                    pli1 = gob.PolyLineItem.Undefined;

                if (!pli1.IsUndefined)
                {
                    p2 = pli1.Point;
                    // ZVal overrides the Z of every point, so the whole polyline is cut at one
                    // depth.
                    if (float.IsNaN(ZVal)==false)
                    {
                        p2.Z = ZVal;
                    }

                    if (pli2.Bulge == 0)
                    {
                        AppendMove("G01", p2.X, p2.Y, p2.Z, _mop.CutFeedrate);
                    }
                    else
                    {
                        // The included arc angle is four times the arctangent of the bulge: bulge
                        // 1 gives 4 x pi/4 = pi, a half circle. A positive angle writes G03 and a
                        // negative one G02.
                        angle = (float)(Math.Atan(pli2.Bulge) * 4);
                        arc = new gob.GOBArc(p1, p2, angle);
                        if (_gobfile.MachiningOptions.DistanceMode == gob.GCodeFile.DistanceModes.Absolute)
                        {
                            ii = arc.Point.X;
                            jj = arc.Point.Y;
                        }
                        else
                        {

                            ii = arc.Point.X - _x;
                            jj = arc.Point.Y - _y;
                        }
                        _i = _j = float.NaN; //Larger files but better for viewers
                        if (angle > 0)
                            AppendMove("G03", p2.X, p2.Y, p2.Z, ii,jj, _mop.CutFeedrate);
                        else
                            AppendMove("G02", p2.X, p2.Y, p2.Z, ii,jj, _mop.CutFeedrate);
                    }
                }
                // The end becomes the next segment's start, and p1 carries the depth-adjusted copy
                // needed to build the next arc.
                pli2 = pli1;
                p1 = p2;
            }
        }
		

    }
}
