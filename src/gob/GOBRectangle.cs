using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Xml.Serialization;

namespace gob
{
	using Geom;

	/// <summary>
	/// GVU Object Definition - Rectangle
	/// Represented by its lower left corner, width and height; drawn as its closed polyline
	/// </summary>
	public class GOBRectangle : GOBPrimitive
	{
		[XmlIgnore]
		public Point3F Point;

		/// <summary>
		/// Lower left corner
		/// </summary>
		[XmlAttribute("p")]
		public string CornerPoint
		{
			get { return Point.ToString(); }
			set { Point = Point3F.Parse(value); _pline = null; }
		}

		protected float _Width;

		[XmlAttribute("w")]
		public float Width
		{
			get { return _Width; }
			set { _Width = value; _pline = null; }
		}

		protected float _Height;

		[XmlAttribute("h")]
		public float Height
		{
			get { return _Height; }
			set { _Height = value; _pline = null; }
		}

		/// <summary>
		/// the polyline that renders this rectangle
		/// </summary>
		private GOBPolyLine _pline = null;

		public GOBRectangle()
		{
		}

		private GOBPolyLine PolyLine
		{
			get
			{
				if (_pline == null)
					_pline = ToPolyLine();
				return _pline;
			}
		}

		public override void GetExtents(ref PointF min, ref PointF max)
		{
			PolyLine.GetExtents(ref min, ref max);
		}

		public override void GetExtrema(ref Point3F min, ref Point3F max)
		{
			PolyLine.GetExtrema(ref min, ref max);
		}

		public override void GetScreenExtents(ref PointF min, ref PointF max, GeometryView gv)
		{
			PolyLine.GetScreenExtents(ref min, ref max, gv);
		}

		/// <summary>
		/// Parse token list from file reader: rect x1,y1 x2,y2 (two opposite corners)
		/// </summary>
		protected override bool ParseTokenList(ArrayList tokens, StringBuilder errs, long linenum)
		{
			Point3FArray pts = new Point3FArray();
			if (!GOBPoints.ParsePoints(tokens, pts, 2, errs, linenum))
				return false;
			if (pts.Count > 2)
			{
				errs.AppendFormat("Line={0} : Too many points defined\n", linenum);
				return false;
			}
			Point = new Point3F(Math.Min(pts[0].X, pts[1].X), Math.Min(pts[0].Y, pts[1].Y), 0);
			Width = Math.Abs(pts[1].X - pts[0].X);
			Height = Math.Abs(pts[1].Y - pts[0].Y);
			return true;
		}

		public override void Paint(GeometryView gv, Graphics g, Pen p)
		{
			Paint(gv.XFormMatrix, g, p);
		}

		public override void Paint(Matrix4x4F xm, Graphics g, Pen p)
		{
			PolyLine.Paint(xm, g, p);
		}

		public override bool PointIntersect(Point2F p, GeometryView gv, float tolerance)
		{
			return PolyLine.PointIntersect(p, gv, tolerance);
		}

		public override void Update()
		{
			_pline = ToPolyLine();
			_pline.Update();
		}

		/// <summary>
		/// The four corners counter-clockwise from the lower left, closed
		/// </summary>
		public GOBPolyLine ToPolyLine()
		{
			GOBPolyLine np = new GOBPolyLine();
			np.Add(Point, 0f);
			np.Add(new Point3F(Point.X + Width, Point.Y, Point.Z), 0f);
			np.Add(new Point3F(Point.X + Width, Point.Y + Height, Point.Z), 0f);
			np.Add(new Point3F(Point.X, Point.Y + Height, Point.Z), 0f);
			np.Closed = true;
			return np;
		}
	}
}
