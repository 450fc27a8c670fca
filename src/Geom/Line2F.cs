using System;

namespace Geom
{
  /// <summary>
  /// Line segment from p1 to p2.
  /// </summary>
  public struct Line2F
  {
    public Point2F p1;
    public Point2F p2;

    public Line2F(Point2F a, Point2F b)
    {
      p1 = a;
      p2 = b;
    }

    public Line2F(float x1, float y1, float x2, float y2)
    {
      p1 = new Point2F(x1, y1);
      p2 = new Point2F(x2, y2);
    }

    public static Line2F Undefined
    {
      get
      {
        return new Line2F(Point2F.Undefined, Point2F.Undefined);
      }
    }

    public float Length()
    {
      return p1.DistanceTo(p2);
    }

    /// <summary>
    /// The point where the two segments cross, or Undefined where they are parallel or do not
    /// reach each other. Ends that touch within a small tolerance count as crossing.
    /// </summary>
    public static Point2F Intersect(Line2F a, Line2F b)
    {
      double dax = a.p2.X - a.p1.X, day = a.p2.Y - a.p1.Y;
      double dbx = b.p2.X - b.p1.X, dby = b.p2.Y - b.p1.Y;
      double det = dax * dby - day * dbx;
      if(Math.Abs(det) < 1e-12 || double.IsNaN(det))
      {
        return Point2F.Undefined;
      }
      double ex = b.p1.X - a.p1.X, ey = b.p1.Y - a.p1.Y;
      double t = (ex * dby - ey * dbx) / det;
      double u = (ex * day - ey * dax) / det;
      const double tol = 1e-5;
      if(t < -tol || t > 1 + tol || u < -tol || u > 1 + tol)
      {
        return Point2F.Undefined;
      }
      return new Point2F((float) (a.p1.X + t * dax), (float) (a.p1.Y + t * day));
    }

    /// <summary>
    /// Distance from p to the nearest point of the segment.
    /// </summary>
    public float DistanceToLine(Point2F p)
    {
      double dx = p2.X - p1.X, dy = p2.Y - p1.Y;
      double len2 = dx * dx + dy * dy;
      double t = 0.0;
      if(len2 > 0.0)
      {
        t = ((p.X - p1.X) * dx + (p.Y - p1.Y) * dy) / len2;
        t = Math.Max(0.0, Math.Min(1.0, t));
      }
      return p.DistanceTo(new Point2F((float) (p1.X + t * dx), (float) (p1.Y + t * dy)));
    }

    public override string ToString()
    {
      return string.Format("({0})-({1})", p1, p2);
    }
  }
}
