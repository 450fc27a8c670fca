/*
 * Tests the G-code readers. GCodeGOBFile turns a program's moves into primitives in the layers
 * Rapids, Linear and Arcs. GCodeFile splits text into opcodes, each with a parameter list. NCFile
 * reads a drill file into drill points up to the program end.
 */
using System;
using System.IO;
using System.Text;
using Geom;
using Xunit;

namespace gob.Tests
{
  public class GCodeReaderTests
  {
    /// <summary>
    /// The program starts metric and absolute (G21 G90), switches to G91 for a single arc, and ends
    /// with G90 G20. It includes a % line, a parenthesised comment and a ; comment.
    /// </summary>
    const string Program =
      "%\n(a test) ; of the reader\nN10 G21 G90\nG00 X0 Y0 Z5\nG01 Z-1 F100\nX10\nY10\n" +
      "G02 X20 Y0 I15 J5\nG03 X10 Y-10 I15 J-5\nG91\nG03 X0 Y-20 I-5 J-5\nG90 G20\nG00 Z5\n";

    [Fact]
    public void MovesBecomeLinesAndArcsInTheirLayers()
    {
      GCodeGOBFile f = new GCodeGOBFile();
      StringBuilder errs = new StringBuilder();
      f.ReadTextStream(new StringReader(Program), errs);
      Assert.Equal("", errs.ToString());
      // After reading, Scale is 25.4, matching the G20 inch mode set near the end.
      Assert.Equal(25.4f, f.Scale);

      GOBPrimitiveList arcs = f.Layers["Arcs"].Primitives;
      Assert.Equal(3, arcs.Count);
      GOBArc g02 = (GOBArc)arcs[0];
      // The G02 starts at (10,10), and absolute I15 J5 puts its centre at (15,5) at cut depth -1.
      // The end (20,0) is opposite the start across that centre, so the sweep is 180.
      Assert.Equal(new Point3F(15, 5, -1), g02.Point);
      Assert.Equal(180f, g02.Sweep, 3);
      // incremental I and J are offsets from the arc's start
      Assert.Equal(new Point3F(5, -15, -1), ((GOBArc)arcs[2]).Point);

      GOBLine cut = (GOBLine)f.Layers["Linear"].Primitives[0];
      // The cut starts at the rapid's end (0,0,5), so its second point is the plunge to -1.
      Assert.Equal(new Point3F(0, 0, -1), cut.Points[1]);
      Assert.Equal(new Point3F(10, 10, -1), cut.Points[cut.Points.Count - 1]);
      // The two rapids are G00 X0 Y0 Z5 and the final G00 Z5.
      Assert.Equal(2, f.Layers["Rapids"].Primitives.Count);

      // incremental moves add to the last position
      f.ReadTextStream(new StringReader("G90 G00 X5 Y5\nG91\nG01 X2\nY3\n"), errs);
      GOBLine inc = (GOBLine)f.Layers["Linear"].Primitives[0];
      // The first Linear primitive now comes from this second read, so a new read starts over,
      // here from Z 0: 5+2 = 7 and 5+3 = 8.
      Assert.Equal(new Point3F(7, 8, 0), inc.Points[inc.Points.Count - 1]);
    }

    [Fact]
    public void WordsAreReadIntoCodesAndBadTextIsReported()
    {
      GCodeFile g = new GCodeFile();
      StringBuilder errs = new StringBuilder();
      g.ReadTextStream(new StringReader("G1X1.5Y-2 F200\nX.5\nM3 S1000\nG01 X1 @\n"), errs);
      Assert.Equal(GcodeOpCode.OpCodes.G01, g.GCodes[0].OpCode);
      Assert.Equal(GcodeOpCode.OpCodes.Y, g.GCodes[0].Parameter[1].OpCode);
      // Parameter 1 is the Y word that follows X at index 0.
      Assert.Equal(-2f, g.GCodes[0].Parameter[1].Value);
      // coordinates alone continue the last motion
      Assert.Equal(GcodeOpCode.OpCodes.G01, g.GCodes[1].OpCode);
      Assert.Equal(0.5f, g.GCodes[1].Parameter[0].Value);
      Assert.Equal(GcodeOpCode.OpCodes.M03, g.GCodes[2].OpCode);
      Assert.Equal(3, g.GCodes.Length);
      Assert.StartsWith("Line=4 : ", errs.ToString());
    }
  

    [Fact]
    public void DrillFileGivesItsHolesUpToTheProgramEnd()
    {
      // M48 opens the header, INCHES and T1C0.125 set units and a tool, and % ends the header.
      // After M30, the X5000Y5000 line must add no hole.
      NCFile f = new NCFile();
      // a decimal point reads the same on a comma-decimal machine
      Helpers.InCommaCulture(() =>
        f.ReadTextStream(new StringReader("M48\nINCHES\nT1C0.125\n%\nT1\nX10000.0Y20000 ; a hole\nM30\nX5000Y5000\n"), new StringBuilder()));
      GOBPrimitiveList prims = f.ActiveLayer.Primitives;
      NCOpCodeDrillPoint hole = null;
      foreach (GOBPrimitive p in prims)
        if (p is NCOpCodeDrillPoint) { Assert.Null(hole); hole = (NCOpCodeDrillPoint)p; }
      // 10000 becomes 25.4 and 20000 becomes 50.8, so these coordinates read as ten-thousandths of
      // an inch, and 10000.0 is read the same as 10000.
      Assert.Equal(25.4f, hole.Point.X, 3);
      Assert.Equal(50.8f, hole.Point.Y, 3);
    }
  }
}
