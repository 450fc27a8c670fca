using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Xml.Serialization;

namespace gob
{
	using Geom;

	/// <summary>
	/// GVU Object Definition - Circle
	/// Represented by center point and diameter; drawn and hit-tested as a full GOBArc
	/// </summary>
	public class GOBCircle : GOBPrimitive
	{
		[XmlIgnore]
		public Point3F Center;

		/// <summary>
		/// Center of the circle
		/// </summary>
		[XmlAttribute("c")]
		public string CenterPoint
		{
			get { return Center.ToString(); }
			set { Center = Point3F.Parse(value); _arc = null; }
		}

		protected float _Diameter;

		[XmlAttribute("d")]
		public float Diameter
		{
			get { return _Diameter; }
			set { _Diameter = value; _arc = null; }
		}

		/// <summary>
		/// the full arc that renders this circle
		/// </summary>
		private GOBArc _arc = null;

		public GOBCircle()
		{
		}

		/// <summary>
		/// Create a circle, given its center and radius
		/// </summary>
		public GOBCircle(Point3F center, float radius)
		{
			Center = center;
			Diameter = radius * 2;
		}

		private GOBArc Arc
		{
			get
			{
				if (_arc == null)
					_arc = new GOBArc(Center, Diameter / 2, 0, 360);
				return _arc;
			}
		}

		public override void GetExtents(ref PointF min, ref PointF max)
		{
			Arc.GetExtents(ref min, ref max);
		}

		public override void GetExtrema(ref Point3F min, ref Point3F max)
		{
			Arc.GetExtrema(ref min, ref max);
		}

		public override void GetScreenExtents(ref PointF min, ref PointF max, GeometryView gv)
		{
			Arc.GetScreenExtents(ref min, ref max, gv);
		}

		/// <summary>
		/// Parse token list from file reader: circle x,y r=radius (or d=diameter)
		/// </summary>
		protected override bool ParseTokenList(ArrayList tokens, StringBuilder errs, long linenum)
		{
			bool hasr = false;
			int pts = 0;
			for (int i = 1; i < tokens.Count; i++)
			{
				string tok = (string)tokens[i];
				try
				{
					string key = tok.Length > 1 ? tok.Substring(0, 2).ToLower() : tok;
					if (key == "r=" || key == "d=")
					{
						Diameter = (float)double.Parse(tok.Substring(2), System.Globalization.CultureInfo.InvariantCulture) * (key == "r=" ? 2 : 1);
						hasr = true;
						continue;
					}
					if (pts > 0)
					{
						errs.AppendFormat("Line={0} : Too many points defined\n", linenum);
						return false;
					}
					Center = (Point3F)Point2F.Parse(tok);
					pts++;
				}
				catch (Exception e)
				{
					errs.AppendFormat("Line={0} : {1}\n", linenum, e.Message);
					return false;
				}
			}
			if (pts < 1 || !hasr)
			{
				errs.AppendFormat("Line={0} : Circle needs a center and r= or d=\n", linenum);
				return false;
			}
			return true;
		}

		public override void Paint(GeometryView gv, Graphics g, Pen p)
		{
			Paint(gv.XFormMatrix, g, p);
		}

		public override void Paint(Matrix4x4F xm, Graphics g, Pen p)
		{
			Arc.Paint(xm, g, p);
		}

		public override bool PointIntersect(Point2F p, GeometryView gv, float tolerance)
		{
			return Arc.PointIntersect(p, gv, tolerance);
		}

		public override void Update()
		{
			_arc = null;
			Arc.Update();
		}

		/// <summary>
		/// A closed polyline of two counter-clockwise half circles (bulge 1)
		/// </summary>
		public GOBPolyLine ToPolyLine()
		{
			GOBPolyLine np = new GOBPolyLine();
			float r = Diameter / 2;
			np.Add(new Point3F(Center.X + r, Center.Y, Center.Z), 1f);
			np.Add(new Point3F(Center.X - r, Center.Y, Center.Z), 1f);
			np.Closed = true;
			return np;
		}
	}
}
