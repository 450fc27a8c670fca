using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Xml.Serialization;

namespace gob
{
	using Geom;

	/// <summary>
	/// GVU Object Definition - Points
	/// A set of single points, drawn as small crosses
	/// </summary>
	public class GOBPoints : GOBPrimitive
	{
		[XmlArray("pts")]
		[XmlArrayItem("p", typeof(Point3F))]
		public Point3FArray Points;

		public GOBPoints()
		{
			Points = new Point3FArray();
		}

		public GOBPoints(Point3F p) : this()
		{
			Points.Add(p);
		}

		/// <summary>
		/// Reads the "x,y" tokens after the keyword into pts; at least min of them
		/// </summary>
		internal static bool ParsePoints(ArrayList tokens, Point3FArray pts, int min, StringBuilder errs, long linenum)
		{
			for (int i = 1; i < tokens.Count; i++)
			{
				try
				{
					pts.Add(Point2F.Parse((string)tokens[i]));
				}
				catch (Exception e)
				{
					errs.AppendFormat("Line={0} : {1}\n", linenum, e.Message);
					return false;
				}
			}
			if (pts.Count < min)
			{
				errs.AppendFormat("Line={0} : Not enough points defined\n", linenum);
				return false;
			}
			return true;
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
		/// Parse token list from file reader: points x,y x,y ...
		/// </summary>
		protected override bool ParseTokenList(ArrayList tokens, StringBuilder errs, long linenum)
		{
			return ParsePoints(tokens, Points, 1, errs, linenum);
		}

		public override void Paint(GeometryView gv, Graphics g, Pen p)
		{
			Paint(gv.XFormMatrix, g, p);
		}

		/// <summary>
		/// Each point is a cross three pixels wide either way, whatever the zoom
		/// </summary>
		public override void Paint(Matrix4x4F xm, Graphics g, Pen p)
		{
			float s = 3f / Math.Abs(g.Transform.Elements[0]);
			foreach (PointF pf in Points.ToPointFArrayXY(xm))
			{
				g.DrawLine(p, pf.X - s, pf.Y, pf.X + s, pf.Y);
				g.DrawLine(p, pf.X, pf.Y - s, pf.X, pf.Y + s);
			}
		}

		public override bool PointIntersect(Point2F p, GeometryView gv, float tolerance)
		{
			foreach (PointF pf in Points.ToPointFArrayXY(gv.XFormMatrix))
			{
				if (p.DistanceTo(new Point2F(pf.X, pf.Y)) <= tolerance)
					return true;
			}
			return false;
		}
	}
}
