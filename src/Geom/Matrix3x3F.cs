using System;

namespace Geom
{
  /// <summary>
  /// 2D transform for row vectors: x' = x*m11 + y*m21 + z*m31, y' = x*m12 + y*m22 + z*m32.
  /// </summary>
  public struct Matrix3x3F
  {
    public float m11, m12;
    public float m21, m22;
    public float m31, m32;

    /// <summary>
    /// Counter-clockwise rotation about the origin by the given radians.
    /// </summary>
    public static Matrix3x3F RotationZ(float angle)
    {
      Matrix3x3F r = new Matrix3x3F();
      r.m11 = (float) Math.Cos(angle);
      r.m12 = (float) Math.Sin(angle);
      r.m21 = -r.m12;
      r.m22 = r.m11;
      return r;
    }
  }
}
