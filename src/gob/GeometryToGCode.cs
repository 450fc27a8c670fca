/*
 * Turns the primitives of a GOBFile into G-code text and writes it to OutFile. Calls go in this
 * order: Start, WriteHeader, AddAllGeometry or AddGeometry, WriteFooter, then WriteFile, as
 * WriteAllGeometry does. Start must come first because it creates the buffer and resets the
 * remembered machine state. Each primitive becomes straight and arc moves, most of them through
 * polylines, cut in passes from ZStart down to ZFinish. Every move goes through AppendMove, which
 * writes only the words that differ from the last ones written.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Text;
using System.IO;
using System.Xml.Serialization;

using gob;

using Geom;

namespace gob
{
  /// <summary>
  /// Converts geometry to Gcode
  /// </summary>
  public class GeometryToGCode
  {
    #region Class Members

    [XmlIgnore()]
    public GOBFile GOBFile = null;

    /// <summary>
    /// The three-argument constructor replaces these defaults with the values in
    /// GOBConfig.Defaults.
    /// </summary>
    float _clearanceZ = 1.5f;
    float _ZStart = 0.0f;
    float _ZFinish = 0.0f;
    float _ZStep = 1.0f;
    float _ZFinal = 0.0f;
    float _PlungeFeedrate = 50.0f;
    float _CutFeedrate = 200.0f;
    GCodeFile.DistanceModes _DistanceMode = GCodeFile.DistanceModes.Absolute;
    string _NumberFormat = "0.#####";
    int _SplineCurveSteps = 12;
    int _TextCurveSteps = 5;

    /// <summary>
    /// Holds the text of the program being built; it exists only after Start.
    /// </summary>
    StringBuilder _sb;

    /// <summary>
    /// These are the last position, arc offsets and feed written to the output. A NaN here means
    /// "unknown", which forces the next such word to be written.
    /// </summary>
    float _x;
    float _y;
    float _z;
    float _i;
    float _j;
    float _f;

    string _OutFile = "";

    #endregion

    #region Constructors

    public GeometryToGCode()
    {
    }

    public GeometryToGCode(GeometryToGCode src)
    {
      Copy(src);
    }

    /// <summary>
    /// Takes every setting from the defaults first, then sets the file and OutFile, so the default
    /// output name is overridden.
    /// </summary>
    public GeometryToGCode(GOBFile gobfile, string outfile)
    {
      Copy(GOBConfig.Defaults.GeometryToGCode);
      this.GOBFile = gobfile;
      this.OutFile = outfile;
    }

    #endregion

    #region Properties

    [DescriptionAttribute("Filename of the gcode file to create"), CategoryAttribute("Destination"), Editor(typeof(GOBFileNameEditor), typeof(UITypeEditor))]
    public string OutFile
    {
      get
      {
        return _OutFile;
      }
      set
      {
        _OutFile = value;
      }
    }

    [DescriptionAttribute("The Z clearance plane"), CategoryAttribute("Z Parameters")]
    public float ClearanceZ
    {
      get
      {
        return _clearanceZ;
      }
      set
      {
        _clearanceZ = value;
      }
    }

    [DescriptionAttribute("The Z start location"), CategoryAttribute("Z Parameters")]
    public float ZStart
    {
      get
      {
        return _ZStart;
      }
      set
      {
        _ZStart = value;
      }
    }

    [DescriptionAttribute("The final Z depth"), CategoryAttribute("Z Parameters")]
    public float ZFinish
    {
      get
      {
        return _ZFinish;
      }
      set
      {
        _ZFinish = value;
      }
    }

    [DescriptionAttribute("Z depth per step"), CategoryAttribute("Z Parameters")]
    public float ZStep
    {
      get
      {
        return _ZStep;
      }
      set
      {
        _ZStep = value;
      }
    }

    [DescriptionAttribute("The final Z depth step"), CategoryAttribute("Z Parameters")]
    public float ZFinal
    {
      get
      {
        return _ZFinal;
      }
      set
      {
        _ZFinal = value;
      }
    }

    [DescriptionAttribute("The feed rate to use when plunging"), CategoryAttribute("Feedrates")]
    public float PlungeFeedrate
    {
      get
      {
        return  _PlungeFeedrate;
      }
      set
      {
        _PlungeFeedrate = value;
      }
    }

    [DescriptionAttribute("The feed rate to use when cutting"), CategoryAttribute("Feedrates")]
    public float CutFeedrate
    {
      get
      {
        return _CutFeedrate;
      }
      set
      {
        _CutFeedrate = value;
      }
    }

    [DescriptionAttribute("GCode distance mode (absoulte or relative)"), CategoryAttribute("Options")]
    public GCodeFile.DistanceModes DistanceMode
    {
      get
      {
        return _DistanceMode;
      }
      set
      {
        _DistanceMode = value;
      }
    }

    [DescriptionAttribute("The number format to use when writing coordinates to the output file"), CategoryAttribute("Options")]
    public string NumberFormat
    {
      get
      {
        return _NumberFormat;
      }
      set
      {
        _NumberFormat = value;
      }
    }

    [DescriptionAttribute("Higher number makes smoother curves but larger output files"), CategoryAttribute("Options")]
    public int SplineCurveSteps
    {
      get
      {
        return _SplineCurveSteps;
      }
      set
      {
        _SplineCurveSteps = value;
      }
    }

    [DescriptionAttribute("Higher number makes smoother curves but larger output files"), CategoryAttribute("Options")]
    public int TextCurveSteps
    {
      get
      {
        return _TextCurveSteps;
      }
      set
      {
        _TextCurveSteps = value;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Copies every setting, OutFile included, but not GOBFile or the output buffer and
    /// last-position state.
    /// </summary>
    public void Copy(GeometryToGCode src)
    {
      ClearanceZ = src.ClearanceZ;
      CutFeedrate = src.CutFeedrate;
      DistanceMode = src.DistanceMode;
      NumberFormat = src.NumberFormat;
      OutFile = src.OutFile;
      PlungeFeedrate = src.PlungeFeedrate;
      SplineCurveSteps = src.SplineCurveSteps;
      TextCurveSteps = src.TextCurveSteps;
      ZFinal = src.ZFinal;
      ZFinish = src.ZFinish;
      ZStart = src.ZStart;
      ZStep = src.ZStep;
    }

    public void Start()
    {
      // Setting every remembered value to NaN makes the first move of the program write all of its
      // axis words.
      _sb = new StringBuilder();

      _x = float.NaN;
      _y = float.NaN;
      _z = float.NaN;
      _i = float.NaN;
      _j = float.NaN;
      _f = float.NaN;
    }

    public void AddGeometry(GOBPrimitive prim, float ZVal)
    {
      // Dispatches on the runtime type; a primitive that matches none of these types adds nothing.
      if(prim is GOBLine)
      {
        AppendLine((GOBLine)prim, ZVal);
        return;
      }
      
      if(prim is GOBArc)
      {
        AppendArc((GOBArc)prim, ZVal);
        return;
      }

      if(prim is GOBPolyLine)
      {
        AppendPolyLine((GOBPolyLine)prim, ZVal);
        return;
      }

      if(prim is GOBText)
      {
        AppendText((GOBText)prim, ZVal);
        return;
      }

      if(prim is GOBCircle)
      {
        AppendCircle((GOBCircle)prim, ZVal);
        return;
      }

      if(prim is GOBRectangle)
      {
        AppendRectangle((GOBRectangle)prim, ZVal);
        return;
      }

      if(prim is GOBSpline)
      {
        AppendSpline((GOBSpline)prim, ZVal);
        return;
      }
    }

    /// <summary>
    /// Cuts each matching primitive in depth passes, lifting to the clearance plane before each
    /// one. Example with ZStart 0, ZFinish -3, ZStep 1 and ZFinal 0.5: the first depth is max(-1,
    /// -3) = -1. The loop cuts at -1 and -2, then stops because -3 is not above -2.5. A pass at
    /// -2.5 follows, and the last pass is at -3.
    /// </summary>
    public void AddAllGeometry(bool SelectedOnly)
    {
      int count = 0;

      foreach(GOBLayer layer in GOBFile.Layers)
      {
        foreach(GOBPrimitive prim in layer.Primitives)
        {
          if(!SelectedOnly || prim.Selected)
          {
            count++;
            Clearance();
            
            // If either depth is NaN there is a single pass at ZStart; a NaN ZStart lets each
            // primitive keep its own Z values.
            if(float.IsNaN(this.ZStart) || float.IsNaN(this.ZFinish))
            {
              AddGeometry(prim, this.ZStart);
            }
            else
            {
              /* safety checks */
              if(this.ZFinish > this.ZStart)
              {
                // These corrections are written back through the properties, so they also apply to
                // later runs with this object.
                ThisApplication.AddLogMessage("ZFinish > ZStart : Changing ZFinish = ZStart");
                ZFinish = ZStart;
              }

              if(this.ZStep < 0.0f)
              {
                ThisApplication.AddLogMessage("Changing ZStep to be +ve");
                ZStep = -ZStep;
              }

              if(this.ZFinal < 0.0f)
              {
                ThisApplication.AddLogMessage("Changing ZFinal to be +ve");
                ZFinal = -ZFinal;
              }
              /* end safety checks */
              
              float ZVal = System.Math.Max(ZStart - ZStep, ZFinish);
              
              // The ZStep > 0 test stops the loop when the step is zero, since a zero step would
              // never lower ZVal.
              while(ZVal > ZFinish + ZFinal && ZStep > 0.0f)
              {
                AddGeometry(prim, ZVal);
                ZVal -= ZStep;
              }

              // This pass leaves ZFinal of material for the final cut at ZFinish. It is skipped
              // when ZFinal is 0 or when that level is not below ZStart.
              if(ZFinish + ZFinal < ZStart && ZFinal > 0)
              {
                ZVal = ZFinish + ZFinal;
                AddGeometry(prim, ZVal);
              }

              AddGeometry(prim, ZFinish);
            }
          }
        }
      }

       if(count == 0)
      {
        if(SelectedOnly)
        {
          ThisApplication.AddLogMessage("No objects selected!");
        }
        else
        {
          ThisApplication.AddLogMessage("No objects found!");
        }
        
      }
    }

    public void AddAllGeometry()
    {
      AddAllGeometry(false);
    }

    public void AddAllSelectedGeometry()
    {
      AddAllGeometry(true);
    }

    public void WriteAllGeometry()
    {
      Start();
      WriteHeader();
      AddAllGeometry();
      WriteFooter();
      WriteFile();
    }

    public void WriteFile()
    {
      try
      {  
        // Passing false overwrites any existing file. Any failure, such as a bad path, is logged
        // rather than thrown.
        using(StreamWriter sw = new StreamWriter(OutFile, false))
        {
          sw.Write(_sb.ToString());
          sw.Close();
        }
      }
      catch(Exception ex)
      {
        ThisApplication.AddLogMessage(ex.Message);
      }
    }

    public void Append(string s)
    {
      _sb.Append(s + "\r\n");
    }

    public void WriteHeader()
    {
      Append("; This file was created automatically using CAMBAM");
      Append("; http://www.cam-author.example/CAMBAM");
      Append(String.Format("; {0}", DateTime.Now.ToString()));
      Append(";");
      // A scale of exactly 1.0 selects millimetres (G21); any other scale selects inches (G20).
      if(GOBFile.Scale == 1.0)
      {
        Append("G21");
      }
      else
      {
        Append("G20");
      }
      // G90 selects absolute and G91 incremental distances, which matches how Coord writes axis
      // values.
      if(DistanceMode == GCodeFile.DistanceModes.Absolute)
      {
        Append("G90");
      }
      else
      {
        Append("G91");
      }
      // Retracts to the clearance plane before M03 starts the spindle.
      Clearance();
      Append("M03");
    }

    public void WriteFooter()
    {
      // Retracts first, then stops the spindle with M05 and ends the program with M02.
      Clearance();
      Append("M05");
      Append("M02");
    }

    public void Clearance()
    {
      // After Start, _z is NaN and NaN never compares equal, so the first call always writes the
      // retract.
      if(_z != _clearanceZ)
      {
        Append(String.Format("G00 Z{0}", Coord(_clearanceZ, _z)));
        _z = _clearanceZ;
      }
    }

    /// <summary>
    /// An axis word's value: the position itself, or in incremental mode the distance from the
    /// last one, where an unknown last position is the program's starting point 0
    /// </summary>
    string Coord(float v, float last)
    {
      if(DistanceMode != GCodeFile.DistanceModes.Absolute)
      {
        v -= float.IsNaN(last) ? 0 : last;
      }
      return v.ToString(NumberFormat, CultureInfo.InvariantCulture);
    }

    public void AppendMove(string code, float x, float y, float z, float i, float j, float f)
    {
      if(x == _x && y == _y && z == _z && i == _i && j == _j)
      {
        return;
      }
      
      string line = code;

      if(_f != f || float.IsNaN(_f))
      {
        if(!float.IsNaN(f))
        {
          _f = f;
          line += String.Format(" F{0}", f.ToString(NumberFormat, CultureInfo.InvariantCulture));
        }
      }

      if(_x != x || float.IsNaN(_x))
      {
        line += String.Format(" X{0}", Coord(x, _x));
        _x = x;
      }

      if(_y != y || float.IsNaN(_y))
      {
        line += String.Format(" Y{0}", Coord(y, _y));
        _y = y;
      }

      if(_z != z || float.IsNaN(_z))
      { 
        line += String.Format(" Z{0}", Coord(z, _z));
        _z = z;
      }

      if(_i != i || float.IsNaN(_i))
      {
        if(!float.IsNaN(i))
        {
          _i = i;
          line += String.Format(" I{0}", i.ToString(NumberFormat, CultureInfo.InvariantCulture));
        }
      }

      if(_j != j || float.IsNaN(_j))
      {
        if(!float.IsNaN(j))
        {
          _j = j;
          line += String.Format(" J{0}", j.ToString(NumberFormat, CultureInfo.InvariantCulture));
        }
      }

      // A line that holds only the code, with no word added, is dropped.
      if(line.Trim().Length > code.Length)
      {
        Append(line.Trim());
      }
    }

    public void AppendMove(string code, float x, float y, float z, float f)
    {
      // Passing the current _i and _j keeps straight moves from writing arc offsets.
      AppendMove(code, x, y, z, _i, _j, f);
    }

    public void AppendRapid(float x, float y, float z)
    {
      // A NaN feed writes no F word and leaves _f unchanged, so the next cut still knows the last
      // feed written.
      AppendMove("G00", x, y, z, _i, _j, float.NaN);
    }
    
    #endregion

    #region Geometry

    /// <summary>
    /// Brings the tool to the start of a cut unless it is already there. If only Z differs, it
    /// plunges straight down at PlungeFeedrate. Otherwise it retracts to ClearanceZ, moves across
    /// at that height with G00, and then plunges. An unknown last position always takes the retract
    /// path.
    /// </summary>
    public void CheckPosition(float x, float y, float z)
    {
      if(float.IsNaN(_x) 
      || float.IsNaN(_y) 
      || float.IsNaN(_z) 
      || _x != x || _y != y || _z != z)
      {
        if(_x == x && _y == y && _z != z)
        {
          AppendMove("G01", x, y, z, PlungeFeedrate);
        }
        else
        {
          Clearance();
          AppendRapid(x, y, _z);
          AppendMove("G01", x, y, z, PlungeFeedrate);
        }
      }
    }

    /// <summary>
    /// A NaN ZVal keeps the point's own Z; otherwise the pass depth replaces it.
    /// </summary>
    public void CheckPosition(Point3F p, float ZVal)
    {
      if(float.IsNaN(ZVal))
      {
        CheckPosition(p.X, p.Y, p.Z);
      }
      else
      {
        CheckPosition(p.X, p.Y, ZVal);
      }
    }

    public void AppendLine(GOBLine line, float ZVal)
    {
      // CheckPosition has already reached the first point, so in the loop that point adds no axis
      // word, at most a change to CutFeedrate.
      CheckPosition(line.Points[0], ZVal);

      foreach(Point3F p in line.Points)
      {
        float z;
        if(float.IsNaN(ZVal))
        {
          z = p.Z;
        }
        else
        {
          z = ZVal;
        }
        AppendMove("G01", p.X, p.Y, z, CutFeedrate);
      }
    }

    /// <summary>
    /// Walks the polyline one segment at a time. P1 is the vertex whose bulge shapes the segment
    /// and P3 is the next vertex. P0 and P2 are the segment's start and end with any pass depth
    /// applied. A closed polyline adds a last segment back to vertex 0. The loop ends once an
    /// undefined P3 is carried into P1. Fewer than two vertices write nothing.
    /// </summary>
    public void AppendPolyLine(GOBPolyLine pline, float ZVal)
    {
      if(pline.Points.Count < 2) return;
      PolyLineItem P3 = PolyLineItem.Undefined;
      PolyLineItem P1 = pline.Points[0];
      CheckPosition(P1.Point, ZVal);

      float angle;
      GOBArc arc;
      
      
      float i;
      float j;
      
      Point3F P0 = pline.Points[0].Point;
      
      if(!float.IsNaN(ZVal))
      {
        P0.Z = ZVal;
      }
      
      Point3F P2 = P0;

      int index = 1;
      while(!P1.IsUndefined)
      {
        if(index < pline.Points.Count)
        {
          P3 = pline.Points[index];
        }
        else if(pline.Closed && index == pline.Points.Count)
        {
          P3 = pline.Points[0];
        }
        else
        {
          P3 = PolyLineItem.Undefined;
        }

        if(!P3.IsUndefined)
        {        
          P2 = P3.Point;
        
          if(!float.IsNaN(ZVal))
          {
            P2.Z = ZVal;
          }

          if(P1.Bulge == 0.0)
          {
            AppendMove("G01", P2.X, P2.Y, P2.Z, CutFeedrate);
          }
          else
          {
            // The included angle is 4·atan(bulge): bulge 1 gives 4·π/4 = π, a half circle. A
            // positive angle is cut with G03 and a negative one with G02.
            angle = (float) (Math.Atan(P1.Bulge)*4.0);
            arc = new GOBArc(P0, P2, angle);
            
            if(DistanceMode == GCodeFile.DistanceModes.Absolute)
            {
              i = arc.Point.X;
              j = arc.Point.Y;
            }
            else
            {
              i = arc.Point.X - _x;
              j = arc.Point.Y - _y;
            }
            
            _i = float.NaN;
            _j = float.NaN;
            
            if(angle > 0.0)
            {
              AppendMove("G03", P2.X, P2.Y, P2.Z, i, j, CutFeedrate);
            }
            else
            {
              AppendMove("G02", P2.X, P2.Y, P2.Z, i, j, CutFeedrate);
            }
          }
        }
        P1 = P3;
        P0 = P2;
        index++;
      }
    }

    public void AppendArc(GOBArc arc, float ZVal)
    {
      Point3F start = arc.Point;
      
      if(!float.IsNaN(ZVal))
      {
        start.Z = ZVal;
      }

      start.X += (float) (arc.Radius * Math.Cos(arc.Start * System.Math.PI / 180.0));
      start.Y += (float) (arc.Radius * Math.Sin(arc.Start * System.Math.PI / 180.0));
      
      CheckPosition(start, ZVal);

      float i;
      float j;
      
      if(DistanceMode == GCodeFile.DistanceModes.Absolute)
      {
        i = arc.Point.X;
        j = arc.Point.Y;
      }
      else
      {
        i = arc.Point.X - _x;
        j = arc.Point.Y - _y;
      }
      
      Point3F end = arc.Point;

      if(!float.IsNaN(ZVal))
      {
        end.Z = ZVal;
      }

      end.X += (float) (arc.Radius * Math.Cos((arc.Start + arc.Sweep) * System.Math.PI / 180.0));
      end.Y += (float) (arc.Radius * Math.Sin((arc.Start + arc.Sweep) * System.Math.PI / 180.0));

      _i = float.NaN;
      _j = float.NaN;

      if(arc.Sweep > 0)
      {
        AppendMove("G03", end.X, end.Y, end.Z, i, j, CutFeedrate);
      }
      else
      {
        AppendMove("G02", end.X, end.Y, end.Z, i, j, CutFeedrate);
      }
    }

    public void AppendCircle(GOBCircle circle, float ZVal)
    {
      // Circles, and rectangles below, are cut as the polylines they convert to.
      AppendPolyLine(circle.ToPolyLine(), ZVal);
    }

    public void AppendText(GOBText text, float ZVal)
    {
      // A higher TextCurveSteps gives smoother glyph outlines; a null result cuts nothing.
      GOBPolyLine[] plines = text.ToPolyLineArray(TextCurveSteps);
      
      if(plines != null)
      {
        foreach(GOBPolyLine pline in plines)
        {
          AppendPolyLine(pline, ZVal);
        }
      }
    }

    public void AppendRectangle(GOBRectangle rect, float ZVal)
    {
      AppendPolyLine(rect.ToPolyLine(), ZVal);
    }

    public void AppendSpline(GOBSpline spline, float ZVal)
    {
      AppendPolyLine(spline.ToPolyLineNew(0.001f), ZVal);
    }

    public void AppendPoints(GOBPoints points, float ZVal)
    {
      
    }
    #endregion
  }
}
