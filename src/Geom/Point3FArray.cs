/*
 * Keeps an ordered, growable list of Point3F values in an ArrayList and exposes it as a
 * non-generic collection. Besides editing the list, it can project the points onto the XY plane as
 * PointF arrays for drawing, either directly or through a 3x3 or 4x4 matrix. It can also transform
 * the points with a 4x4 matrix and find their bounding box in 3D or 2D. Enumeration returns the
 * stored objects, so callers cast each item back to Point3F.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml.Serialization;

namespace Geom
{
  public class Point3FArray: ICollection
  {
    protected ArrayList _points;

    public Point3FArray() 
    {
      _points = new ArrayList();
    }

    /// <summary>
    /// Pre-fills the list with size undefined points, so the indexer can set indices 0 to size-1
    /// right away.
    /// </summary>
    public Point3FArray(int size)
    {
      _points = new ArrayList(size);
      for(int i=0;i<size;i++) 
      {
        _points.Add(Point3F.Undefined);
      } 
    }

    /// <summary>
    /// Cloning the list copies it rather than sharing the reference, so adding or removing points
    /// in one array leaves the other's count unchanged.
    /// </summary>
    public Point3FArray(Point3FArray p)
    {
      _points = (ArrayList) p._points.Clone();
    }

		#region Properties

    public Point3F this[int i] 
    {
      get 
      {
        return (Point3F) _points[i];
      }
      set
      {
        _points[i] = value;
      }
    }

    #endregion

		#region Public methods

    public void Clear()
    {
      _points.Clear();
    }

    public void Add(Point3F p)
    {
      _points.Add(p);
    }

    public void Add(Point2F p)
    {
      _points.Add(new Point3F(p.X, p.Y, 0.0f));
    }

    public Point3FArray Clone()
    {
      return new Point3FArray(this);
    }

    public PointF[] ToPointFArrayXY()
    {
      PointF[] pf_array = new PointF[_points.Count];
      int index = 0;
      foreach(Point3F p in _points) 
      {
        pf_array[index].X = p.X;
        pf_array[index].Y = p.Y;
        index++;
      }
      return pf_array;
    }

    /// <summary>
    /// Treats each point as a row vector multiplied by the matrix and keeps the first two result
    /// columns; the third column is not computed.
    /// </summary>
    public PointF[] ToPointFArrayXY(Matrix3x3F m)
    {
      PointF[] pf_array = new PointF[_points.Count];
      int index = 0;
      foreach(Point3F p in _points) 
      {
        pf_array[index].X = p.X * m.m11 + p.Y * m.m21 + p.Z * m.m31;
        pf_array[index].Y = p.X * m.m12 + p.Y * m.m22 + p.Z * m.m32;
        index++;
      }
      return pf_array;
    }

    /// <summary>
    /// Reads m as 16 floats in rows of four, with the point as a row vector and w = 1, so m[12] and
    /// m[13] add a translation to X and Y.
    /// </summary>
    public PointF[] ToPointFArrayXY(Matrix4x4F m)
    {
      PointF[] pf_array = new PointF[_points.Count];
      int index = 0;
      foreach(Point3F p in _points) 
      {
        pf_array[index].X = p.X*m.m[0] + p.Y*m.m[4] + p.Z*m.m[8] + m.m[12];
        pf_array[index].Y = p.X*m.m[1] + p.Y*m.m[5] + p.Z*m.m[9] + m.m[13];
        index++;
      }
      return pf_array;
    }    

    /// <summary>
    /// Builds a new list and then swaps it in, so the stored points are replaced by their products
    /// with m.
    /// </summary>
    public void MatrixMultipy(Matrix4x4F m)
    {
      ArrayList new_pts = new ArrayList(_points.Count);
      foreach(Point3F p in _points)
      {
        new_pts.Add(p * m);
      }
      _points = new_pts;
    }

    /// <summary>
    /// Seeds both corners from the first point and then widens them one axis at a time; an empty
    /// array gives all-NaN corners. Example: points (1,5,0) and (3,2,4) give min (1,2,0) and max
    /// (3,5,4).
    /// </summary>
    public void Extrema(ref Point3F min, ref Point3F max)
    {
      if(_points.Count == 0)
      {
        min.X = float.NaN;
        min.Y = float.NaN;
        min.Z = float.NaN;
        max.X = float.NaN;
        max.Y = float.NaN;
        max.Z = float.NaN;
        return;
      }

      min = (Point3F) _points[0];
      max = (Point3F) _points[0];
      foreach(Point3F p in _points)
      {
        if(p.X < min.X) min.X = p.X;
        if(p.Y < min.Y) min.Y = p.Y;
        if(p.Z < min.Z) min.Z = p.Z;
        if(p.X > max.X) max.X = p.X;
        if(p.Y > max.Y) max.Y = p.Y;
        if(p.Z > max.Z) max.Z = p.Z;
      }
    }

    public void Extrema(ref Point2F min, ref Point2F max)
    {
      if(_points.Count == 0)
      {
        min.X = float.NaN;
        min.Y = float.NaN;
        max.X = float.NaN;
        max.Y = float.NaN;
        return;
      }

      min = (Point2F) (Point3F) _points[0];
      max = min; // copy min into max
      foreach(Point3F p in _points)
      {
        if(p.X < min.X) min.X = p.X;
        if(p.Y < min.Y) min.Y = p.Y;
        if(p.X > max.X) max.X = p.X;
        if(p.Y > max.Y) max.Y = p.Y;
      }
    }

		#endregion

		#region ICollection Members

    public bool IsSynchronized => _points.IsSynchronized;

    public int Count => _points.Count;

    public void CopyTo(Array array, int index)
    {
      _points.CopyTo(array, index);
    }

    public object SyncRoot => _points.SyncRoot;

    #endregion

		#region IEnumerable Members

		public System.Collections.IEnumerator GetEnumerator()
    {
      return _points.GetEnumerator();
    }

		#endregion
	}
}
