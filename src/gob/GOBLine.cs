using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Xml.Serialization;

namespace gob
{
	using Geom;

	/// <summary>
	/// GVU Object Definition - Line
	/// A run of straight segments through its points
	/// </summary>
	public class GOBLine : GOBPrimitive
	{
		/// <summary>
		/// Points of the line, in order
		/// </summary>
		[XmlArray("pts")]
		[XmlArrayItem("p", typeof(Point3F))]
		public Point3FArray Points;

		public GOBLine()
		{
			Points = new Point3FArray();
		}

		/// <summary>
		/// Create a line through a copy of the given points
		/// </summary>
		public GOBLine(Point3FArray pts)
		{
			Points = pts.Clone();
		}

		public GOBLine(Point3F p1, Point3F p2) : this()
		{
			Points.Add(p1);
			Points.Add(p2);
		}

		public GOBLine(Line2F line) : this()
		{
			Points.Add(line.p1);
			Points.Add(line.p2);
		}

		public override void GetExtents(ref PointF min, ref PointF max)
		{
			Point2F a = Point2F.Undefined, b = Point2F.Undefined;
			Points.Extrema(ref a, ref b);
			min = new PointF(a.X, a.Y);
			max = new PointF(b.X, b.Y);
		}

		public override void GetExtrema(ref Point3F min, ref Point3F max)
		{
			Points.Extrema(ref min, ref max);
		}

		public override void GetScreenExtents(ref PointF min, ref PointF max, GeometryView gv)
		{
			_GetPointFExtrema(Points.ToPointFArrayXY(gv.XFormMatrix), ref min, ref max);
		}

		/// <summary>
		/// Parse token list from file reader: line x,y x,y ...
		/// </summary>
		protected override bool ParseTokenList(ArrayList tokens, StringBuilder errs, long linenum)
		{
			return GOBPoints.ParsePoints(tokens, Points, 2, errs, linenum);
		}

		public override void Paint(GeometryView gv, Graphics g, Pen p)
		{
			Paint(gv.XFormMatrix, g, p);
		}

		public override void Paint(Matrix4x4F xm, Graphics g, Pen p)
		{
			if (Points.Count < 2) return;
			g.DrawLines(p, Points.ToPointFArrayXY(xm));
		}

		/// <summary>
		/// Checks to see if a point is within tolerance of a segment (view coordinates)
		/// </summary>
		public override bool PointIntersect(Point2F p, GeometryView gv, float tolerance)
		{
			PointF[] pf = Points.ToPointFArrayXY(gv.XFormMatrix);
			for (int i = 0; i < pf.Length - 1; i++)
			{
				Line2F l = new Line2F(pf[i].X, pf[i].Y, pf[i + 1].X, pf[i + 1].Y);
				if (l.DistanceToLine(p) <= tolerance)
					return true;
			}
			return false;
		}
	}
}
