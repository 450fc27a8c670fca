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
