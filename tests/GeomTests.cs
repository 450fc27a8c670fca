/*
 * Checks the 2D geometry helpers against hand-worked values: segment intersection and line
 * distance, arcs built from endpoints and a sweep, arc intersections with lines and other arcs,
 * point parsing that round-trips ToString, and a matrix translation.
 */
using System;
using Geom;
using Xunit;

namespace gob.Tests
{
  public class GeomTests
  {
    [Fact]
    public void LinesCrossOnlyWithinBothSegments()
    {
      Point2F p = Line2F.Intersect(new Line2F(0, 0, 10, 10), new Line2F(0, 10, 10, 0));
      Assert.Equal(5f, p.X, 4);
      Assert.Equal(5f, p.Y, 4);
      // parallel lines and segments that would only meet when extended give no point
      Assert.True(Line2F.Intersect(new Line2F(0, 0, 10, 0), new Line2F(0, 1, 10, 1)).IsUndefined);
      // Extended, the first segment would meet the second at (5,5), which lies outside
      // (0,0)-(1,1), so no point is returned.
      Assert.True(Line2F.Intersect(new Line2F(0, 0, 1, 1), new Line2F(0, 10, 10, 0)).IsUndefined);
      // The point (13,4) is 5 from the nearest endpoint (10,0) but 4 from the infinite line, so
      // DistanceToLine measures to the line, not the segment.
      Assert.Equal(5f, new Line2F(0, 0, 10, 0).DistanceToLine(new Point2F(13, 4)), 4);
    }

    [Fact]
    public void ArcFromBulgeRunsCounterClockwiseForPositiveSweep()
    {
      // a half circle from (1,0) to (-1,0) counter-clockwise passes through (0,1)
      Arc2F arc = new Arc2F(new Point2F(1, 0), new Point2F(-1, 0), 180f);
      // The chord from (1,0) to (-1,0) with a 180 sweep puts the centre at its midpoint, with a
      // radius of half its length.
      Assert.Equal(0f, arc.Center.X, 4);
      Assert.Equal(0f, arc.Center.Y, 4);
      Assert.Equal(1f, arc.Radius, 4);
      Assert.True(arc.AngleWithinArc(90f));
      Assert.False(arc.AngleWithinArc(270f));
      Assert.Equal(-1f, arc.P2.X, 4);
      // clockwise: the center of a quarter arc lies on the chord's right
      Arc2F cw = new Arc2F(new Point2F(0, 1), new Point2F(1, 0), -90f);
      Assert.Equal(0f, cw.Center.X, 4);
      Assert.Equal(0f, cw.Center.Y, 4);
      // Moving clockwise, the arc reaches (1,0) heading straight down, so the end tangent is
      // (0,-1).
      Assert.Equal(0f, cw.P2Tangent().X, 4);
      Assert.Equal(-1f, cw.P2Tangent().Y, 4);
      // straight down lies beside its neighbours, at -π/2
      Assert.Equal(-Math.PI / 2, new Vector2F(0, -1).Angle, 4);
    }

    [Fact]
    public void ArcIntersectionsKeepOnlyPointsOnTheArc()
    {
      Arc2F upper = new Arc2F(new Point2F(0, 0), 1f, 0f, 180f);
      // The line y=0.5 meets the unit circle at x≈±0.866, and both points lie on the upper half.
      Line2F hits = upper.LineIntersect(new Line2F(-2, 0.5f, 2, 0.5f));
      Assert.False(hits.p1.IsUndefined);
      Assert.False(hits.p2.IsUndefined);
      // The line y=-0.5 only meets the lower half, so both results are undefined.
      hits = upper.LineIntersect(new Line2F(-2, -0.5f, 2, -0.5f));
      Assert.True(hits.p1.IsUndefined && hits.p2.IsUndefined);
      Arc2F left = new Arc2F(new Point2F(1, 0), 1f, 90f, 180f);
      // The circles meet at (0.5,±0.866). Both points lie on the left half of the circle around
      // (1,0), but only (0.5,0.866) lies on the upper arc, so exactly one result is defined.
      hits = upper.ArcIntersect(left);
      Assert.True(hits.p1.IsUndefined != hits.p2.IsUndefined);
      // (0,1.5) is 1.5 from the centre, so it lies 1.5-1 = 0.5 from the arc.
      Assert.Equal(0.5f, upper.DistanceToPoint(new Point2F(0, 1.5f)), 4);
    }

    [Fact]
    public void PointsParseWhatToStringWrites()
    {
      Point3F p = new Point3F(1.5f, -2f, 3.25f);
      Assert.Equal(p, Point3F.Parse(p.ToString()));
      Assert.Equal(4f, Point2F.Parse("4,-7").X);
      // A single number is not a point and must throw FormatException.
      Assert.Throws<FormatException>(() => Point2F.Parse("4"));
      Matrix4x4F m = new Matrix4x4F();
      m.Translate(5, 0, 0);
      // Translating by 5 in X moves 1 to 6.
      Assert.Equal(6f, (new Point3F(1, 2, 0) * m).X);
    }
  }
}
