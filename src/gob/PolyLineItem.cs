using System.Xml.Serialization;
using Geom;

namespace gob
{
	public struct PolyLineItem
	{
		[XmlIgnoreAttribute]
		public Geom.Point3F Point;
		/// <summary>
		/// The bulge is saved as attribute "b" and is left out of the XML when it is 0.
		/// </summary>
		[XmlAttributeAttribute("b"),
		 System.ComponentModel.DefaultValueAttribute(0.0f)]
		public float Bulge;

		public PolyLineItem (Point3F p, float bulge)
		{
			Point = p; Bulge = bulge;
		}

		/// <summary>
		/// default constructor for PolyLineItem
		/// </summary>
		/// <param name="p2">2D point with zero Z</param>
		/// <param name="b">bulge</param>
		public PolyLineItem(Geom.Point2F p2, float b) {
			Point = new Geom.Point3F(p2, 0f);
			Bulge = b;
		}

		/// <summary>
		/// constructor for PolyLineItem
		/// </summary>
		/// <param name="p">point</param>
		/// <param name="z">height of the 2d point</param>
		/// <param name="b">bulge</param>
		public PolyLineItem(Geom.Point2F p, float z, float b) {
			Point = new Geom.Point3F(p, z);
			Bulge = b;
		}

		static public PolyLineItem Undefined {
			get { return new PolyLineItem(Point3F.Undefined,float.NaN); }
		}

		/// <summary>
		/// Only a NaN bulge marks the item undefined; the point is not checked.
		/// </summary>
		public bool IsUndefined {
			get { return float.IsNaN (Bulge); }
		}

		/// <summary>
		/// The point is stored as the element text, using Point3F's string form in both directions.
		/// </summary>
		[XmlTextAttribute]
		public string XmlPoint 
		{
			get { return this.Point.ToString(); }
			set { Point = Point3F.Parse(value); }
		}

	}
}
