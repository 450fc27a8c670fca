using System;

namespace Geom
{
  /// <summary>
  /// 4x4 transform for row vectors (point times matrix), translation in m[12], m[13] and m[14].
  /// </summary>
  public class Matrix4x4F
  {
    public float[] m;

    public Matrix4x4F()
    {
      m = new float[16];
      m[0] = m[5] = m[10] = m[15] = 1.0f;
    }

    /// <summary>
    /// Multiplies this matrix on the right by r, in place.
    /// </summary>
    private void PostMultiply(float[] r)
    {
      float[] res = new float[16];
      for(int i = 0; i < 4; i++)
      {
        for(int j = 0; j < 4; j++)
        {
          float sum = 0.0f;
          for(int k = 0; k < 4; k++)
          {
            sum += m[i * 4 + k] * r[k * 4 + j];
          }
          res[i * 4 + j] = sum;
        }
      }
      m = res;
    }

    public void RotX(float angle)
    {
      float c = (float) Math.Cos(angle), s = (float) Math.Sin(angle);
      PostMultiply(new float[] { 1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, 0, 0, 0, 1 });
    }

    public void RotY(float angle)
    {
      float c = (float) Math.Cos(angle), s = (float) Math.Sin(angle);
      PostMultiply(new float[] { c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1 });
    }

    public void Translate(float dx, float dy, float dz)
    {
      m[12] += dx;
      m[13] += dy;
      m[14] += dz;
    }
  }
}
