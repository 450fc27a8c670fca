using System;

namespace Geom
{
  /// <summary>
  /// Circular arc: center, radius, and start and sweep in degrees. A negative sweep runs
  /// clockwise from the start.
  /// </summary>
  public struct Arc2F
  {
    public Point2F Center;
    public float Radius;
    public float Start;
    public float Sweep;

    public Arc2F(Point2F center, float radius, float start, float sweep)
    {
      Center = center;
      Radius = radius;
      Start = start;
      Sweep = sweep;
    }

    /// <summary>
    /// Arc around center from p1 towards p2, the shorter way round (sweep within -180..180).
    /// </summary>
    public Arc2F(Point2F center, Point2F p1, Point2F p2)
    {
      Center = center;
      Radius = center.DistanceTo(p1);
      Start = _Angle(center, p1);
      Sweep = _Angle(center, p2) - Start;
      if(Sweep > 180f) Sweep -= 360f;
      if(Sweep <= -180f) Sweep += 360f;
    }

    /// <summary>
    /// Arc from p1 to p2 sweeping the given degrees, as a polyline bulge gives it (bulge =
    /// tan(sweep/4)); a positive sweep runs counter-clockwise.
    /// </summary>
    public Arc2F(Point2F p1, Point2F p2, float sweepDegrees)
    {
      double sweep = sweepDegrees * Math.PI / 180.0;
      double cx = p2.X - p1.X, cy = p2.Y - p1.Y;
      double chord = Math.Sqrt(cx * cx + cy * cy);
      // The center lies on the chord's left normal for a counter-clockwise arc, at (chord/2) /
      // tan(sweep/2) from the chord's middle; the sign of the sweep takes it to the other side.
      double d = (chord / 2.0) / Math.Tan(sweep / 2.0);
      Center = new Point2F(
        (float) ((p1.X + p2.X) / 2.0 - cy / chord * d),
        (float) ((p1.Y + p2.Y) / 2.0 + cx / chord * d));
      Radius = (float) Math.Abs(chord / 2.0 / Math.Sin(sweep / 2.0));
      Start = _Angle(Center, p1);
      Sweep = sweepDegrees;
    }

    public Point2F P1
    {
      get
      {
        return PointAt(Start);
      }
    }

    public Point2F P2
    {
      get
      {
        return PointAt(Start + Sweep);
      }
    }

    private Point2F PointAt(float degrees)
    {
      double a = degrees * Math.PI / 180.0;
      return new Point2F((float) (Center.X + Radius * Math.Cos(a)), (float) (Center.Y + Radius * Math.Sin(a)));
    }

    private static float _Angle(Point2F center, Point2F p)
    {
      return (float) (Math.Atan2(p.Y - center.Y, p.X - center.X) * 180.0 / Math.PI);
    }

    /// <summary>
    /// Direction of travel at the end point.
    /// </summary>
    public Vector2F P2Tangent()
    {
      double a = (Start + Sweep) * Math.PI / 180.0;
      float s = Sweep < 0f ? -1f : 1f;
      return new Vector2F((float) -Math.Sin(a) * s, (float) Math.Cos(a) * s);
    }

    /// <summary>
    /// True when the direction (in degrees) from the center lies within the arc's sweep.
    /// </summary>
    public bool AngleWithinArc(float degrees)
    {
      const double tol = 1e-3;
      double diff = degrees - Start;
      if(Sweep < 0f) diff = -diff;
      diff %= 360.0;
      if(diff < 0.0) diff += 360.0;
      if(diff > 360.0 - tol) diff = 0.0;
      return diff <= Math.Abs(Sweep) + tol;
    }

    private bool PointWithinArc(Point2F p)
    {
      return !p.IsUndefined && AngleWithinArc(_Angle(Center, p));
    }

    /// <summary>
    /// The points where the segment crosses the arc, as p1 and p2; each is Undefined where there
    /// is none.
    /// </summary>
    public Line2F LineIntersect(Line2F line)
    {
      Line2F hits = Line2F.Undefined;
      double dx = line.p2.X - line.p1.X, dy = line.p2.Y - line.p1.Y;
      double fx = line.p1.X - Center.X, fy = line.p1.Y - Center.Y;
      double a = dx * dx + dy * dy;
      double b = 2.0 * (fx * dx + fy * dy);
      double c = fx * fx + fy * fy - (double) Radius * Radius;
      double disc = b * b - 4.0 * a * c;
      if(a == 0.0 || disc < 0.0 || double.IsNaN(disc)) return hits;
      disc = Math.Sqrt(disc);
      const double tol = 1e-5;
      double[] ts = { (-b - disc) / (2.0 * a), (-b + disc) / (2.0 * a) };
      for(int i = 0; i < 2; i++)
      {
        if(i == 1 && disc == 0.0) break;
        if(ts[i] < -tol || ts[i] > 1.0 + tol) continue;
        Point2F p = new Point2F((float) (line.p1.X + ts[i] * dx), (float) (line.p1.Y + ts[i] * dy));
        if(!PointWithinArc(p)) continue;
        if(i == 0) hits.p1 = p; else hits.p2 = p;
      }
      return hits;
    }

    /// <summary>
    /// The points where the two arcs cross, as p1 and p2; each is Undefined where there is none.
    /// </summary>
    public Line2F ArcIntersect(Arc2F arc)
    {
      Line2F hits = Line2F.Undefined;
      double dx = arc.Center.X - Center.X, dy = arc.Center.Y - Center.Y;
      double d = Math.Sqrt(dx * dx + dy * dy);
      if(d == 0.0 || d > Radius + arc.Radius || d < Math.Abs(Radius - arc.Radius) || double.IsNaN(d)) return hits;
      double a = (d * d + (double) Radius * Radius - (double) arc.Radius * arc.Radius) / (2.0 * d);
      double h = Math.Sqrt(Math.Max(0.0, (double) Radius * Radius - a * a));
      double mx = Center.X + a * dx / d, my = Center.Y + a * dy / d;
      Point2F q1 = new Point2F((float) (mx - h * dy / d), (float) (my + h * dx / d));
      Point2F q2 = new Point2F((float) (mx + h * dy / d), (float) (my - h * dx / d));
      if(PointWithinArc(q1) && arc.PointWithinArc(q1)) hits.p1 = q1;
      if(h > 0.0 && PointWithinArc(q2) && arc.PointWithinArc(q2)) hits.p2 = q2;
      return hits;
    }

    /// <summary>
    /// Distance from p to the nearest point of the arc.
    /// </summary>
    public float DistanceToPoint(Point2F p)
    {
      if(PointWithinArc(p))
      {
        return Math.Abs(p.DistanceTo(Center) - Radius);
      }
      return Math.Min(p.DistanceTo(P1), p.DistanceTo(P2));
    }

    public override string ToString()
    {
      return string.Format("c=({0}) r={1} a={2} b={3}", Center, Radius, Start, Sweep);
    }
  }
}
