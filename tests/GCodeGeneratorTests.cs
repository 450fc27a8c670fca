using System.IO;
using System.Text;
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
  }
}
