using System;
using System.Drawing;
using System.Xml.Serialization;
using System.ComponentModel;

namespace gob
{
	using Geom;

	/// <summary>
	/// Graphic object: weighted spline defined by control points, knots and weights.
	/// </summary>
	public class GOBSpline : GOBPrimitive
	{
		#region Fields

		protected int _Degree;
		protected bool _Closed;
		protected bool _Periodic;
		protected bool _Rational;
		protected bool _Planar;
		protected bool _Linear;

		/// <summary>
		/// Control points define the start, end and forcing function points
		/// </summary>
		[XmlArray("ctrl")]
		[XmlArrayItem("p", typeof(Point3F))]
		public Point3FArray ControlPoints;

		/// <summary>
		/// Fit points map to the shape of the curve
		/// </summary>
		[XmlArray("fit")]
		[XmlArrayItem("p", typeof(Point3F))]
		public Point3FArray FitPoints;

		/// <summary>
		/// Knot points
		/// </summary>
		[XmlArray("knots")]
		[XmlArrayItem("k", typeof(float))]
		public float []Knots;

		
		/// <summary>
		/// Control Point weights
		/// </summary>
		[XmlArray("weights")]
		[XmlArrayItem("w", typeof(float))]
		public float []Weights;
		
		/// <summary>
		/// Start tangent to the curve 
		/// </summary>
		[XmlIgnore]
		public Point3F StartTangent;

		/// <summary>
		/// End tangent to the curve
		/// </summary>
		[XmlIgnore]
		public Point3F EndTangent;

		protected float _KnotTolerance;
		protected float _ControlPointTolerance;
		protected float _FitTolerance;

		#endregion


		#region Properties

		/// <summary>
		/// Degree of the curve
		/// </summary>
		[XmlAttribute("deg")]
		[ReadOnly(true)]
		[Description("1=Linear,2=Quadratic,3=Cubic,etc...")]
		public int Degree
		{
			get { return _Degree; }
			set { _Degree = value; }
		}

		[XmlIgnore]
		[ReadOnly(true)]
		[Description("This property is not currently used")]
		public bool Closed
		{
			get {return _Closed;}
			set {_Closed = value;}
		}

		[XmlIgnore]
		[ReadOnly(true)]
		[Description("This property is not currently used")]
		public bool Periodic
		{
			get { return _Periodic; }
			set { _Periodic = value; }
		}

		[XmlIgnore]
		[ReadOnly(true)]
		[Description("This property is not currently used")]
		public bool Rational
		{
			get { return _Rational; }
			set { _Rational = value; }
		}

		[XmlIgnore]
		[ReadOnly(true)]
		[Description("This property is not currently used")]
		public bool Planar
		{
			get { return _Planar; }
			set { _Planar = value; }
		}

		[XmlIgnore]
		[ReadOnly(true)]
		[Description("This property is not currently used")]
		public bool Linear
		{
			get { return _Linear; }
			set { _Linear = value; }
		}
		
		/// <summary>
		/// Bits 1, 2, 4, 8 and 16 pack Closed, Periodic, Rational, Planar and Linear. Flags=5 means
		/// Closed and Rational.
		/// </summary>
		[XmlAttribute("flags")]
		[Browsable(false)]
		public int Flags
		{
			get
			{
				return
					(Closed?1:0) |
					(Periodic?2:0) |
					(Rational?4:0) |
					(Planar?8:0) |
					(Linear?16:0)
				;
			}
			set
			{
				Closed   =  (0!=((value & 1)));
				Periodic =  (0!=((value & 2)));
				Rational =  (0!=((value & 4)));
				Planar   =  (0!=((value & 8)));
				Linear   =  (0!=((value & 16)));
			}
		}

		[XmlAttribute("starttan")]
		[Browsable(false)]
		[DefaultValue("")]
		public String XmlStartTangent
		{
			get
			{
				return StartTangent.ToString();
			}
			set
			{
				StartTangent = Point3F.Parse(value);
			}
		}

		[XmlAttribute("endtan")]
		[Browsable(false)]
		[DefaultValue("")]
		public String XmlEndTangent
		{
			get
			{
				return EndTangent.ToString();
			}
			set
			{
				EndTangent = Point3F.Parse(value);
			}
		}

		
		/// <summary>
		/// Knot tolerance
		/// </summary>
		[XmlAttribute("ktol")]
		[ReadOnly(true)]
		[DefaultValue(1e-7f)]
		public float KnotTolerance
		{
			get
			{
				return _KnotTolerance;
			}
			set
			{
				_KnotTolerance = value;
			}
		}
	

		[XmlAttribute("cptol")]
		[ReadOnly(true)]
		[DefaultValue(1e-7f)]
		public float ControlPointTolerance
		{
			get
			{
				return _ControlPointTolerance;
			}
			set
			{
				_ControlPointTolerance = value;
			}
		}


		[XmlAttribute("ftol")]
		[ReadOnly(true)]
		[DefaultValue(1e-10f)]
		public float FitTolerance
		{
			get
			{
				return _FitTolerance;
			}
			set
			{
				_FitTolerance = value;
			}
		}
	
		#endregion
	
		/// <summary>
		/// the polyline that results from rendering
		/// </summary>
		private Point3FArray _points = null;
	
		/// <summary>
		/// The default constructor is just a wrapper around new
		/// </summary>
		public GOBSpline()
		{
			Degree = 0;
			Closed = false;
			Periodic = false;
			Rational = false;
			Planar = false;
			Linear = false;
			ControlPoints = new Point3FArray();
			FitPoints = new Point3FArray();
			Knots = new float[0];
			Weights = new float[0];
			StartTangent = Point3F.Undefined;
			EndTangent = Point3F.Undefined;
		}

		/// <summary>
		/// Get spline's extrema
		/// </summary>
		/// <param name="min">Defines the least x-, y- and z-values in the spline</param>
		/// <param name="max">Defines the greatest x-, y- and z-values in the spline</param>
		public override void GetExtrema(ref Point3F min, ref Point3F max)
		{
			Point3F a = Point3F.Undefined;
			Point3F b = Point3F.Undefined;

			ControlPoints.Extrema(ref a, ref b);

			min = a;
			max = b;

			a = Point3F.Undefined;
			b = Point3F.Undefined;

			FitPoints.Extrema(ref a, ref b);

			if(!a.IsUndefined)
			{
				min.X = Math.Min(min.X, a.X);
				min.Y = Math.Min(min.Y, a.Y);
				min.Z = Math.Min(min.Z, a.Z);
			}

			if(!b.IsUndefined)
			{
				max.X = Math.Max(max.X, b.X);
				max.Y = Math.Max(max.Y, b.Y);
				max.Z = Math.Max(max.Z, b.Z);
			}
		}

		/// <summary>
		/// Render extents onto an area
		/// </summary>
		/// <param name="min">Defines the least display x- and y-values in the spline</param>
		/// <param name="max">Defines the greatest display x- and y-values in the spline</param>
		/// <param name="gv">Render view to use for this operation</param>
		public override void GetScreenExtents(ref PointF min, ref PointF max, GeometryView gv)
		{
			if (null == _points) return;
			_GetPointFExtrema(_points.ToPointFArrayXY(gv.XFormMatrix), ref min, ref max) ;
		}

		/// <summary>
		/// This is the recursive Cox–de Boor basis of degree n for control point j. It needs
		/// Knots.Length ≥ j+n+2, and a zero-length knot span adds 0.
		/// </summary>
		protected float _Basis(int j, int n, float t)
		{
			if(n == 0)
			{
				// Both ends of the span are inclusive, so at an interior knot two degree-0 bases
				// equal 1.
				if(t >= Knots[j] && t <= Knots[j+1])
					return 1;
				return 0;
			}
			float n1 = 0, n2 = 0;
			float d1 = Knots[j+n] - Knots[j];
			if(d1 != 0)
			{
				n1 = (t - Knots[j])*_Basis(j, n-1, t)/d1;
			}
			float d2 = Knots[j+n+1] - Knots[j+1];
			if(d2 != 0)
			{
				n2 = (Knots[j+n+1] -t)*_Basis(j+1, n-1, t)/d2;
			}
			return n1+n2;
		}

		/// <summary>
		/// This is a rational curve point. Weights must have at least as many entries as
		/// ControlPoints, and Z is always 0.
		/// </summary>
		protected Point3F _CalcPoint(float t)
		{
			float sx = 0, sy = 0, d = 0;
			for(int i = 0; i < ControlPoints.Count; i++)
			{
				if(i < ControlPoints.Count)
				{
					sx += ControlPoints[i].X * Weights[i] * _Basis(i, Degree, t);
					sy += ControlPoints[i].Y * Weights[i] * _Basis(i, Degree, t);
					d += Weights[i]*_Basis(i, Degree, t);
				}
			}
			// When no basis is active (t outside the knots), d is 0 and the point falls back to
			// the origin.
			if(d != 0)
			{
				sx /= d;
				sy /= d;
			}
			return new Point3F(sx, sy, 0);
		}
	
		/// <summary>
		/// Precalculate the values of this spline, to be used for rendering
		/// </summary>
		/// <param name="CurveSteps">Number of steps per knot interval (0 means 12)</param>
		/// <returns>An array of Point3F points that represent the spline</returns>
		private Point3FArray _RenderToPoints(int CurveSteps)
		{
			Point3FArray pts = new Point3FArray();
			for(int i = 0; i < Knots.Length-1; i++)
			{
				float k1 = Knots[i];
				float k2 = Knots[i+1];

				// Repeated knots give empty spans and are skipped.
				if(k2 <= k1) continue;

				// The steps are inclusive at both ends, so each span repeats the previous span's
				// end point.
				for(int j = 0; j <= (CurveSteps==0?12:CurveSteps); j++)	// 12 = inc ~ 0.0833
				{
					float t = k1 + (k2 - k1) * (float)j / (float)(CurveSteps==0?12:CurveSteps);

					Point3F p = _CalcPoint(t); //the intermediate points at "t" on the spline interval
					
					pts.Add(p);
				}
			}
			return pts;
		}

		/// <summary>
		/// Paint spline on a graph using the given render view
		/// </summary>
		/// <param name="gv">Nonzero render view to use for this operation</param>
		/// <param name="g">Screen display object</param>
		/// <param name="p">Drawing pen</param>
		public override void Paint(GeometryView gv, Graphics g, Pen p)
		{
			if(_points == null)
				_points = _RenderToPoints(12);
			if (_points == null || _points.Count < 2) return;

			g.DrawLines( p, _points.ToPointFArrayXY(gv.XFormMatrix));
		}

		/// <summary>
		/// Internal helper function:  Used to update the render cache of this object and store it in memory
		/// </summary>
		public override void Update()
		{
			_points = _RenderToPoints(12);
		}
		
		/// <summary>
		/// Checks to see if a point is on the spline
		/// </summary>
		/// <param name="p">The point to check</param>
		/// <param name="gv">a GeometryView used as the reference coordinate system of p and tolerance</param>
		/// <param name="tolerance">The tolerance to be used in determining nearness</param>
		/// <returns>True if p is on the spline, else false</returns>
		public override bool PointIntersect(Point2F p, GeometryView gv, float tolerance)
		{
			if (_points == null)
				_points = _RenderToPoints(12);
			if (_points == null) return false;

			PointF[] pf = _points.ToPointFArrayXY(gv.XFormMatrix);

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
        /// Convert this spline to a polyline using a constant number of steps
        /// </summary>
        /// <param name="CurveSteps">Number of steps per knot interval (0 means 12)</param>
        /// <returns>A new polyline with straight segments</returns>
        public GOBPolyLine ToPolyLineOld(int CurveSteps)
		{
			Point3FArray pf = _RenderToPoints(CurveSteps);
			GOBPolyLine pline = new GOBPolyLine(pf.Count);
			int a = 0;
			foreach(Point3F p in pf)
			{
				pline.Points[a++] = new PolyLineItem(p, 0);
			}
			return pline;
		}
		
		#region Calc polyline from spline
		
		private double _CalcPolyArcSweep(Point2F p1, Point2F p2, Point2F pmid)
		{
			// calculate essential distances
			double c = p1.DistanceTo(pmid);	// side a = distance from pmid to p1
			double b = p1.DistanceTo(p2);		// side b = distance from p1 to p2
		
			// inscribed angle
			double C = Math.Acos(b/(2*c));
			
			// the remaining builds upon point C and calc's radius R
			if (C == 0 || double.IsNaN(C) || Math.Abs(C)<1.401298464324817E-42 )
				return 0;
			// h is taken as the height of an isosceles triangle over chord b. R comes from the
			// intersecting-chords relation: R=(h²+(b/2)²)/(2h).
			double h = Math.Sqrt(c*c - b*b/4);
			double R = (h*h + b*b/4) / (2*h);

			// now we have the radius, calc the angle to sweep
			// cos C = 2 r^2 - b^2 / 2 r^2 (shifting a<->r)
			double ang = Math.Acos(1 - (b*b / (2*R*R)));
	
			// sign of the sweep follows the winding of the three points
			ang *= Math.Sign(
				Geom.Vector2F.Determinant(
				new Vector2F(p1, pmid), new Vector2F(p1,p2))
				);
			return ang;
		}
		
		private bool _TestPolyLine(double k1, double k2, int depth, ref Geom.Line2F line, float tolerance)
		{
			double kavg = (k1+k2)/2;
			Point2F pp = (Point2F) _CalcPoint((float) kavg);
			if(line.DistanceToLine(pp) > tolerance)	//if spline pt is out of tolerance
			{
				return false;
			}
			// The check recurses to depth 7 on halves of the interval, testing each midpoint
			// against the line or arc.
			if(depth > 6)
				return true;
			if(!_TestPolyLine(k1, kavg, depth+1, ref line, tolerance))
				return false;
			if(!_TestPolyLine(kavg, k2, depth+1, ref line, tolerance))
				return false;
			return true;
		}
		
		private bool _TestPolyArc(double k1, double k2, int depth, ref Geom.Arc2F arc, float tolerance)
		{
			double kavg = (k1+k2)/2;
			Point2F pp = (Point2F) _CalcPoint((float) kavg);
			if(arc.DistanceToPoint(pp) > tolerance)	//if spline pt is out of tolerance
			{
				return false;
			}
			if(depth > 6)
				return true;
			if(!_TestPolyArc(k1, kavg, depth+1, ref arc, tolerance))
				return false;
			if(!_TestPolyArc(kavg, k2, depth+1, ref arc, tolerance))
				return false;
			return true;
		}

		/// <summary>
		/// This bisects the knot range toward the parameter whose point is equidistant from p1 and
		/// p2. It stops within 0.0001, or after 30 levels it returns the best parameter seen.
		/// </summary>
		private float _GetMidK(Point2F p1, Point2F p2, float k1, float k2, int maxit, float bestk, float bestdist)
		{
			float rt;
			float kavg = (k1 + k2)/2;
			
			float dif = 0;
			Point2F mid = (Point2F) (_CalcPoint(kavg));
			dif = (p1.DistanceTo(mid) - p2.DistanceTo(mid));
			
			if(Math.Abs(dif) < 0.0001)	// mid pt is CL of pts
			{
				return kavg;
			}
			
			if(Math.Abs(dif) < bestdist || float.IsNaN(bestdist))
			{
				bestdist = Math.Abs(dif);
				bestk = kavg;
			}
		
			if(maxit >= 30)
				return bestk;
			
			if(dif < 0)
				rt = _GetMidK(p1, p2, kavg, k2, maxit + 1, bestk, bestdist);
			else
				rt = _GetMidK(p1, p2, k1, kavg, maxit + 1, bestk, bestdist);
			return rt;
		}
				
		public GOBPolyLine ToPolyLineNew(float tolerance)
		{
			GOBPolyLine np = new GOBPolyLine();
			Point3F xs = Point3F.Undefined;
			Point3F xm = Point3F.Undefined;
			Point3F xe = Point3F.Undefined;
			for (int i = 0; i < Knots.Length - 1; i++)
			{
				float k1 = Knots[i];
				float k2 = Knots[i + 1];
            
				if(k2 <= k1)
					continue;
			
				float k1f = k1;		// front end or "first" knot
				float k2f = k2;		// far end or "second" knot
				float kmidest = 0;
			
				double ang;
				
				// Each span is covered greedily. The longest arc or line from k1f is kept, and k2f
				// shrinks to the middle until the tolerance test passes.
				while(k1f < k2f)
				{
					xs = _CalcPoint(k1f);		// front point
					xe = _CalcPoint(k2f);		// far point
                
					// optimal kmid = intersection of perpendicular bisector of
					//   chord xs - xe and rest of spline
					kmidest = _GetMidK((Point2F)xs, (Point2F)xe, k1f, k2f, 0, float.NaN, float.NaN);
	
					xm = _CalcPoint(kmidest);	// mid point
                
					ang = _CalcPolyArcSweep((Point2F)xs, (Point2F)xe, (Point2F)xm);
					if(ang == 0)
					{
						Line2F l = new Line2F(
							(Point2F)xs,
							(Point2F)xe
							);
						//if lines area OK, set k1 to k2 => exit loop
						if(_TestPolyLine(k1f, k2f, 0, ref l, tolerance))
						{
							np.Add(xs, 0);
							k1f = k2f;
							k2f = k2;
							//k2 stays constant (extent available in original polyline) so 
							// more spline pts can be tested
						}
						//else k1 stays constant; arc size is reduced
						//not too small if tolerance is OK
						else
							k2f = kmidest;
					}
					else
					{
						Arc2F arc = new Arc2F((Point2F)xs,(Point2F)xe, (float)(ang/ Math.PI * 180));
						if(_TestPolyArc(k1f, k2f, 0, ref arc, tolerance))
						{
							// The bulge is tan(sweep/4) with the sweep in radians, and it is
							// stored on the segment's start vertex.
							np.Add(xs, (float) (Math.Tan(ang/4)));
							k1f = k2f;
							k2f = k2;
						}
						else
							k2f = kmidest;
					}
				}
			}
			np.Closed = Closed;
			// The final end point is added as a vertex, or the polyline is closed instead when
			// that point coincides with the first vertex.
			if(np.Points.Count > 0)
			{
				if(np.Points[np.Points.Count-1].Point != xe)
				{
					if(Point3F.Distance(np.Points[0].Point, xe) < 1.401e-42f)
						np.Closed = true;
					else
						np.Add(xe, 0);
				}
				else if (Point3F.Distance(np.Points[0].Point, np.Points[np.Points.Count-1].Point) < 1.401e-42f)
				{
					np.Points.RemoveAt( np.Points.Count - 1);
					np.Closed = true;
				}
			}
			return np;
		}

		public object Clone()
		{
			GOBSpline sp = new GOBSpline();
			// ControlPoints and FitPoints are shared with the clone, while Knots and Weights are
			// copied. The flags and tolerances are not copied.
			sp.ControlPoints = ControlPoints;
			sp.FitPoints = FitPoints;
			sp.Knots = (float[]) Knots.Clone();
			sp.Weights = (float[]) Weights.Clone();
			sp.StartTangent = StartTangent;
			sp.EndTangent = EndTangent;
			sp.Parent = Parent;
			sp.Degree = Degree;
			return sp;
		}
		#endregion
	}
}
