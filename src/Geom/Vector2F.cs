/*
 * A 2D float vector with length, angle, unit and normal vectors, dot product and determinant. It
 * can be built from two points, or from a line's endpoints, as end minus start. NaN components
 * mark it as undefined.
 */
using System;

namespace Geom
{
  public struct Vector2F
  {
    public float X;
    public float Y;

    public Vector2F(float xval, float yval)
    {
      X = xval;
      Y = yval;
    }

    public Vector2F(Point2F p1, Point2F p2)
    {
      X = p2.X - p1.X;
      Y = p2.Y - p1.Y;
    }

    public Vector2F(Line2F line) : this(line.p1, line.p2)
    {
      
    }

    public static Vector2F Undefined
    {
      get
      {
        return new Vector2F(float.NaN, float.NaN);
      }
    }

    public bool IsUndefined
    {
      get
      {
        return (float.IsNaN(X) || float.IsNaN(Y));
      }
    }

    public float Length
    {
      get
      {
        // An undefined vector reports zero length, so Unit returns Undefined both for it and for
        // the zero vector.
        if(IsUndefined) return 0.0f;
        return (float) Math.Sqrt(X * X + Y * Y);
      }
    }

    /// <summary>
    /// Result is in radians, from -π to π as Atan2 gives it; straight down is -π/2.
    /// </summary>
    public float Angle
    {
      get
      {
        if(X == 0.0 && Y > 0.0) return (float) (Math.PI / 2.0);
        if(X == 0.0 && Y < 0.0) return (float) (-Math.PI / 2.0);
        return (float) Math.Atan2(Y, X);
      }
    }

    public Vector2F Unit()
    {
      if(Length == 0.0)
      {
        return Vector2F.Undefined;
      }
      else
      {
        // Example: (3,4) has length 5 and becomes (0.6, 0.8).
        return new Vector2F(X/Length, Y/Length);
      }
    }

    /// <summary>
    /// Turns the vector a quarter turn clockwise, so (1,0) becomes (0,-1).
    /// </summary>
    public Vector2F Normal()
    {
      return new Vector2F(Y, -X);
    }

    public static float DotProduct(Vector2F a, Vector2F b)
    {
      return a.X * b.X + a.Y * b.Y;
    }

    /// <summary>
    /// This is the Z part of the 2D cross product. It is positive when b lies counter-clockwise
    /// from a and zero when the two are parallel.
    /// </summary>
    public static float Determinant(Vector2F a, Vector2F b)
    {
      return a.X * b.Y - a.Y * b.X;
    }

    public override string ToString()
    {
      return string.Format("({0},{1})", X, Y);
    }

    public static explicit operator Point2F(Vector2F p)
    {
      return new Point2F(p.X, p.Y);
    }
  }
}
