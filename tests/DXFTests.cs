/*
 * Checks the DXF reader and writer end to end. Small DXF texts are written to temporary files and
 * imported into a new GOBFile by the same steps as MainForm.ImportDXF, and the resulting
 * primitives are compared. The document is then written back out and read again. One case runs the
 * import and export inside Helpers.InCommaCulture.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Geom;
using Xunit;

namespace gob.Tests
{
  public class DXFTests
  {
    static string Dxf(params string[] pairs)
    {
      StringBuilder sb = new StringBuilder();
      foreach (string p in pairs) sb.Append(p.Replace(' ', '\n')).Append('\n');
      return sb.ToString();
    }

    static GOBFile Import(string path)
    {
      DXFFile2 dxf = new DXFFile2();
      dxf.ReadFile(path);
      GOBFile f = new GOBFile();
      f.NewFile();
      dxf.ExtractGeometry(f);
      return f;
    }

    [Fact]
    public void EntitiesImportIntoPrimitivesAndExportBack()
    {
      string path = Helpers.TempFile(".dxf");
      File.WriteAllText(path, Dxf("0 SECTION", "2 ENTITIES",
        "0 LINE", "8 0", "10 0", "20 0", "30 0", "11 10", "21 5", "31 0",
        "0 CIRCLE", "8 0", "10 5", "20 5", "30 0", "40 2",
        "0 POINT", "8 0", "10 1", "20 1", "30 0",
        "0 ARC", "8 0", "10 0", "20 0", "30 0", "40 1", "50 270", "51 90",
        "0 ENDSEC", "0 EOF"));
      GOBFile f = Import(path);
      GOBPrimitiveList prims = f.Layers["Default"].Primitives;
      Assert.Equal(new Point3F(10, 5, 0), ((GOBLine)prims[0]).Points[1]);
      // The CIRCLE has radius 2 under code 40, and the primitive keeps the diameter, 4.
      Assert.Equal(4f, ((GOBCircle)prims[1]).Diameter);
      Assert.Equal(new Point3F(1, 1, 0), ((GOBPoints)prims[2]).Points[0]);
      // counter-clockwise from 270 to 90: the right half
      Assert.Equal(180f, ((GOBArc)prims[3]).Sweep);

      // a clockwise arc and a left-aligned text survive the way out and back
      f.Add(new GOBArc(new Point3F(0, 0, 0), 1f, 90f, -180f));
      f.Add(new GOBText(new Point2F(3, 4), "A", 2f));
      string outpath = Helpers.TempFile(".dxf");
      DXFFile2 w = new DXFFile2();
      w.GeometryToDXF(f);
      Assert.True(w.WriteToFile(outpath));
      // the text's alignment point (code 11) goes with its non-zero vertical alignment (73)
      string nl = Environment.NewLine;
      Assert.Contains(" 11" + nl + "3.0" + nl + " 21" + nl + "4.0", File.ReadAllText(outpath));
      GOBPrimitiveList back = Import(outpath).Layers["Default"].Primitives;
      // Six primitives come back: the four imported ones, then the added arc and text, so back[4]
      // is the clockwise arc.
      Assert.Equal(6, back.Count);
      Assert.Equal(2, ((GOBLine)back[0]).Points.Count);
      Assert.Equal(new Point3F(5, 5, 0), ((GOBCircle)back[1]).Center);
      GOBArc arc = (GOBArc)back[4];
      // A DXF arc always runs counter-clockwise, so a sweep of -180 from 90 comes back as 180 from
      // 270 or its equivalent. Start + 90 is then the middle of the arc, and the radius times its
      // cosine is 1 only when that middle lies on the right, since cos(360°) = 1.
      Assert.Equal(180f, arc.Sweep);
      // still the right half, as drawn
      Assert.Equal(1f, arc.Radius * (float)Math.Cos((arc.Start + 90) * Math.PI / 180), 4);
      Assert.Equal(new Point3F(3, 4, 0), ((GOBText)back[5]).P1);
    }

    [Fact]
    public void BlocksTextAndNumbersImportWhereTheyStand()
    {
      string path = Helpers.TempFile(".dxf");
      // An empty LAYER table comes first, and block B holds a line whose first end is the block's
      // base point (1,1).
      File.WriteAllText(path, Dxf("0 SECTION", "2 TABLES", "0 TABLE", "2 LAYER", "0 ENDTAB", "0 ENDSEC",
        "0 SECTION", "2 BLOCKS",
        "0 BLOCK", "8 0", "2 B", "10 1", "20 1", "30 0",
        "0 LINE", "8 0", "10 1", "20 1", "30 0", "11 3", "21 1", "31 0",
        "0 ENDBLK", "0 ENDSEC",
        "0 SECTION", "2 ENTITIES",
        "0 INSERT", "8 0", "2 B", "10 10", "20 10", "30 0", "50 90",
        "0 TEXT", "8 0", "10 0.5", "20 0", "30 0", "40 1", "1 {\\rtf1{\\fonttbl{\\f0;Bold}}Hello}",
        "0 LWPOLYLINE", "8 0", "90 2", "70 0", "10 0.5", "20 0", "10 2", "20 0",
        "0 ENDSEC", "0 EOF"));
      GOBPrimitiveList prims = null;
      string outpath = Helpers.TempFile(".dxf");
      Helpers.InCommaCulture(() =>
      {
        GOBFile f = Import(path);
        prims = f.Layers["Default"].Primitives;
        DXFFile2 w = new DXFFile2();
        w.GeometryToDXF(f);
        w.WriteToFile(outpath);
      });
      // the block's base point lands on the insertion point, turned a quarter about it
      GOBLine line = (GOBLine)prims[0];
      // Trace: the line (1,1)-(3,1) is shifted so the base point is at the origin, giving
      // (0,0)-(2,0). It is then turned 90° to (0,0)-(0,2) and placed at (10,10), giving
      // (10,10)-(10,12).
      Assert.Equal(10f, line.Points[0].X, 4);
      Assert.Equal(10f, line.Points[0].Y, 4);
      Assert.Equal(10f, line.Points[1].X, 4);
      Assert.Equal(12f, line.Points[1].Y, 4);
      // the font table is not text, and the text after it is
      GOBText text = (GOBText)prims[1];
      Assert.Equal("Hello", text.Text);
      // Reading exactly 0.5 inside InCommaCulture, and then finding 0.5 on a line of its own in
      // the written file, is what this case adds over the first.
      Assert.Equal(0.5f, text.P1.X);
      Assert.Equal(0.5f, ((GOBPolyLine)prims[2]).Points[0].Point.X);
      Assert.Contains(Environment.NewLine + "0.5" + Environment.NewLine, File.ReadAllText(outpath));

      // layers added to a file that was read get handles of their own
      DXFFile2 dxf = new DXFFile2();
      dxf.ReadFile(path);
      dxf.AddGOBLayer(new GOBLayer("A"));
      dxf.AddGOBLayer(new GOBLayer("B"));
      ArrayList layers = ((DXFSection)dxf.Section["TABLES"]).FindGroup("LAYER").Entities;
      DXFGroup a = (DXFGroup)layers[layers.Count - 2], b = (DXFGroup)layers[layers.Count - 1];
      // Code 5 holds the handle; the last two LAYER entries, the ones just added, must not share
      // one.
      Assert.NotEqual(a.GetString(5), b.GetString(5));
    }

    [Fact]
    public void LayerColoursUseTheColourIndex()
    {
      // Index 1 gives pure red. FindColor goes the other way: it gives 5 for blue, and a colour
      // taken from index 20 finds 20 again.
      Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0).ToArgb(), DXFColor.GetColor(1).ToArgb());
      Assert.Equal(5, DXFColor.FindColor(System.Drawing.Color.Blue));
      Assert.Equal(20, DXFColor.FindColor(DXFColor.GetColor(20)));
    }
  }
}
