/*
 * Drives GeometryToGCode, which writes selected or all geometry of a document as G-code into a
 * file. The tests set the Z range, step and clearance, then either call Start, WriteHeader,
 * AddAllSelectedGeometry, WriteFooter and WriteFile in that order, or call WriteAllGeometry alone.
 * The written text is checked, and for incremental mode it is read back through GCodeGOBFile.
 */
using System.IO;
using System.Text;
using Geom;
using Xunit;

namespace gob.Tests
{
  public class GCodeGeneratorTests
  {
    [Fact]
    public void SelectedCircleIsCutAlongItsOutlineInDepthPasses()
    {
      GOBFile f = Helpers.ReadText("circle 5,5 r=2\nline 0,0 1,1\n", new StringBuilder());
      f.ActiveLayer.Primitives[0].Selected = true;
      GeometryToGCode g = new GeometryToGCode(f, Helpers.TempFile(".nc"));
      g.ZStart = 0;
      g.ZFinish = -2;
      g.ZStep = 1;
      g.ClearanceZ = 5;
      g.DistanceMode = GCodeFile.DistanceModes.Absolute;
      // The calls follow this order: Start begins output, the header and selected geometry are
      // added, and only WriteFile puts the text into OutFile.
      g.Start();
      g.WriteHeader();
      g.AddAllSelectedGeometry();
      g.WriteFooter();
      g.WriteFile();
      string text = File.ReadAllText(g.OutFile);
      // two half circles around the center at each depth; the line is not selected
      Assert.Contains("G00 X7 Y5", text);
      Assert.Contains("X3 I5 J5\r\nG03 X7 I5 J5\r\nG01 F50 Z-2", text);
      Assert.DoesNotContain("X1 Y1", text);
    }

    [Fact]
    public void IncrementalOutputReadsBackToTheSameShape()
    {
      GOBFile f = Helpers.ReadText("line 1,1 3.5,1 3.5,4\n", new StringBuilder());
      GeometryToGCode g = new GeometryToGCode(f, Helpers.TempFile(".nc"));
      g.ZStart = 0;
      g.ZFinish = -1;
      g.ZStep = 1;
      g.ClearanceZ = 2;
      g.DistanceMode = GCodeFile.DistanceModes.Incremental;
      Helpers.InCommaCulture(() => g.WriteAllGeometry());
      string text = File.ReadAllText(g.OutFile);
      // each move is the distance from the last point, written with a decimal point
      Assert.Contains("G91\r\nG00 Z2\r\n", text);
      // Every value is a difference: from clearance 2 down to -1 is Z-3, X from 1 to 3.5 is 2.5, Y
      // from 1 to 4 is 3, and back up to 2 is Z3. The comma culture checks that 2.5 keeps its
      // point.
      Assert.Contains("G01 F50 Z-3\r\nG01 F200\r\nG01 X2.5\r\nG01 Y3\r\nG00 Z3\r\n", text);
      GCodeGOBFile back = new GCodeGOBFile();
      back.ReadFile(g.OutFile);
      GOBLine cut = (GOBLine)back.Layers["Linear"].Primitives[0];
      // Read back, the second point is the plunge at (1,1) to Z -1, and the last point is the end
      // of the shape at the same depth.
      Assert.Equal(new Point3F(1, 1, -1), cut.Points[1]);
      Assert.Equal(new Point3F(3.5f, 4, -1), cut.Points[cut.Points.Count - 1]);
    }
  }
}
