/*
 * Holds a single-precision 3D point with value arithmetic, transforms by 4x4 and 3x3 matrices,
 * exact equality and a text form that Parse reads back. X, Y and Z serialize as XML attributes,
 * while IsUndefined is kept out of the XML. Turning a Point3F into a Point2F drops Z and must be
 * written as an explicit cast. A Point2F widens implicitly with Z set to 0, so a 2D point can be
 * passed wherever a Point3F is expected.
 */
using System;
using System.Xml.Serialization;

namespace Geom
{
  /// <summary>
  /// Single-precision 3D point; NaN components mean undefined.
  /// </summary>
  public struct Point3F
  {
    [XmlAttribute("X")]
    public float X;

    [XmlAttribute("Y")]
    public float Y;

    [XmlAttribute("Z")]
    public float Z;

    public Point3F(float xval, float yval, float zval)
    {
      X = xval;
      Y = yval;
      Z = zval;
    }

    public Point3F(Point2F p, float zval)
    {
      X = p.X;
      Y = p.Y;
      Z = zval;
    }

    public static Point3F Undefined
    {
      get
      {
        return new Point3F(float.NaN, float.NaN, float.NaN);
      }
    }

    [XmlIgnore()]
    public bool IsUndefined
    {
      get
      {
        return (float.IsNaN(X) || float.IsNaN(Y) || float.IsNaN(Z));
      }
    }

    /// <summary>
    /// Reads the "x,y,z" form that ToString writes.
    /// </summary>
    public static Point3F Parse(string s)
    {
      string[] parts = s.Split(',');
      if(parts.Length != 3)
      {
        throw new FormatException(string.Format("Invalid point '{0}'", s));
      }
      return new Point3F(float.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture),
        float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture));
    }

    public static float Distance(Point3F a, Point3F b)
    {
      float dx = b.X - a.X;
      float dy = b.Y - a.Y;
      float dz = b.Z - a.Z;
      return (float) Math.Sqrt(dx * dx + dy * dy + dz * dz);
    }

    public static Point3F operator +(Point3F a, Point3F b)
    {
      return new Point3F(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    }

    public static Point3F operator -(Point3F a, Point3F b)
    {
      return new Point3F(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    /// <summary>
    /// Component-wise scale.
    /// </summary>
    public static Point3F operator *(Point3F a, Point3F b)
    {
      return new Point3F(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
    }

    /// <summary>
    /// Row vector times matrix, with the translation in m[12], m[13] and m[14].
    /// </summary>
    public static Point3F operator *(Point3F p, Matrix4x4F m)
    {
      // The translation is added once, as for a homogeneous w of 1, and nothing is divided by w;
      // for example, with an identity 3x3 block and m[12..14] = (5, 0, 0), the point (1, 2, 3)
      // becomes (6, 2, 3).
      return new Point3F(
        p.X * m.m[0] + p.Y * m.m[4] + p.Z * m.m[8] + m.m[12],
        p.X * m.m[1] + p.Y * m.m[5] + p.Z * m.m[9] + m.m[13],
        p.X * m.m[2] + p.Y * m.m[6] + p.Z * m.m[10] + m.m[14]);
    }

    /// <summary>
    /// Row vector times matrix in the XY plane, as Point3FArray.ToPointFArrayXY does; Z is kept.
    /// </summary>
    public static Point3F operator *(Point3F p, Matrix3x3F m)
    {
      // Z feeds X and Y through m31 and m32 but passes through unchanged itself, so the third
      // column of m (m13, m23, m33) is never read.
      return new Point3F(
        p.X * m.m11 + p.Y * m.m21 + p.Z * m.m31,
        p.X * m.m12 + p.Y * m.m22 + p.Z * m.m32,
        p.Z);
    }

    public static bool operator ==(Point3F a, Point3F b)
    {
      // The comparison is exact: NaN never equals itself, so two undefined points compare unequal
      // under both == and Equals.
      return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    }

    public static bool operator !=(Point3F a, Point3F b)
    {
      return !(a == b);
    }

    public override bool Equals(object o)
    {
      return (o is Point3F) && this == (Point3F) o;
    }

    public override int GetHashCode()
    {
      // XOR is order-blind, so points whose components are permuted, such as (1,2,3) and (3,2,1),
      // get the same code.
      return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
    }

    public override string ToString()
    {
      return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    public static explicit operator Point2F(Point3F p)
    {
      return new Point2F(p.X, p.Y);
    }

    public static implicit operator Point3F(Point2F p)
    {
      return new Point3F(p.X, p.Y, 0.0f);
    }
  }
}
