/*
 * Holds a single-precision 2D point and uses NaN in either component to mark an unknown position.
 * It converts to and from comma-separated text in the invariant culture, so the decimal point does
 * not depend on the user's locale.
 */
using System;

namespace Geom
{
  /// <summary>
  /// Single-precision 2D point; NaN components mean undefined.
  /// </summary>
  public struct Point2F
  {
    public float X;
    public float Y;

    public Point2F(float xval, float yval)
    {
      X = xval;
      Y = yval;
    }

    public static Point2F Undefined
    {
      get
      {
        return new Point2F(float.NaN, float.NaN);
      }
    }

    public bool IsUndefined
    {
      get
      {
        return (float.IsNaN(X) || float.IsNaN(Y));
      }
    }

    /// <summary>
    /// Reads an "x,y" token of the text-geometry format.
    /// </summary>
    public static Point2F Parse(string s)
    {
      // Any count other than two comma-separated parts throws, so "1" and "1,2,3" are both
      // rejected; a part that is not a number throws from float.Parse instead.
      string[] parts = s.Split(',');
      if(parts.Length != 2)
      {
        throw new FormatException(string.Format("Invalid point '{0}'", s));
      }
      return new Point2F(float.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
    }

    public float DistanceTo(Point2F p)
    {
      return (float) Math.Sqrt((p.X - X) * (p.X - X) + (p.Y - Y) * (p.Y - Y));
    }

    public override string ToString()
    {
      return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", X, Y);
    }
  }
}
