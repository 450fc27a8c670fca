using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Geom;

namespace gob
{
    /// <summary>
    /// Each subclass must be listed here, or XmlSerializer rejects it when it appears where a
    /// GOBPrimitive is declared.
    /// </summary>
    [XmlInclude(typeof(GOBSpline))]
    [XmlInclude(typeof(GOBText))]
    [XmlInclude(typeof(GOBRectangle))]
    [XmlInclude(typeof(GOBArc))]
    [XmlInclude(typeof(GOBLine))]
    [XmlInclude(typeof(GOBCircle))]
    [XmlInclude(typeof(GOBPoints))]
    [XmlInclude(typeof(GOBPolyLine))]
    [XmlRoot("prim")]

    public class GOBPrimitive
    {
        [XmlIgnoreAttribute]
        public string SourceText;

        protected int _id;
        [CategoryAttribute("Info")]
		[XmlAttribute("id"),
		 DefaultValue(0),
		 DescriptionAttribute("This is a unique ID used to select objects within scripts."),
		 ReadOnly(true)
		]
		public int ID
		{
			/* READ-WRITE */
			get { return _id; }
			set { _id = value; }
		}
		[XmlIgnoreAttribute]
		public bool Selected = false;


		protected Object _Parent;

		/* ---------------------------------------------------------------------------- */
		public GOBPrimitive()
		{
			// Zero is also the declared XML default, so an unassigned ID is left out of the saved
			// attribute.
			ID = 0; /* invalid ID, indicates that an ID must be assigned! */
			Parent = null; /* no parent by default (should be a GOBLayer) */
		}

		/* ------PROPERTIES OF THE GENERIC GOB PRIMITIVE TYPE-------------------------- */
		/* Parent */
		[BrowsableAttribute(false),
		 XmlIgnoreAttribute
		]
		public virtual Object Parent
		{
			/* READ-WRITE */
			get { return _Parent; }
			set { _Parent = value; }
		}
		/* Layer */
		[CategoryAttribute("Info"),
		 ReadOnlyAttribute(true),
		 XmlIgnoreAttribute
		]
		public virtual string Layer
		{
			/* READ-ONLY */
			get 
			{ 
				// Only an exact GOBLayer parent yields a name; a subclass of GOBLayer or any other
				// parent gives an empty string.
				if (Parent != null &&
					Parent.GetType().Equals (typeof(GOBLayer)))
					return ((GOBLayer)Parent).Name;
				return String.Empty;
			}
		}

		[XmlIgnoreAttribute,
		 CategoryAttribute("Info"),
		 ReadOnlyAttribute(true)
		]
		public virtual string PrimitiveType
		{
			/* READ-ONLY primitive type as a string */
			get { return this.GetType().Name; }
		}

		
		public virtual void GetExtents(ref PointF min, ref PointF max) {}
		public virtual void GetScreenExtents(ref PointF min, ref PointF max, GeometryView gv) {}
		public virtual void GetExtrema (ref Point3F min, ref Point3F max)
			{ min = Point3F.Undefined; max = Point3F.Undefined; }

		/* ------STATIC FUNCTIONS----------------------------------------------------- */
		/* FUNCTION : ParseString(string,string)
		 This is a static function which takes a line of text and parses it
		 into a matching GOBPrimitive, returned by the function. Parse errors are appended
		 to errs. */
		public static GOBPrimitive ParseString(string s, StringBuilder errs, long linenum)
		{
			ArrayList tokens = new ArrayList();
			// Matches runs of non-whitespace, and also zero-length matches between them, which the
			// loop below drops, so "line  1 2" yields three tokens.
			string pattern = "([^\\s]*)";
			Regex regex = new Regex(pattern, RegexOptions.None);
			Match m;
			tokens.Clear();
			for (m = regex.Match(s); m.Success; m = m.NextMatch())
			{
				if (m.Groups[1].ToString() != "")
					tokens.Add(m.Groups[1].ToString());
			}

			// Blank or whitespace-only lines give no tokens and produce null without adding any
			// error text.
			if (tokens.Count == 0)
			{
				/* this is a null/empty line */
				return null;
			}

			GOBPrimitive newprim = null;
			// The keyword match ignores case; an unknown keyword returns null with nothing added
			// to errs, so callers cannot tell it from a blank line.
			switch (tokens[0].ToString().ToLower ()) {
			case "line":
				newprim = new GOBLine ();
				break;
			case "circle":
				newprim = new GOBCircle ();
				break;
			case "points":
				newprim = new GOBPoints ();
				break;
			case "rect":
				newprim = new GOBRectangle ();
				break;
			case "arc":
				newprim = new GOBArc ();
				break;
			case "layer":
				newprim = new GOBLayer ();
				break;
			default:
				/* uh oh, unknown primitive */
				return null;
			}

			// A subclass that does not override ParseTokenList fails here through the base version
			// returning false.
			if (newprim != null && !newprim.ParseTokenList (tokens, errs, linenum))
					return null;
			return newprim;
		}

		protected virtual bool ParseTokenList(ArrayList tokens, StringBuilder errs, long linenum)
			{ return false; } /* overridden by subclasses */

		/* ------GENERIC FUNCTIONS----------------------------------------------------- */
		/* FUNCTION : Paint(...)
		 This is a function which "paints" the current object onto a graphics plane, using
		 a given geometry view, primarily to draw the object to the main window. The current
		 model's geometry view parameter gets pased in, the matrix in there is used to reorient
		 the object onto the graphics display. */
		public virtual void Paint(GeometryView gv, Graphics g, Pen p)
		{
		}
		public virtual void Paint (Matrix4x4F xm, Graphics g, Pen p) {}


		/* FUNCTION : PointIntersect(Geom.Point2F,GeometryView,float)
		 This function returns true if the given point lies within the extents of this primitive.
		 The tolerance parameter indicates the maximum amount of error, in screen pixels, to tolerate. */
		public virtual bool PointIntersect(Point2F p, GeometryView gv, float tolerance)
		{
			// NaN marks "no extents"; the base GetExtents leaves both corners unchanged, so such
			// primitives never hit.
			PointF min = new PointF(float.NaN, float.NaN), max = min;
			this.GetExtents(ref min, ref max);
			if (float.IsNaN(min.X) || float.IsNaN(max.X)) return false;
			// The bounds are inclusive, so a point exactly on an edge counts as a hit; tolerance
			// is not applied in this base test.
			if (p.X >= min.X && p.X <= max.X && p.Y >= min.Y && p.Y <= max.Y)
				return true;
			return false;
		}
		/* FUNCTION : WithinRect(RectangleF,GeometryView)
		 This function returns true if the current primitive is within a given RectangleF, in
		 screen coordinates, using the given GeometryView's transformation matrix */
		public virtual bool WithinRect(RectangleF r, GeometryView gv)
		{
			PointF min = new PointF(float.NaN, float.NaN), max = min;
			this.GetScreenExtents(ref min, ref max, gv);
			if (float.IsNaN(min.X) || float.IsNaN(max.X)) return false;
			// The whole screen box must lie inside r; a primitive that only crosses the rectangle
			// is not selected.
			if (min.X >= r.X && min.Y >= r.Y && max.X <= (r.X+r.Width) && max.Y <= (r.Y+r.Height))
				return true;
			return false;
		}
		public virtual void Update() {}	/* tell the object to update parameters bound to it! */
		protected void _GetPointFExtrema(PointF[] pts, ref PointF min, ref PointF max)
		{
			// Starts both corners at NaN so that an empty array leaves them NaN, which the callers
			// above read as "no extents".
			min.X = min.Y = float.NaN; max = min;
			foreach (PointF p in pts) {
				// The first point seeds both corners; for example (3,1) then (1,5) gives min (1,1)
				// and max (3,5).
				if (float.IsNaN(min.X))	 {
					min = p; max = p; continue; }
				min.X = Math.Min(min.X, p.X);
				min.Y = Math.Min(min.Y, p.Y);
				max.X = Math.Max(max.X, p.X);
				max.Y = Math.Max(max.Y, p.Y);
			}
		}
	}
}
