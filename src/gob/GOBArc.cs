using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Xml.Serialization;

namespace gob
{
	using Geom;

	/// <summary>
	/// GVU Object Definition - Circular Arc
	/// Represented by center point, radius, start and sweep
	/// </summary>
	public class GOBArc : GOBPrimitive
	{
        public enum Direction
		{
            CW = 1,
			CCW = 2
		}

		#region Fields and Properties
		/// <summary>
		/// Center of the arc
		/// </summary>
		[XmlIgnore]
		public Point3F Point;
		/// <summary>
		/// Center of the arc
		/// </summary>
		[XmlAttribute("p")]
		public string CenterPoint
		{
			get
			{
				 return Point.ToString();
			}
			set
			{
				Point = Point3F.Parse(value);
			}
		}

		/// <summary>
		/// Arc radius
		/// </summary>
		protected float _Radius;

		/// <summary>
		/// Arc radius
		/// </summary>
		[XmlAttribute("r")]
		public float Radius
		{
			get { return _Radius; }
			set { _Radius = value; }
		}
		
		/// <summary>
		/// Starting angle of the arc (in degrees)
		/// 0 = right, 90 = north, 180 = left, 270 = south
		/// </summary>
		[XmlAttribute("s")]
		[Description("The starting angle of the arc (in degrees)")]
		public float Start
		{
			get {return _Start;}
			set {_Start = value;}
		}
		protected float _Start;
		
		/// <summary>
		/// Angle to sweep from Start, in degrees (Sweep mod 360 = relative angle of the arc)
		/// </summary>
		[XmlAttribute("w")]
		public float Sweep
		{
			get {return _Sweep;}
			set {_Sweep = value;}
		}
		public float _Sweep;
		
		#endregion

		/// <summary>
		/// the CCW polyline that results from rendering
		/// </summary>
		private Point3FArray _points = null;

		/// <summary>
		/// The default constructor is just a wrapper around "new".
		/// </summary>
		public GOBArc()
		{
		}

		/// <summary>
		/// Create an arc, given a center location, radius, start and sweep
		/// </summary>
		/// <param name="x">Center horizontal coordinate</param>
		/// <param name="y">Center vertical coordinate</param>
		/// <param name="r">Radius of the arc</param>
		/// <param name="a">Start angle of the arc</param>
		/// <param name="b">Sweep angle of the arc</param>
		public GOBArc(float x, float y, float r, float a, float b)
		{
			Point.X = x;
			Point.Y = y;
			Point.Z = 0;
			Radius = r;
			Start = a;
			Sweep = b;
		}

		/// <summary>
		/// Create an arc, given a center location Point, radius, start and sweep
		/// </summary>
		/// <param name="p">Center location</param>
		/// <param name="r">Radius of the arc</param>
		/// <param name="a">Start angle of the arc</param>
		/// <param name="b">Sweep angle of the arc</param>
		public GOBArc(Point3F p, float r, float a, float b) : this(p.X, p.Y, r, a, b)
		{
			Point = p;
			Radius = r;
			Start = a;
			Sweep = b;
		}

		/// <summary>
		/// Create an arc, given a center location Point2F, radius, start and sweep
		/// </summary>
		/// <param name="p">Center location</param>
		/// <param name="r">Radius of the arc</param>
		/// <param name="a">Start angle of the arc</param>
		/// <param name="b">Sweep angle of the arc</param>
		public GOBArc(Point2F p, float r, float a, float b) : this(p.X, p.Y, r, a, b)
		{
			Point = (Point3F)p;
			Radius = r;
			Start = a;
			Sweep = b;
		}

		/// <summary>
		/// Create an arc, given three points and direction
		/// </summary>
		/// <param name="o">Center of arc</param>
		/// <param name="a">Start point</param>
		/// <param name="b">End point</param>
		/// <param name="dir">Windind direction</param>
		public GOBArc(Point2F o, Point2F a, Point2F b,
			Direction dir)
		{
			Point = (Point3F)o;
			Vector2F u;
			Vector2F v;
			// For CW the two vectors are swapped, so the arc is always stored as CCW from b to a.
			// Radius is then taken from o to b for CCW and from o to a for CW.
			if(dir == Direction.CW)
			{
				u = new Vector2F(o, a);
				v = new Vector2F(o, b);
			}
			else
			{
				v = new Vector2F(o, a);
				u = new Vector2F(o, b);
			}
			Radius = u.Length;
			u = u.Unit();
			v = v.Unit();
			// Clamping X to -1..1 keeps Acos from returning NaN when Unit() rounds slightly past
			// 1.
			if(u.X < -1)
				u.X = -1;
			if(u.X > 1)
				u.X = 1;
			if(v.X < -1)
				v.X = -1;
			if(v.X > 1)
				v.X = 1;
			// Acos yields 0..180 only, so a negative Y component mirrors the angle to 360-Start,
			// putting Start in 0..360 measured CCW from +X.
			Start = (float)(Math.Acos(v.X)*180/Math.PI);
			if(v.Y < 0)
				Start = 360-Start;
			float e = (float)(Math.Acos(u.X)*180/Math.PI);
			if(u.Y < 0)
				e = 360-e;
			// Sweep is kept in 0..360 here. With Start=350 and end=10 the raw difference is -340,
			// which becomes 20 after adding 360.
			Sweep = e-Start;
			if(Sweep < 0)
				Sweep+=360;
		}

		/// <summary>
		/// Create an arc, given three points and direction
		/// </summary>
		/// <param name="o">Center of arc</param>
		/// <param name="a">Start point</param>
		/// <param name="b">End point</param>
		/// <param name="dir">Windind direction</param>
		public GOBArc(Point3F o, Point3F a,
			Point3F b, Direction dir) : this((Point2F)o, (Point2F)a,
			(Point2F)b, dir)
		{
			Point = o;
		}

		/// <summary>
		/// Create an arc, given two points and an angle to sweep
		/// </summary>
		/// <param name="xa">First point</param>
		/// <param name="xb">Second point</param>
		/// <param name="sweep">Angle between the first and second point (in radians)</param>
		public GOBArc(Point3F xa, Point3F xb, float sweep)
		{
			Point3F a;
			Point3F b;
			// A negative sweep keeps the point order and makes the sweep positive. A positive
			// sweep swaps the points, so the stored Sweep is always the negated absolute angle.
			if(sweep < 0)
			{
				a = xa;
				b = xb;
				sweep = -sweep;
			}
			else
			{
				a = xb;
				b = xa;
			}
			Vector2F c = new Vector2F((Point2F)a, (Point2F)b);
			Vector2F d = c.Normal().Unit();
			float cm = c.Length/2;
			// This is the distance from the chord midpoint to the center along the chord normal.
			// For a chord of 2 and sweep π/2, cm=1 and co=1/tan(π/4)=1.
			float co = (float)(cm / Math.Tan(sweep/2));
			// The radius is half the chord over sin(sweep/2), so a chord of 2 with a quarter sweep
			// gives 1/sin(π/4)≈1.414.
			Radius = (float)Math.Abs(cm/Math.Sin(sweep/2));
			// The input is in radians and the stored Sweep is in degrees. Its sign is always
			// negative or zero here.
			Sweep = -(float)(sweep*360/(2*Math.PI));
			Point.X = ((a.X +
				b.X)/2) + (d.X*co);
			Point.Y = ((a.Y +
				b.Y)/2) + (d.Y*co);
			Point.Z = xa.Z;
			Vector2F startVector = new Vector2F((Point2F)Point,
				(Point2F)a);
			Start = (float)(startVector.Angle*360/(2*Math.PI));
			// A zero sweep makes tan(0)=0 and divides by it, which yields a NaN or infinite
			// center. That case is only logged, not rejected.
			if(float.IsNaN(Point.X))
			{
				ThisApplication.AddLogMessage(String.Format("ARC o=({0},{1}) r={2} a={3} b={4}", Point.X, Point.Y, Radius, Start, Sweep) );
			}

		}
		
		/// <summary>
		/// Create an arc, given two points and an angle to sweep
		/// </summary>
		/// <param name="xa">First point</param>
		/// <param name="xb">Second point</param>
		/// <param name="sweep">Angle between the first and second point (in radians)</param>
		public GOBArc(Point2F xa, Point2F xb, float sweep) : this((Point3F)xa, (Point3F)xb, sweep)
		{
		}

		/// <summary>
		/// Create a GOBArc based on an Arc
		/// </summary>
		/// <param name="arc">Arc to copy</param>
		public GOBArc(Arc2F arc)
		{
			Point = (Point3F)arc.Center;
			Start = arc.Start;
			Sweep = arc.Sweep;
			Radius = arc.Radius;
		}

		/// <summary>
		/// Get the bounds of this arc
		/// </summary>
		/// <param name="min">Defines the least x- and y-values in the arc</param>
		/// <param name="max">Defines the greatest x- and y-values in the arc</param>
		public override void GetExtents(ref PointF min, ref PointF max)
		{
			Point2F p1;
			p1.X = Point.X + (float)(Radius*Math.Cos(Start*Math.PI/180));
			p1.Y = Point.Y + (float)(Radius*Math.Sin(Start*Math.PI/180));
			Point2F p2;
			p2.X = Point.X + (float)(Radius*Math.Cos((Start+Sweep)*Math.PI/180));
			p2.Y = Point.Y + (float)(Radius*Math.Sin((Start+Sweep)*Math.PI/180));
			max.X = Math.Max(p1.X,p2.X);
			max.Y = Math.Max(p1.Y,p2.Y);
			min.X = Math.Min(p1.X,p2.X);
			min.Y = Math.Min(p1.Y,p2.Y);
			// The quadrant tests below assume start is in 0..360. Only one turn is added, so a
			// Start below -360 stays negative.
			float start = Start;
			if(start < 0)
				start += 360;
			// Endpoints alone miss any axis extreme that the arc passes through. Each test below
			// widens the box to Point±Radius when the sweep crosses 0, 90, 180 or 270 degrees.
			if(Sweep > 0)
			{
				if(Sweep>360-start)
					max.X = Point.X+Radius;
				if((start < 180 && Sweep > 180-start) || (start > 180 && Sweep > 540-start))
					min.X = Point.X-Radius;
				if((start < 90 && Sweep > 90-start) ||
					(start > 90 && Sweep > 450-start))
					max.Y = Point.Y+Radius;
				if((start < 270 && Sweep > 270-start) ||
					(start > 270 && Sweep > 630-start))
					min.Y = Point.Y-Radius;
			}
			else
			{
				if(Sweep < -start)
					max.X = Point.X+Radius;
				if((start < 180 && Sweep < -180-start) ||
					(start > 180 && Sweep < 180-start))
					min.X = Point.X-Radius;
				if((start < 90 && Sweep < -270-start) ||
					(start > 90 && Sweep < 90-start))
					max.Y = Point.Y+Radius;
				if((start < 270 && Sweep < -90-start) ||
					(start > 270 && Sweep < 270-start))
					min.Y = Point.Y-Radius;
			}
		}

		/// <summary>
		/// Get the bounds of this arc
		/// </summary>
		/// <param name="min">Defines the least x-, y- and z-values in the arc</param>
		/// <param name="max">Defines the greatest x-, y- and z-values in the arc</param>
		public override void GetExtrema(ref Point3F min, ref Point3F max)
		{
			// NaN seeds are passed in, but GetExtents always overwrites both points.
			PointF a = new PointF(float.NaN, float.NaN);
			PointF b = new PointF(float.NaN, float.NaN);
			GetExtents(ref a, ref b);
			min.X = a.X;
			min.Y = a.Y;
			min.Z = Point.Z;
			max.X = b.X;
			max.Y = b.Y;
			max.Z = Point.Z;
		}

		/// <summary>
		/// Render extents onto an area
		/// </summary>
		/// <param name="min">Defines the least display x- and y-values in the arc</param>
		/// <param name="max">Defines the greatest display x- and y-values in the arc</param>
		/// <param name="gv">Render view to use for this operation</param>
		public override void GetScreenExtents(ref PointF min, ref PointF max, GeometryView gv)
		{
			// The screen extents come from the cached polyline, so nothing is reported until
			// Paint, PointIntersect or Update has rendered it.
			if (null == _points) return;
			_GetPointFExtrema(_points.ToPointFArrayXY(gv.XFormMatrix), ref min, ref max) ;
		}
		
		/// <summary>
		/// Parse token list from file reader
		/// </summary>
		/// <param name="tokens">Array of string tokens</param>
		/// <param name="errs">Computed error output</param>
		/// <param name="linenum">Line number for error msgs</param>
		/// <returns>True if successful; false if not;</returns>
		protected override bool ParseTokenList(ArrayList tokens, StringBuilder errs, long linenum)
		{
			bool hasr = false, hasa = false, hasb = false;
			int pts = 0;
			string tok;
			// Token 0 is skipped. Tokens are matched case-insensitively by a two-character key
			// prefix.
			for (int i = 1; i < tokens.Count; i++)
			{
				tok = (string)tokens[i];
				if(tok.Length == 0)
					continue;
				if (tok.ToLower().StartsWith("a="))
				{
					Start = (float)double.Parse(tok.Substring(2, tok.Length - 2), System.Globalization.CultureInfo.InvariantCulture);
					hasa = true;
					continue;
				}
				if (tok.ToLower().StartsWith("b="))
				{
					Sweep = (float)double.Parse(tok.Substring(2, tok.Length - 2), System.Globalization.CultureInfo.InvariantCulture);
					hasb = true;
					continue;
				}
				if (tok.ToLower().StartsWith("r="))
				{
					Radius = (float)double.Parse(tok.Substring(2, tok.Length - 2), System.Globalization.CultureInfo.InvariantCulture);
					hasr = true;
					continue;
				}
				try
				{
					// Only one bare token, the center point, is accepted. A second one fails the
					// line.
					if (pts > 0)
					{
						errs.AppendFormat("Line={0} : Too many points defined\n", linenum);
						return false;
					}
					Point = (Point3F)Point2F.Parse(tok);
					pts++;
				}
				catch(Exception e)
				{
					errs.AppendFormat("Line={0} : {1}\n", linenum, e.Message);
					return false;
				}
			}
			if (pts < 1)
			{
				errs.AppendFormat("Line={0} : Not enough points defined\n", linenum);
				return false;
			}
			if (!hasr || !hasa || !hasb)
			{
				errs.AppendFormat("Line={0} : No radius, start or sweep specified\n", linenum);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Paint arc on a graph using the current render view
		/// </summary>
		/// <param name="gv">Render view to use for this operation</param>
		/// <param name="g">Screen display object</param>
		/// <param name="p">Drawing pen</param>
		public override void Paint(GeometryView gv, Graphics g, Pen p)
		{
			Paint(gv.XFormMatrix, g, p);
		}

		/// <summary>
		/// Paint arc on a graph using the given transformation matrix
		/// </summary>
		/// <param name="xm">Transformation matrix</param>
		/// <param name="g">Screen display object</param>
		/// <param name="p">Drawing pen</param>
		public override void Paint(Matrix4x4F xm, Graphics g, Pen p)
		{
			if(_points == null)
				_RenderToPoints();
			if (_points == null) return;

			g.DrawLines( p, _points.ToPointFArrayXY( xm));
		}

		/// <summary>
		/// Internal helper function:  Used to update the render cache of this object and store it in memory
		/// </summary>
		private void _RenderToPoints()
		{	
			// The arc is sampled every 2.5 degrees. The step is negated when sweep is negative, so
			// the samples walk in the direction of the sweep.
			float step = (float) (2.5 * Math.PI / 180);
			float start = (float) (Start / 180f * Math.PI);
			
			float sweep = (float)(Sweep / 180f * Math.PI);

			if( sweep < 0)
				step = -step;
			
			// Samples are placed in slots 0..max-2, and the exact end point goes in the last slot.
			// A 90 degree sweep gives 36+2=38 points, and a zero sweep gives 2.
			int max = (int) Math.Abs(sweep / step) + 2;

			_points = new Point3FArray( max);
			
			int i = 0;
			
			for(float theta = start; i < max - 1; theta += step)
				_points[i++] = new Point3F(
					(float) (Point.X + Radius * Math.Cos(theta)),
					(float) (Point.Y + Radius * Math.Sin(theta)),
					Point.Z
					);
		
			// The last point is computed directly from start+sweep, so the end is exact even when
			// the sweep is not a multiple of the step.
			_points[max - 1] = new Point3F(
			     (float) (Point.X + Radius * Math.Cos(start + sweep)),
			     (float) (Point.Y + Radius * Math.Sin(start + sweep)),
			     Point.Z
			     );
		}
		/// <summary>
		/// Checks to see if a point is on the arc
		/// </summary>
		/// <param name="p">The point to check</param>
		/// <param name="gv">a GeometryView used as the reference coordinate system of p and tolerance</param>
		/// <param name="tolerance">The tolerance to be used in determining nearness</param>
		/// <returns>True if p is on the arc, else false</returns>
		public override bool PointIntersect(Point2F p, GeometryView gv, float tolerance)
		{
			if(_points == null)
				_RenderToPoints();
			if (_points == null) return false;

			// The hit test runs in view coordinates, so the tolerance is in screen units of gv.
			PointF[] pf = _points.ToPointFArrayXY( gv.XFormMatrix);
			for(int i = 0; i < pf.Length - 1; i++)
			{
				Line2F l = new Line2F(
					pf[i].X, pf[i].Y,
					pf[i + 1].X, pf[i + 1].Y
					);
				if( l.DistanceToLine( p) <= tolerance)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Recalculate the polyline associated with this file (for internal use)
		/// </summary>
		public override void Update()
		{
			_RenderToPoints();
		}

		/// <summary>
		/// Convert this arc to a two point polyline
		/// </summary>
		/// <returns>A new polyline based on this arc</returns>
		public GOBPolyLine ToPolyLine()
		{
			GOBPolyLine np = new GOBPolyLine();
			Arc2F arc = new Arc2F((Point2F)Point, Radius, Start, Sweep);

			// bulge = tan(sweep / 4)
			double quarterSweep = arc.Sweep / 180 * System.Math.PI / 4; 
			np.Points.Add(new PolyLineItem(
				              new Geom.Point3F( arc.P1.X, arc.P1.Y, Point.Z),
				              (float) System.Math.Tan(quarterSweep)
				              ) );
			// The end vertex carries bulge 0 because the polyline is open and has no segment after
			// it.
			np.Points.Add(new PolyLineItem(
				              new Geom.Point3F( arc.P2.X, arc.P2.Y, Point.Z),
				              0
				              ) );

			np.Closed = false;
			return np;
		}

	}
}
