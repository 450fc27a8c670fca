/*
 * Builds machine operations from selected primitives, generates offset toolpaths from the
 * document's MachiningOptions, and writes them through MachineOpToGCode into the operation's
 * OutFile. The output is then checked for pass order, depth-first cutting, the custom header and
 * footer, and coordinates shifted to a chosen origin.
 */
using System;
using System.IO;
using System.Text;
using CAM;
using Geom;
using Xunit;

namespace gob.Tests
{
  public class MachiningTests
  {
    /// <summary>
    /// Sets up a 20×10 rectangle cut with a 2 mm cutter from Z 0 to -2 in steps of 1. It returns
    /// the operation with toolpaths already generated and hands the document back through f.
    /// </summary>
    static MachineOp RectangleOp(out GOBFile f)
    {
      f = Helpers.ReadText("rect 0,0 20,10\n", new StringBuilder());
      f.MachiningOptions.CutterDiameter = 2;
      f.MachiningOptions.ZStart = 0;
      f.MachiningOptions.ZFinish = -2;
      f.MachiningOptions.ZStep = 1;
      f.MachiningOptions.ClearanceZ = 5;
      f.MachiningOptions.CustomMOPHeader = "(mop start)";
      f.MachiningOptions.CustomMOPFooter = "(mop end)";
      GOBPrimitiveList sel = new GOBPrimitiveList();
      sel.Add(f.ActiveLayer.Primitives[0]);
      MachineOp mop = new MachineOp(f, sel);
      f.MachineOps.Add(mop);
      mop.GenerateToolpaths(f);
      return mop;
    }

    [Fact]
    public void OutsideToolpathOfARectangleIsCutAtEachLevel()
    {
      GOBFile f;
      MachineOp mop = RectangleOp(out f);
      Assert.Single(mop.ToolPaths);
      System.Drawing.PointF min = System.Drawing.PointF.Empty, max = min;
      mop.ToolPaths[0].GetExtents(ref min, ref max);
      // An outside path is offset by the cutter radius of 1, so the 0..20 × 0..10 rectangle
      // becomes -1..21 × -1..11.
      Assert.Equal(-1f, min.X, 3);
      Assert.Equal(-1f, min.Y, 3);
      Assert.Equal(21f, max.X, 3);
      Assert.Equal(11f, max.Y, 3);

      mop.OutFile = Helpers.TempFile(".nc");
      new MachineOpToGCode(f, mop).GenerateGCodeFile();
      string[] lines = File.ReadAllLines(mop.OutFile);
      int start = Array.IndexOf(lines, "(mop start)"), end = Array.IndexOf(lines, "(mop end)");
      int z1 = Array.FindIndex(lines, l => l.Contains("Z-1")), z2 = Array.FindIndex(lines, l => l.Contains("Z-2"));
      // The custom header must come before the Z-1 pass, that pass before Z-2, and Z-2 before the
      // footer. On failure the whole file is shown.
      Assert.True(start >= 0 && start < z1 && z1 < z2 && z2 < end, string.Join("\n", lines));
      // The spindle start directly follows the custom header, and the program ends with M30.
      Assert.Equal("M03", lines[start + 1]);
      Assert.Equal("M30", lines[lines.Length - 1]);
    }

    [Fact]
    public void DepthFirstCutsEachPathToDepthAndOriginShiftsCoordinates()
    {
      GOBFile f = Helpers.ReadText("rect 0,0 20,10\nrect 40,0 60,10\n", new StringBuilder());
      f.MachiningOptions.CutterDiameter = 2;
      f.MachiningOptions.ZFinish = -2;
      // ZStart is left unset, so the levels are -0.5, -1, -1.5 and -2.
      f.MachiningOptions.ZStep = 0.5f;
      f.MachiningOptions.ClearanceZ = 5;
      f.MachiningOptions.CutOrdering = CutOrderingOption.DepthFirst;
      f.MachiningOptions.GCodeOrigin = GCodeOriginOption.TopRight;
      GOBPrimitiveList sel = new GOBPrimitiveList();
      foreach (GOBPrimitive p in f.ActiveLayer.Primitives) sel.Add(p);
      MachineOp mop = new MachineOp(f, sel);
      f.MachineOps.Add(mop);
      mop.GenerateToolpaths(f);
      mop.OutFile = Helpers.TempFile(".nc");
      Helpers.InCommaCulture(() => new MachineOpToGCode(f, mop).GenerateGCodeFile());
      string text = File.ReadAllText(mop.OutFile);
      // numbers keep their decimal point whatever the machine's culture
      Assert.Contains("Z-1.5", text);
      // the first path goes down to Z-2 before the tool lifts to the second
      Assert.True(text.IndexOf("Z-2") < text.IndexOf("G00 Z5", text.IndexOf("Z-1")), text);
      // the top right of the shapes (60,10) is the origin
      Assert.Contains("X-61", text);
      Assert.DoesNotContain("X61", text);
    }
  }
}
