/*
 * A 3D point in double precision whose coordinates serialize to XML as the attributes X, Y and Z.
 * A NaN in any coordinate marks the point as undefined.
 */
using System.Xml.Serialization;

namespace Geom
{
	public struct Point3D
	{
    [XmlAttribute("X")]
    public double X;

    [XmlAttribute("Y")]
    public double Y;
    
    [XmlAttribute("Z")]
    public double Z;

    public Point3D(double xval, double yval, double zval)
    {
      X = xval;
      Y = yval;
      Z = zval;
    }

    public static Point3D Undefined
    {
      get
      {
        return new Point3D(double.NaN, double.NaN, double.NaN);
      }
    }

    [XmlIgnore()]
    public bool IsUndefined
    {
      get
      {
        // One NaN is enough, so a point that is only partly set also counts as undefined.
        return (double.IsNaN(X) || double.IsNaN(Y) || double.IsNaN(Z));
      }
    }

    public override string ToString()
    {
      return string.Format("{0},{1},{2}", X, Y, Z);
    }
  }
}
