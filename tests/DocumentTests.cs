/*
 * Tests the document model. Helpers.ReadText parses a text format with one command per line into
 * layers and primitives, and it writes any errors into a StringBuilder, each prefixed with the
 * number of the failing line. A saved document is opened into a fresh GOBFile to check that
 * shapes, text and machine operations survive the trip, including under a comma-decimal culture.
 * Further tests cover flattening a spline into a polyline and the extents of an arc.
 */
using System;
using System.Drawing;
using System.Text;
using CAM;
using Geom;
using Xunit;

namespace gob.Tests
{
  public class DocumentTests
  {
    /// <summary>
    /// Six lines give one layer and five primitives: the layer line sets a colour from 0..1
    /// fractions, so 0,0,1 is pure blue, and the arc runs from a=0 with b=90, which reads back as a
    /// 90 degree sweep.
    /// </summary>
    const string Shapes = "layer outline color=0,0,1\nline 0,0 10,0 10,5\ncircle 5,5 r=2\nrect 0,0 20,10\npoints 1,1 2,2\narc 0,0 r=1 a=0 b=90\n";

    [Fact]
    public void TextGeometryGivesEachPrimitive()
    {
      StringBuilder errs = new StringBuilder();
      // ReadText reports problems through errs instead of throwing, so an empty errs means every
      // line parsed.
      GOBFile f = Helpers.ReadText(Shapes, errs);
      Assert.Equal("", errs.ToString());
      GOBLayer layer = f.Layers["outline"];
      Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), layer.Color.ToArgb());
      Assert.Equal(5, layer.Primitives.Count);
      GOBLine line = (GOBLine)layer.Primitives[0];
      Assert.Equal(3, line.Points.Count);
      // The circle is written with r=2 and stored as a diameter of 4.
      Assert.Equal(4f, ((GOBCircle)layer.Primitives[1]).Diameter);
      GOBRectangle rect = (GOBRectangle)layer.Primitives[2];
      Assert.Equal(20f, rect.Width);
      Assert.Equal(10f, rect.Height);
      Assert.Equal(2, ((GOBPoints)layer.Primitives[3]).Points.Count);
      PointF min = PointF.Empty, max = PointF.Empty;
      // The union of all extents is the rectangle: the circle at 5,5 with r=2 spans 3..7, and the
      // quarter arc of radius 1 spans 0..1, so min is (0,0) and max is (20,10).
      f.GetExtents(ref min, ref max);
      Assert.Equal(new PointF(0, 0), min);
      Assert.Equal(new PointF(20, 10), max);
    }

    [Fact]
    public void LayerLinesSetColourFractionsAndSwitchToAnExistingLayer()
    {
      StringBuilder errs = new StringBuilder();
      // Each fraction is scaled by 255 and rounded: 0.5 gives 127.5→128, 0.25 gives 63.75→64 and
      // 0.05 gives 12.75→13. The second layer line has no options, so it only switches to Default,
      // where the following line is placed.
      GOBFile f = Helpers.ReadText("layer A color=0.5,0.25,0.05\nlayer Default\nline 0,0 1,1\n", errs);
      Color c = f.Layers["A"].Color;
      Assert.Equal(new[] { 128, 64, 13 }, new int[] { c.R, c.G, c.B });
      Assert.Single(f.Layers["Default"].Primitives);
      Assert.Same(f.Layers["Default"], f.ActiveLayer);
    }

    /// <summary>
    /// Each case breaks one rule: too few points, a token that is not a number, a circle without
    /// r=, an extra point, three rectangle corners, points with none given, and an unknown layer
    /// option.
    /// </summary>
    [Theory]
    [InlineData("line 0,0")]
    [InlineData("line 0,0 x")]
    [InlineData("circle 5,5")]
    [InlineData("circle 5,5 6,6 r=1")]
    [InlineData("rect 0,0 1,1 2,2")]
    [InlineData("points")]
    [InlineData("layer A pen")]
    public void BadLinesReportTheirLineNumber(string bad)
    {
      StringBuilder errs = new StringBuilder();
      GOBFile f = Helpers.ReadText("line 0,0 1,1\n" + bad + "\n", errs);
      Assert.StartsWith("Line=2 : ", errs.ToString());
    }

    [Fact]
    public void SavedDocumentReadsBackItsShapesAndMachineOps()
    {
      // The trailing layer line makes Default active, so the text added by f.Add lands there,
      // which the check on reload depends on.
      GOBFile f = Helpers.ReadText(Shapes + "layer Default\n", new StringBuilder());
      f.Add(new GOBText(new Point2F(1, 2), "Hi", 5f));
      GOBPrimitiveList sel = new GOBPrimitiveList();
      // Index 2 is the rectangle. The operation refers to it by primitive id, and after reopening
      // FindPrimitive must resolve that id to the reloaded rectangle.
      sel.Add(f.Layers["outline"].Primitives[2]);
      MachineOp mop = new MachineOp(f, sel);
      mop.InsideOutside = InsideOutside.Inside;
      f.MachineOps.Add(mop);
      string path = Helpers.TempFile(".gob");
      Assert.True(f.Save(path));

      GOBFile g = new GOBFile();
      Assert.True(g.Open(path));
      GOBPrimitiveList prims = g.Layers["outline"].Primitives;
      Assert.Equal(new Point3F(10, 5, 0), ((GOBLine)prims[0]).Points[2]);
      Assert.Equal(new Point3F(5, 5, 0), ((GOBCircle)prims[1]).Center);
      Assert.Equal(4f, ((GOBCircle)prims[1]).Diameter);
      Assert.Equal(20f, ((GOBRectangle)prims[2]).Width);
      Assert.Equal(new Point3F(2, 2, 0), ((GOBPoints)prims[3]).Points[1]);
      Assert.Equal(90f, ((GOBArc)prims[4]).Sweep);
      Assert.Equal("Hi", ((GOBText)g.Layers["Default"].Primitives[0]).Text);
      MachineOp back = g.MachineOps[0];
      Assert.Equal(InsideOutside.Inside, back.InsideOutside);
      // SpindleDirection is never set on mop, so CW is the value it starts with, and that value is
      // saved and read back.
      Assert.Equal(SpindleDirection.CW, back.SpindleDirection);
      Assert.Same(prims[2], g.FindPrimitive(back.PrimitiveIds[0]));
    }

    [Fact]
    public void SplineBecomesAPolyLineWithinItsTolerance()
    {
      GOBSpline spline = new GOBSpline();
      // A degree-3 spline with clamped knots 0,0,0,0,1,1,1,1 and unit weights is the cubic Bezier
      // of its four control points.
      spline.Degree = 3;
      float[] xy = { 0, 0, 3, 10, 7, -10, 10, 0 };
      for (int i = 0; i < 8; i += 2) spline.ControlPoints.Add(new Point3F(xy[i], xy[i + 1], 0));
      spline.Knots = new float[] { 0, 0, 0, 0, 1, 1, 1, 1 };
      spline.Weights = new float[] { 1, 1, 1, 1 };
      GOBPolyLine pl = spline.ToPolyLineNew(0.1f);
      // every point of the curve (a Bezier for these knots) lies within 0.1 of a line or arc
      for (float t = 0; t <= 1; t += 0.0025f)
      {
        // These are the Bernstein terms with u = 1-t. The first control point is the origin, so
        // its term drops out. At t=0.5, b1 = b2 = 0.375, giving x = 1.125+2.625+1.25 = 5 and y =
        // 0.
        float u = 1 - t, b1 = 3 * u * u * t, b2 = 3 * u * t * t;
        Point2F p = new Point2F(b1 * 3 + b2 * 7 + t * t * t * 10, b1 * 10 - b2 * 10);
        float best = float.MaxValue;
        for (int i = 0; i + 1 < pl.Points.Count; i++)
        {
          PolyLineItem a = pl.Points[i], b = pl.Points[i + 1];
          // A bulge is the tangent of a quarter of the included angle, so atan(bulge)*720/π gives
          // that angle in degrees: a bulge of 1 is 4·45 = 180, a half circle. The smallest
          // distance over all segments is kept.
          best = Math.Min(best, a.Bulge == 0 ? new Line2F((Point2F)a.Point, (Point2F)b.Point).DistanceToLine(p)
            : new Arc2F((Point2F)a.Point, (Point2F)b.Point, (float)(Math.Atan(a.Bulge) * 720 / Math.PI)).DistanceToPoint(p));
        }
        // On failure the message carries the parameter t and the distance found.
        Assert.True(best <= 0.1f, t + ": " + best);
      }

      // a new spline has nothing to draw yet
      using (MainForm form = new MainForm())
      using (Bitmap bmp = new Bitmap(10, 10))
      using (Graphics g = Graphics.FromImage(bmp))
        new GOBSpline().Paint(form.GeometryView, g, Pens.Black);
    }

    [Fact]
    public void DocumentsReadAndSaveTheSameOnACommaMachine()
    {
      // InCommaCulture runs the body under a culture whose decimal separator is a comma, so 0.5,
      // 1.5 and 2.5 only survive if writing and reading do not depend on the culture.
      Helpers.InCommaCulture(() =>
      {
        GOBFile f = Helpers.ReadText("circle 0.5,1.5 r=2.5\narc 0,0 r=1.5 a=0 b=90\n", new StringBuilder());
        string path = Helpers.TempFile(".gob");
        Assert.True(f.Save(path));
        GOBFile g = new GOBFile();
        Assert.True(g.Open(path));
        GOBCircle c = (GOBCircle)g.ActiveLayer.Primitives[0];
        Assert.Equal(new Point3F(0.5f, 1.5f, 0), c.Center);
        // r=2.5 comes back as a diameter of 5.
        Assert.Equal(5f, c.Diameter);
        Assert.Equal(1.5f, ((GOBArc)g.ActiveLayer.Primitives[1]).Radius);
      });
    }

    [Fact]
    public void ArcExtentsIncludeOnlyTheAxesItCrosses()
    {
      // the right half of a unit circle
      GOBArc arc = new GOBArc(new Point3F(0, 0, 0), 1f, 270f, 180f);
      PointF min = PointF.Empty, max = PointF.Empty;
      // A start of 270 with a sweep of 180 runs through 0° but not 180°. So max.X takes 1 from the
      // crossed axis, while min.X stays at 0 from the endpoints (0,-1) and (0,1) rather than -1.
      arc.GetExtents(ref min, ref max);
      Assert.Equal(0f, min.X, 4);
      Assert.Equal(1f, max.X, 4);
      Assert.Equal(-1f, min.Y, 4);
      Assert.Equal(1f, max.Y, 4);
    }
  }
}
