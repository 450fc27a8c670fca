/*
 * Stores a DXF-style polyline as a list of vertices, each with a bulge that turns the segment to
 * the next vertex into an arc (sweep = 4·atan(bulge); zero means a straight segment), and derives
 * everything else from that list. Update rebuilds a cached list of line and arc sub-primitives and
 * the winding Direction. Extents, painting and hit tests rebuild that cache lazily when it is null
 * or empty, but Add and the Closed setter do not reset it, so edits after the first build need an
 * explicit Update. The geometry helpers all walk the same vertex pairs, wrapping from the last
 * vertex back to the first only when Closed. They offset the outline, find and split at
 * self-crossings, test containment and proximity, reverse, join several polylines and drop
 * coincident vertices. PolyLineItemList is the typed vertex collection that XML serialization
 * reads and writes.
 */
namespace gob {
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Xml.Serialization;
    using System.ComponentModel;

#region Serialization

    /// <summary>
    /// a PolyLineItemList (used in XML serialization)
    /// </summary>
    public class PolyLineItemList : CollectionBase {
        /// <summary>
        /// constructor for PolyLineItemList
        /// </summary>
        public PolyLineItemList() {}

        /// <summary>
        /// constructor for PolyLineItemList
        /// </summary>
        /// <param name="size">initial size</param>
        public PolyLineItemList(int size) {
            // Fills the list with size PolyLineItem.Undefined placeholders so entries can then be
            // assigned by index, which Reverse relies on; a size of zero or less gives an empty
            // list.
            for (int i = 0; i < size; i++) {
                List.Add(PolyLineItem.Undefined);
            }
        }

        /// <summary>
        /// constructor for PolyLineItemList (copier)
        /// </summary>
        /// <param name="src">source list</param>
        public PolyLineItemList(PolyLineItemList src) {
            // Adds each entry of src in the same order; src must not be null.
            foreach (PolyLineItem item in src) {
                List.Add(item);
            }
        }

        /// <summary>
        /// add a PolyItem
        /// </summary>
        /// <param name="p">PolyItem</param>
        public void Add(PolyLineItem p) {
            List.Add(p);
        }

        /// <summary>
        /// indexer for List
        /// </summary>
        public PolyLineItem this[int index] {
            // Casts the stored object back to PolyLineItem; an index outside 0..Count-1 throws
            // from the underlying list.
            get { return (PolyLineItem)List[index]; }
            set { List[index] = value; }
        }

        /// <summary>
        /// IndexOf method for List
        /// </summary>
        /// <param name="item">PolyLineItem to find</param>
        /// <returns>index of item</returns>
        public int IndexOf(PolyLineItem item) {
            return List.IndexOf(item);
        }
    }
#endregion

    //======================================================================

    /// <summary>
    /// DXF POLYLINE primitive
    /// </summary>
    public class GOBPolyLine : GOBPrimitive {
        /// <summary>
        /// PolyLine VertexCoordinates (with Bulge)
        /// </summary>
        [XmlArray("pts"), XmlArrayItem("p", typeof(PolyLineItem))]
        public PolyLineItemList Points;

        /// <summary>
        /// Closed property backing store
        /// </summary>
        protected bool _Closed;
        /// <summary>
        /// true if this polyline is closed
        /// </summary>
        [XmlAttribute("Closed")]
        [DefaultValue(false)]
        public bool Closed {
            get {
                return _Closed;
            }
            set {
                // Changing Closed does not rebuild the cached sub-primitives or Direction; call
                // Update afterwards if they were already built.
                _Closed = value;
            }
        }

        /// <summary>
        /// Direction property backing store
        /// </summary>
        protected Geom.RotationDirection _Direction = Geom.RotationDirection.Unknown;
        /// <summary>
        /// direction of polyline (CW or CCW)
        /// </summary>
        public Geom.RotationDirection Direction {
            // Only Update and the copy constructor assign the backing field, so this stays Unknown
            // until Update has run, either directly or through a method that rebuilds the cache.
            get { return _Direction; }
        }

        /// <summary>
        /// Prims property backing store
        /// </summary>
        private ArrayList _prims;
        /// <summary>
        /// interpreted polyline (not serialized)
        /// </summary>
        [XmlIgnore()]
        [Browsable(false)]
        public ArrayList SubPrimitives {
            get {
                // An empty cache is treated like a missing one, so a polyline with fewer than two
                // vertices, whose interpretation is empty, is reinterpreted on every access.
                if (_prims == null || _prims.Count == 0) Update();
                return _prims;
            }
        }

        /// <summary>
        /// default constructor for GOBPolyLine
        /// </summary>
        public GOBPolyLine() {
            // _prims starts null so the first use of SubPrimitives, extents, painting or hit
            // testing builds it.
            Points = new PolyLineItemList();
            _prims = null;
        }

        /// <summary>
        /// constructor for GOBPolyLine
        /// </summary>
        /// <param name="size">initial size of points</param>
        public GOBPolyLine(int size) {
            // Points holds size Undefined placeholders here; they must be replaced before use,
            // because an Undefined vertex ends the walk in _InterpretPoints.
            Points = new PolyLineItemList(size);
        }

        /// <summary>
        /// copier constructor for Polyline
        /// </summary>
        /// <param name="src">source GOBPolyLine</param>
        public GOBPolyLine(GOBPolyLine src) {
            // Copies the vertex list, Closed and Direction but not the cached sub-primitives,
            // which the copy rebuilds on first use.
            Points = new PolyLineItemList(src.Points);
            Closed = src.Closed;
            _Direction = src._Direction;
        }

        /// <summary>
        /// add a point
        /// </summary>
        /// <param name="p">point to add</param>
        /// <param name="bulge">bulge for point</param>
        public void Add(Geom.Point3F p, float bulge) {
            // Appends a vertex whose bulge shapes the segment to the next vertex; the cached
            // sub-primitives are not reset, so call Update if they were already built.
            Points.Add(new PolyLineItem(p, bulge));
        }

        /// <summary>
        /// interpret points to _prims
        /// </summary>
        private void _InterpretPoints() {
            // Always replaces the cache with a new list, so a polyline of fewer than two vertices
            // ends with an empty one.
            _prims = new ArrayList();
            if (Points.Count < 2) return;
            // pa collects the vertices of the current run of straight segments; pl is the vertex
            // whose outgoing segment is being handled and pn is that segment's end vertex.
            Geom.Point3FArray pa = new Geom.Point3FArray();
            PolyLineItem pn = PolyLineItem.Undefined;
            PolyLineItem pl = PolyLineItem.Undefined;
            pl = Points[0];
            // The walk ends when pl becomes Undefined, one step after pn runs off the end: past
            // the last vertex for an open polyline, or past the wrap back to vertex 0 for a closed
            // one.
            for(int i = 1; !pl.IsUndefined; i++) {
                if (i < Points.Count) {
                    pn = Points[i];
                }
                else if (Closed && i == Points.Count) {
                    pn = Points[0];
                }
                else {
                    pn = PolyLineItem.Undefined;
                }
                // A straight segment only adds its start to the run; its end is added when the run
                // is flushed. For open A, B, C with zero bulges, A and B are added, then at C pn
                // is Undefined, so C is appended and one GOBLine A-B-C is emitted.
                if (pl.Bulge == 0.0 && !pn.IsUndefined) {
                    pa.Add(pl.Point);
                }
                else {
                    // The run of lines is flushed before an arc or at the end, with the current
                    // vertex as its last point.
                    if (pa.Count > 0) {
                        pa.Add(pl.Point);
                        _prims.Add(new GOBLine(pa));
                        pa.Clear();
                    }
                    if (!pn.IsUndefined) {
                        // The value passed is 4·atan(bulge), so a bulge of 1 gives π (a half
                        // circle) and a negative bulge gives a negative sweep.
                        GOBArc prim = new GOBArc(pl.Point, pn.Point, (float)(Math.Atan(pl.Bulge) * 4));
                        // Arcs whose constructed point is Undefined are left out of the cache.
                        if (!prim.Point.IsUndefined) {
                            _prims.Add(prim);
                        }
                    }
                }
                // Advancing pl to pn also carries Undefined forward, which is what ends the loop.
                pl = pn;
            }
        }

        #region overrides

        /// <summary>
        /// Get the extents for this primitive
        /// </summary>
        /// <param name="min">reference to min point</param>
        /// <param name="max">reference to max point</param>
        public override void GetExtents(ref PointF min, ref PointF max) {
            // Both outputs start as NaN and stay NaN when there are no sub-primitives, so callers
            // must check for NaN.
            PointF pmin = new PointF(float.NaN, float.NaN);
            PointF pmax = new PointF(float.NaN, float.NaN);
            min = pmin;
            max = pmax;
            bool first = true;
            // The second check returns with NaN extents when rebuilding still yields nothing, for
            // example with fewer than two vertices.
            if (_prims == null || _prims.Count == 0) Update();
            if (_prims == null || _prims.Count == 0) return;
            foreach (GOBPrimitive prim in _prims) {
                // pmin and pmax are reused across iterations and receive each sub-primitive's box
                // in turn.
                prim.GetExtents(ref pmin, ref pmax);

                // The running box is replaced rather than merged on the first primitive and
                // whenever it still holds NaN. Math.Max and Math.Min return NaN when either
                // argument is NaN, so an early NaN box would otherwise persist.
                if ((first)
                        || float.IsNaN(min.X)
                        || float.IsNaN(max.X)
                        || float.IsNaN(min.Y)
                        || float.IsNaN(max.Y)
                        ) {
                    min = pmin;
                    max = pmax;
                    first = false;
                }
                else {
                    // Merging example: boxes (0,0)-(2,1) and (1,-1)-(3,0.5) give (0,-1)-(3,1).
                    max.X = Math.Max(max.X, pmax.X);
                    max.Y = Math.Max(max.Y, pmax.Y);
                    min.X = Math.Min(min.X, pmin.X);
                    min.Y = Math.Min(min.Y, pmin.Y);
                }
            }
        }

        /// <summary>
        /// Get the extrema points for this primitive (in model coordinates)
        /// </summary>
        /// <param name="min">reference to min point</param>
        /// <param name="max">reference to max point</param>
        public override void GetExtrema(ref Geom.Point3F min, ref Geom.Point3F max) {
            // Same merging as GetExtents, but in model coordinates and including Z; only X and Y
            // are checked for NaN when deciding whether to replace the running box.
            Geom.Point3F pmin = Geom.Point3F.Undefined;
            Geom.Point3F pmax = Geom.Point3F.Undefined;
            min = pmin;
            max = pmax;
            bool first = true;
            if (_prims == null || _prims.Count == 0) Update();
            if (_prims == null || _prims.Count == 0) return;
            foreach (GOBPrimitive prim in _prims) {
                prim.GetExtrema(ref pmin, ref pmax);
                if (first
                        || float.IsNaN(min.X)
                        || float.IsNaN(max.X)
                        || float.IsNaN(min.Y)
                        || float.IsNaN(max.Y)
                        ) {
                    min = pmin;
                    max = pmax;
                    first = false;
                }
                else {
                    max.X = Math.Max(max.X, pmax.X);
                    max.Y = Math.Max(max.Y, pmax.Y);
                    max.Z = Math.Max(max.Z, pmax.Z);
                    min.X = Math.Min(min.X, pmin.X);
                    min.Y = Math.Min(min.Y, pmin.Y);
                    min.Z = Math.Min(min.Z, pmin.Z);
                }
            }
        }

        /// <summary>
        /// paint the GOBPolyLine on a graphics object with a pen
        /// </summary>
        /// <param name="gv">GeometryView</param>
        /// <param name="g">graphics to paint on</param>
        /// <param name="p">pen for painting</param>
        public override void Paint(GeometryView gv, System.Drawing.Graphics g, System.Drawing.Pen p) {
            // Delegates to the matrix overload with the view's current model-to-screen transform.
            Paint(gv.XFormMatrix, g, p);
        }

        /// <summary>
        /// paint the GOBPolyLine on a graphics object with a pen
        /// </summary>
        /// <param name="xm">model-to-screen transform</param>
        /// <param name="g">graphics to paint on</param>
        /// <param name="p">pen for painting</param>
        public override void Paint(Geom.Matrix4x4F xm, System.Drawing.Graphics g, System.Drawing.Pen p) {
            if (_prims == null || _prims.Count == 0) Update();
            if (_prims == null || _prims.Count == 0) return;
            // Each cached GOBLine or GOBArc draws itself with the same pen, in vertex order.
            foreach (GOBPrimitive prim in _prims) {
                prim.Paint(xm, g, p);
            }
        }

        /// <summary>
        /// get 2D extents of screen rectangle (wrt plane z=0)
        /// </summary>
        /// <param name="min">minumum point of extents</param>
        /// <param name="max">maximum point of extents</param>
        /// <param name="gv">GeometryView containing viewer</param>
        public override void GetScreenExtents(ref PointF min, ref PointF max, GeometryView gv) {
            if (_prims == null || _prims.Count == 0) Update();
            if (_prims == null || _prims.Count == 0) return;
            // Two slots per sub-primitive: C# evaluates arguments left to right, so the first
            // pa[ca++] is the even slot, receiving min, and the second is the odd slot, receiving
            // max.
            PointF[] pa = new PointF[2 * _prims.Count];
            int ca = 0;
            foreach (GOBPrimitive prim in _prims) {
                prim.GetScreenExtents(ref pa[ca++], ref pa[ca++], gv);
            }
            // All collected corners are then reduced to one overall screen min and max.
            _GetPointFExtrema(pa, ref min, ref max);
        }

        /// <summary>
        /// paint the GOBPolyLine on a graphics object with two pens
        /// </summary>
        /// <param name="xm">model-to-screen transform</param>
        /// <param name="g">graphics to paint on</param>
        /// <param name="arcpen">pen for painting arcs</param>
        /// <param name="linepen">pen for painting lines</param>
        public void Paint(Geom.Matrix4x4F xm, System.Drawing.Graphics g, System.Drawing.Pen arcpen, System.Drawing.Pen linepen) {
            if (_prims == null || _prims.Count == 0) Update();
            if (_prims == null || _prims.Count == 0) return;
            foreach (GOBPrimitive prim in _prims) {
                // The cache holds only GOBArc and GOBLine objects as built by _InterpretPoints, so
                // arcs get arcpen and the runs of lines get linepen.
                if (prim is GOBArc) {
                    prim.Paint(xm, g, arcpen);
                }
                else {
                    prim.Paint(xm, g, linepen);
                }
            }
        }

        #endregion

        /// <summary>
        /// calculate a fill arc between two points around a center, avoiding the check point
        /// </summary>
        /// <param name="center">center of the arc</param>
        /// <param name="p1">start point</param>
        /// <param name="p2">end point</param>
        /// <param name="pcheck">point the arc should not cross towards</param>
        /// <returns>fill arc</returns>
        private Geom.Arc2F _CalcFillArc(Geom.Point2F center, Geom.Point2F p1, Geom.Point2F p2, Geom.Point2F pcheck) {
            // Arc2F angles here are in degrees, as the comparisons with 360 and 300 show.
            Geom.Arc2F arc = new Geom.Arc2F(center, p1, p2);
            Geom.Vector2F v1 = new Geom.Vector2F(center, p1);
            Geom.Vector2F v2 = new Geom.Vector2F(center, p2);
            // The determinant of the two radius vectors is the z component of their cross product.
            // When it is positive, p2 lies counter-clockwise from p1 around center and the sweep
            // is made positive; when it is zero or negative the sweep is made negative. For
            // example, center (0,0), p1 (1,0) and p2 (0,1) give a determinant of 1, so a sweep of
            // -270 becomes 90.
            if (Geom.Vector2F.Determinant(v1, v2) <= 0f) {
                if (arc.Sweep > 0f) {
                    arc.Sweep = arc.Sweep - 360f;
                }
            }
            else if (arc.Sweep < 0f) {
                arc.Sweep = 360f + arc.Sweep;
            }
            // If the line from center towards pcheck crosses the arc, the arc is switched to go
            // the other way round; a sweep of 90 becomes -270.
            Geom.Line2F hits = arc.LineIntersect(new Geom.Line2F(center, pcheck));
            if (!hits.p1.IsUndefined || !hits.p2.IsUndefined) {
                if (arc.Sweep > 0f) {
                    arc.Sweep = arc.Sweep - 360f;
                }
                else {
                    arc.Sweep = 360f - arc.Sweep;
                }
            }
            // Arcs longer than 300 degrees are switched once more; a sweep of 330 becomes -30.
            if (Math.Abs(arc.Sweep) > 300f) {
                if (arc.Sweep > 0f) {
                    arc.Sweep = arc.Sweep - 360f;
                }
                else {
                    arc.Sweep = 360f - arc.Sweep;
                }
            }
            return arc;
        }

        /// <summary>
        /// calculate a fill arc between two points around a center, bulging along a direction
        /// </summary>
        /// <param name="center">center of the arc</param>
        /// <param name="p1">start point</param>
        /// <param name="p2">end point</param>
        /// <param name="v">direction the middle of the arc should point to</param>
        /// <returns>fill arc</returns>
        private Geom.Arc2F _CalcFillArcAlong(Geom.Point2F center, Geom.Point2F p1, Geom.Point2F p2, Geom.Vector2F v) {
            Geom.Arc2F arc = new Geom.Arc2F(center, p1, p2);
            // Start and sweep are converted from degrees to radians so that the arc's middle
            // direction can be compared with v.
            double start = arc.Start / 180f * Math.PI;
            double sweep = arc.Sweep / 180f * Math.PI;
            // diff is the absolute angle between the arc's midpoint direction and v, which the
            // next lines fold into 0..π; for example, 450° becomes 90° and 270° becomes 90°.
            double diff = Math.Abs(start + sweep / 2d - Math.Atan2(v.Y, v.X));
            while (diff > 2 * Math.PI) {
                diff -= 2 * Math.PI;
            }
            if (diff > Math.PI) {
                diff = 2 * Math.PI - diff;
            }
            // If the middle is more than 90 degrees away from v, the arc is swapped for the other
            // way round the circle. With start 0 and sweep 90 the middle is at 45°; if v points to
            // 225° the difference is 180°, so the sweep becomes -270, whose middle lies at 225°.
            if (diff > Math.PI / 2) {
                if (arc.Sweep > 0f) {
                    arc.Sweep = arc.Sweep - 360f;
                }
                else {
                    arc.Sweep = 360f + arc.Sweep;
                }
            }
            // Any arc over 300 degrees is then swapped back the same way, so -330 becomes 30 and
            // fills never wrap almost fully round.
            if (Math.Abs(arc.Sweep) > 300f) {
                if (arc.Sweep > 0f) {
                    arc.Sweep = arc.Sweep - 360f;
                }
                else {
                    arc.Sweep = 360f + arc.Sweep;
                }
            }
            return arc;
        }

        /// <summary>
        /// create a polyline offset from this one
        /// </summary>
        /// <param name="offset">offset distance</param>
        /// <returns>offset polyline</returns>
        public GOBPolyLine CreateOffsetPolyLine(float offset) {
            // Each source segment is moved sideways (lines) or given a new radius (arcs), then
            // joined to the previous moved piece, which is kept in prev as a Line2F or Arc2F. When
            // the two pieces cross, their intersection becomes the shared vertex; when they do
            // not, a fill arc around the original vertex bridges the gap. Points must not be empty
            // because z is read from Points[0], and every output vertex gets that z.
            GOBPolyLine result = new GOBPolyLine();
            result.Closed = Closed;
            PolyLineItem pi;
            Geom.Point2F p0, p1;
            Geom.Point2F ip;
            Geom.Line2F hits;
            Geom.Arc2F fill;
            float z = Points[0].Point.Z;
            object prev = null;
            // first is the index of the first non-degenerate segment; it advances past leading
            // zero-length segments while count is 0, and the extra pass revisits that segment.
            int first = 0;
            int count = 0;
            // The loop runs one step past the last vertex. For a closed polyline that step
            // reprocesses the first segment only to compute its join with the last one, rewriting
            // result.Points[0] instead of appending.
            for (int i = 0; i <= Points.Count; i++) {
                if (i == Points.Count) {
                    pi = Points[first];
                    p1 = (Geom.Point2F)Points[first + 1].Point;
                }
                else {
                    pi = Points[i];
                    // For an open polyline, reaching the last vertex means there are no more
                    // segments: the end of the last moved piece is appended as the final vertex
                    // and the walk stops.
                    if (i == Points.Count - 1) {
                        if (!Closed) {
                            if (prev is Geom.Line2F) {
                                result.Points.Add(new PolyLineItem(((Geom.Line2F)prev).p2, z, 0f));
                            }
                            else if (prev is Geom.Arc2F) {
                                result.Points.Add(new PolyLineItem(((Geom.Arc2F)prev).P2, z, 0f));
                            }
                            break;
                        }
                        // For a closed polyline, the last vertex's segment wraps to the start of
                        // the first non-degenerate segment.
                        p1 = (Geom.Point2F)Points[first].Point;
                    }
                    else {
                        p1 = (Geom.Point2F)Points[i + 1].Point;
                    }
                }
                p0 = (Geom.Point2F)pi.Point;
                // Zero-length segments produce no piece and keep prev unchanged, so the next real
                // segment joins to the last real one.
                if (p0.X == p1.X && p0.Y == p1.Y) {
                    if (count == 0) first++;
                    continue;
                }
                count++;
                if (pi.Bulge == 0f) {
                    //offset the line segment along its normal
                    Geom.Vector2F nv = new Geom.Vector2F(p1.X - p0.X, p1.Y - p0.Y);
                    nv = nv.Normal().Unit();
                    nv.X = nv.X * offset;
                    nv.Y = nv.Y * offset;
                    Geom.Line2F line = new Geom.Line2F(p0.X + nv.X, p0.Y + nv.Y, p1.X + nv.X, p1.Y + nv.Y);
                    // The first piece contributes only its start; where it ends is decided by the
                    // next join.
                    if (prev == null) {
                        result.Points.Add(new PolyLineItem(line.p1, z, 0f));
                    }
                    else if (prev is Geom.Line2F) {
                        Geom.Line2F pline = (Geom.Line2F)prev;
                        // When two moved lines intersect, ip becomes their shared corner.
                        // Undefined means no intersection was found, so a fill arc is built around
                        // the original vertex p0, from the previous piece's end to this piece's
                        // start.
                        ip = Geom.Line2F.Intersect(line, pline);
                        if (ip.IsUndefined) {
                            fill = _CalcFillArcAlong(p0, pline.p2, line.p1, new Geom.Vector2F(pline));
                            // Tiny fills, with radius up to 0.0001 or sweep up to 0.001 degrees,
                            // are dropped. Otherwise the previous end gets the fill's bulge,
                            // tan(sweep/4) with the sweep in radians, so the fill runs from there
                            // to the new start.
                            if (fill.Radius > 0.0001f && Math.Abs(fill.Sweep) > 0.001f) {
                                result.Points.Add(new PolyLineItem(pline.p2, z, (float)Math.Tan(fill.Sweep / 180f * Math.PI / 4d)));
                            }
                            result.Points.Add(new PolyLineItem(line.p1, z, 0f));
                        }
                        else if (i == Points.Count) {
                            result.Points[0] = new PolyLineItem(ip, z, result.Points[0].Bulge);
                        }
                        else {
                            result.Points.Add(new PolyLineItem(ip, z, 0f));
                        }
                    }
                    else if (prev is Geom.Arc2F) {
                        Geom.Arc2F parc = (Geom.Arc2F)prev;
                        // An arc followed by a line: when the two cross, the vertex that began the
                        // previous arc gets a new bulge so that the arc ends exactly at the
                        // crossing ip.
                        hits = parc.LineIntersect(line);
                        if (hits.p1.IsUndefined && hits.p2.IsUndefined) {
                            fill = _CalcFillArcAlong(p0, parc.P2, line.p1, new Geom.Vector2F(line.p2, line.p1));
                            if (fill.Radius > 0.0001f && Math.Abs(fill.Sweep) > 0.001f) {
                                result.Points.Add(new PolyLineItem(parc.P2, z, (float)Math.Tan(fill.Sweep / 180f * Math.PI / 4d)));
                            }
                            result.Points.Add(new PolyLineItem(line.p1, z, 0f));
                        }
                        else {
                            double diff;
                            if (hits.p1.IsUndefined) {
                                ip = hits.p2;
                                diff = _ArcSweepDiff(parc, ip);
                            }
                            else if (!hits.p2.IsUndefined) {
                                // When there are two crossings, the one reached after the larger
                                // swept angle along the previous arc is used.
                                double diff1 = _ArcSweepDiff(parc, hits.p1);
                                double diff2 = _ArcSweepDiff(parc, hits.p2);
                                if (Math.Abs(diff1) > Math.Abs(diff2)) {
                                    diff = diff1;
                                    ip = hits.p1;
                                }
                                else {
                                    diff = diff2;
                                    ip = hits.p2;
                                }
                            }
                            else {
                                ip = hits.p1;
                                diff = _ArcSweepDiff(parc, ip);
                            }
                            // Rewrites the last vertex's bulge to tan(diff/4), with diff in
                            // radians; for example, diff π/2 gives a bulge of tan(π/8) ≈ 0.414.
                            result.Points[result.Points.Count - 1] = new PolyLineItem(result.Points[result.Points.Count - 1].Point, (float)Math.Tan(diff / 4d));
                            // A sign change means the trimmed arc would run the opposite way; this
                            // is only logged, and the new bulge is kept.
                            if (Math.Sign(diff) != Math.Sign(parc.Sweep)) {
                                ThisApplication.AddLogMessage(LOGLEVEL.Error, "Precision error detected!");
                            }
                            if (i == Points.Count) {
                                result.Points[0] = new PolyLineItem(ip, z, 0f);
                            }
                            else {
                                result.Points.Add(new PolyLineItem(ip, z, 0f));
                            }
                        }
                    }
                    // The moved line, not trimmed to ip, becomes prev; later joins use its line
                    // and its end p2.
                    prev = line;
                }
                else {
                    //offset the arc segment by changing its radius
                    float sweep = (float)Math.Atan(pi.Bulge) * 4f;
                    Geom.Arc2F arc = new Geom.Arc2F(p0, p1, (float)(sweep / Math.PI * 180d));
                    // Negative sweeps shrink the radius by offset and positive ones grow it, so
                    // the side depends on the arc's turning direction as well as on the sign of
                    // offset.
                    if (sweep < 0f) {
                        arc.Radius = arc.Radius - offset;
                    }
                    else {
                        arc.Radius = arc.Radius + offset;
                    }
                    if (prev == null) {
                        // As the first piece, the arc contributes its start, carrying the arc's
                        // own bulge.
                        result.Points.Add(new PolyLineItem(arc.P1, z, (float)Math.Tan(arc.Sweep / 180f * Math.PI / 4d)));
                    }
                    else if (prev is Geom.Line2F) {
                        Geom.Line2F pline = (Geom.Line2F)prev;
                        hits = arc.LineIntersect(pline);
                        // When the arc does not cross the previous line, a fill arc is added
                        // around p0 as in the line case, followed by the arc's start with its
                        // bulge.
                        if (hits.p1.IsUndefined && hits.p2.IsUndefined) {
                            fill = _CalcFillArcAlong(p0, pline.p2, arc.P1, new Geom.Vector2F(pline.p1, pline.p2));
                            if (fill.Radius > 0.0001f && Math.Abs(fill.Sweep) > 0.001f) {
                                result.Points.Add(new PolyLineItem(pline.p2, z, (float)Math.Tan(fill.Sweep / 180f * Math.PI / 4d)));
                            }
                            result.Points.Add(new PolyLineItem(arc.P1, z, (float)Math.Tan(arc.Sweep / 180f * Math.PI / 4d)));
                        }
                        else if (i == Points.Count) {
                            // Closing pass with a crossing: the first output arc is rebuilt from
                            // result vertices 0 and 1 and its bulge, and its start is moved to ip
                            // by subtracting the angle from its start to ip.
                            double fsweep = Math.Atan(result.Points[0].Bulge) * 4d;
                            Geom.Arc2F farc = new Geom.Arc2F((Geom.Point2F)result.Points[0].Point, (Geom.Point2F)result.Points[1].Point, (float)(fsweep / Math.PI * 180d));
                            double nsweep;
                            if (hits.p1.IsUndefined) {
                                ip = hits.p2;
                                nsweep = fsweep - _ArcSweepDiff(farc, ip);
                            }
                            else if (!hits.p2.IsUndefined) {
                                double sweep1 = fsweep - _ArcSweepDiff(farc, hits.p1);
                                double sweep2 = fsweep - _ArcSweepDiff(farc, hits.p2);
                                // When there are two crossings, the one leaving the larger
                                // remaining sweep (by magnitude) is kept.
                                if (Math.Abs(sweep1) > Math.Abs(sweep2)) {
                                    nsweep = sweep1;
                                    ip = hits.p1;
                                }
                                else {
                                    nsweep = sweep2;
                                    ip = hits.p2;
                                }
                            }
                            else {
                                ip = hits.p1;
                                nsweep = fsweep - _ArcSweepDiff(farc, ip);
                            }
                            result.Points[0] = new PolyLineItem(ip, z, (float)Math.Tan(nsweep / 4d));
                        }
                        else {
                            // A line followed by an arc: the arc's start is trimmed to the
                            // crossing, and hits.p1 is preferred when both hits are defined.
                            ip = hits.p1.IsUndefined ? hits.p2 : hits.p1;
                            double diff = _ArcSweepDiff(arc, ip);
                            // A swept angle of almost a full turn, either way, means ip sits at
                            // the arc start, so nothing is trimmed.
                            if (Math.Abs(2 * Math.PI - Math.Abs(diff)) < 0.001) {
                                diff = 0d;
                            }
                            // The remaining sweep and the new start, both in radians. A sweep of
                            // π/2 with ip reached after π/6 leaves π/3, starting π/6 later.
                            double nsweep = sweep - diff;
                            double nstart = arc.Start / 180d * Math.PI + diff;
                            // If trimming would flip the arc's direction, the arc is left
                            // untrimmed and no vertex is added for it; only a log entry is
                            // written.
                            if (Math.Sign(nsweep) != Math.Sign(arc.Sweep)) {
                                ThisApplication.AddLogMessage(LOGLEVEL.Error, "Precision error detected!");
                            }
                            else {
                                // The trimmed arc becomes prev, so the next join works from the
                                // shortened arc.
                                arc.Sweep = (float)(nsweep / Math.PI * 180d);
                                arc.Start = (float)(nstart / Math.PI * 180d);
                                result.Points.Add(new PolyLineItem(ip, z, (float)Math.Tan(nsweep / 4d)));
                            }
                        }
                    }
                    else if (prev is Geom.Arc2F) {
                        Geom.Arc2F parc = (Geom.Arc2F)prev;
                        // An arc followed by an arc: the crossing comes from ArcIntersect, and the
                        // previous arc is ended at the chosen crossing just as in the arc-to-line
                        // join.
                        hits = arc.ArcIntersect(parc);
                        if (hits.p1.IsUndefined && hits.p2.IsUndefined) {
                            // The fill is aimed along the tangent at the previous arc's end.
                            fill = _CalcFillArcAlong(p0, parc.P2, arc.P1, parc.P2Tangent());
                            if (fill.Radius > 0.0001f && Math.Abs(fill.Sweep) > 0.001f) {
                                result.Points.Add(new PolyLineItem(parc.P2, z, (float)Math.Tan(fill.Sweep / 180f * Math.PI / 4d)));
                            }
                            result.Points.Add(new PolyLineItem(arc.P1, z, (float)Math.Tan(arc.Sweep / 180f * Math.PI / 4d)));
                        }
                        else {
                            double diff;
                            if (hits.p1.IsUndefined) {
                                ip = hits.p2;
                                diff = _ArcSweepDiff(parc, ip);
                            }
                            else if (!hits.p2.IsUndefined) {
                                double diff1 = _ArcSweepDiff(parc, hits.p1);
                                double diff2 = _ArcSweepDiff(parc, hits.p2);
                                if (Math.Abs(diff1) > Math.Abs(diff2)) {
                                    diff = diff1;
                                    ip = hits.p1;
                                }
                                else {
                                    diff = diff2;
                                    ip = hits.p2;
                                }
                            }
                            else {
                                ip = hits.p1;
                                diff = _ArcSweepDiff(parc, ip);
                            }
                            result.Points[result.Points.Count - 1] = new PolyLineItem(result.Points[result.Points.Count - 1].Point, (float)Math.Tan(diff / 4d));
                            // On the closing pass the first output arc is trimmed to start at ip
                            // instead of adding a vertex.
                            if (i == Points.Count) {
                                double fsweep = Math.Atan(result.Points[0].Bulge) * 4d;
                                parc = new Geom.Arc2F((Geom.Point2F)result.Points[0].Point, (Geom.Point2F)result.Points[1].Point, (float)(fsweep / Math.PI * 180d));
                                diff = fsweep - _ArcSweepDiff(parc, ip);
                                result.Points[0] = new PolyLineItem(ip, z, (float)Math.Tan(diff / 4d));
                            }
                            else {
                                // Otherwise the current arc is trimmed to begin at ip; unlike the
                                // line-to-arc case, it is updated even when the direction check
                                // logs an error.
                                double adiff = _ArcSweepDiff(arc, ip);
                                diff = sweep - adiff;
                                double nstart = arc.Start / 180d * Math.PI + adiff;
                                if (Math.Sign(diff) != Math.Sign(arc.Sweep)) {
                                    ThisApplication.AddLogMessage(LOGLEVEL.Error, "Precision error detected!");
                                }
                                arc.Sweep = (float)(diff / Math.PI * 180d);
                                arc.Start = (float)(nstart / Math.PI * 180d);
                                result.Points.Add(new PolyLineItem(ip, z, (float)Math.Tan(diff / 4d)));
                            }
                        }
                    }
                    // The arc, trimmed or not, becomes prev for the next join.
                    prev = arc;
                }
            }
            // The result takes Closed from the source, and its cached sub-primitives are built on
            // first use.
            return result;
        }

        /// <summary>
        /// return true if the middle of any segment of poly is within offset of this polyline
        /// </summary>
        /// <param name="poly">polyline to test</param>
        /// <param name="offset">range</param>
        /// <param name="gdoc">containing document</param>
        /// <returns>true if within range</returns>
        public bool PolyWithinRange(GOBPolyLine poly, float offset, GOBFile gdoc) {
            // Only the magnitude of offset is used, so the test is the same on either side.
            offset = Math.Abs(offset);
            // Each segment of poly is represented only by its midpoint; no other point of that
            // segment is tested.
            for (int i = 0; i <= poly.Points.Count - 1; i++) {
                PolyLineItem ppi0 = poly.Points[i];
                PolyLineItem ppi1;
                if (i == poly.Points.Count - 1) {
                    if (!poly.Closed) break;
                    ppi1 = poly.Points[0];
                }
                else {
                    ppi1 = poly.Points[i + 1];
                }
                Geom.Point2F mid;
                if (ppi0.Bulge == 0f) {
                    // Chord midpoint for straight segments.
                    mid = new Geom.Point2F((ppi0.Point.X + ppi1.Point.X) / 2f, (ppi0.Point.Y + ppi1.Point.Y) / 2f);
                }
                else {
                    // For an arc, the point at half the sweep from its start is used; start 0°
                    // with sweep 90° gives the point at 45° on the circle.
                    Geom.Arc2F marc = new Geom.Arc2F((Geom.Point2F)ppi0.Point, (Geom.Point2F)ppi1.Point, (float)(Math.Atan(ppi0.Bulge) * 4d / Math.PI * 180d));
                    double start = marc.Start / 180f * Math.PI;
                    double sweep = marc.Sweep / 180f * Math.PI;
                    mid = new Geom.Point2F(
                        (float)(marc.Center.X + marc.Radius * Math.Cos(start + sweep / 2d)),
                        (float)(marc.Center.Y + marc.Radius * Math.Sin(start + sweep / 2d)));
                }
                // The midpoint is checked against every segment of this polyline, and the method
                // returns true at the first one closer than offset.
                for (int j = 0; j <= Points.Count - 1; j++) {
                    PolyLineItem pi0 = Points[j];
                    PolyLineItem pi1;
                    if (j == Points.Count - 1) {
                        if (!Closed) break;
                        pi1 = Points[0];
                    }
                    else {
                        pi1 = Points[j + 1];
                    }
                    if (pi0.Bulge == 0f) {
                        Geom.Line2F seg = new Geom.Line2F((Geom.Point2F)pi0.Point, (Geom.Point2F)pi1.Point);
                        // Straight segments use the distance Line2F.DistanceToLine reports,
                        // compared by magnitude.
                        if (Math.Abs(seg.DistanceToLine(mid)) < offset) return true;
                    }
                    else {
                        Geom.Arc2F sarc = new Geom.Arc2F((Geom.Point2F)pi0.Point, (Geom.Point2F)pi1.Point, (float)(Math.Atan(pi0.Bulge) * 4d / Math.PI * 180d));
                        // The arc's end points are checked first, then the crossings of the arc
                        // with the line from mid to the arc's center.
                        if (Math.Abs(mid.DistanceTo(sarc.P1)) < offset) return true;
                        if (Math.Abs(mid.DistanceTo(sarc.P2)) < offset) return true;
                        Geom.Line2F radial = new Geom.Line2F(mid, sarc.Center);
                        Geom.Line2F hits = sarc.LineIntersect(radial);
                        // With no crossing, mid can still count as close if its angle from the
                        // center lies within the arc and its distance from the center differs from
                        // the radius by less than offset.
                        if (hits.p1.IsUndefined && hits.p2.IsUndefined) {
                            double angle = Math.Atan2(mid.Y - sarc.Center.Y, mid.X - sarc.Center.X);
                            if (sarc.AngleWithinArc((float)(angle / Math.PI * 180d)) && Math.Abs(sarc.Radius - radial.Length()) < offset) {
                                return true;
                            }
                        }
                        if (!hits.p1.IsUndefined && Math.Abs(mid.DistanceTo(hits.p1)) < offset) return true;
                        if (!hits.p2.IsUndefined && Math.Abs(mid.DistanceTo(hits.p2)) < offset) return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// return true if Point2F is within tolerance of another
        /// </summary>
        /// <param name="a">point a</param>
        /// <param name="b">point b</param>
        /// <param name="tol">tolerance for a match</param>
        /// <returns>true if match</returns>
        private bool _P2FMatchTol(Geom.Point2F a, Geom.Point2F b, float tol) {
            // Uses the sum of the X and Y differences, not the Euclidean distance. (0,0) and
            // (0.0004,0.0005) give 0.0009 and match under the 0.001 default, while (0,0) and
            // (0.0006,0.0006) give 0.0012 and do not.
            if (Math.Abs(a.X-b.X) + Math.Abs(a.Y-b.Y) < tol) return true;
            return false;
        }

        /// <summary>
        /// return true if Point2F is within 2 * _zero of another
        /// </summary>
        /// <param name="a">point a</param>
        /// <param name="b">point b</param>
        /// <returns>true if match</returns>
        private bool _P2FMatchTol(Geom.Point2F a, Geom.Point2F b) {
            return _P2FMatchTol(a, b, 0.001f);
        }

        /// <summary>
        /// find intersections of a line with the segments of this polyline
        /// </summary>
        /// <param name="line">line to intersect</param>
        /// <param name="maxitem">index of segment to skip (-1 for none)</param>
        /// <returns>intersection points</returns>
        private Geom.Point2F[] _LineIntersections(Geom.Line2F line, int maxitem) {
            // Collects the crossings of line with every segment except the one at index maxitem,
            // then removes near-coincident duplicates.
            ArrayList pts = new ArrayList();
            for (int i = 0; i <= Points.Count - 1; i++) {
                bool adjacent = false;
                if (i == maxitem) continue;
                // A segment counts as adjacent when it is just before or just after maxitem,
                // including the wrap between the last index and the first.
                if (maxitem == i + 1 || maxitem == i - 1
                        || (i == 0 && maxitem == Points.Count - 1)
                        || (maxitem == 0 && i == Points.Count - 1)) {
                    adjacent = true;
                }
                PolyLineItem pi0 = Points[i];
                PolyLineItem pi1;
                // Segment i runs from vertex i to vertex i+1; the closing segment from the last
                // vertex back to vertex 0 exists only when Closed.
                if (i == Points.Count - 1) {
                    if (!Closed) break;
                    pi1 = Points[0];
                }
                else {
                    pi1 = Points[i + 1];
                }
                if (pi0.Bulge == 0f) {
                    Geom.Point2F ip = Geom.Line2F.Intersect(line, new Geom.Line2F((Geom.Point2F)pi0.Point, (Geom.Point2F)pi1.Point));
                    // On an adjacent segment, a hit that sits on one of the segment's vertices and
                    // also on one of line's endpoints is the shared joint, not a crossing, so it
                    // is discarded.
                    if (adjacent) {
                        if (_P2FMatchTol(ip, (Geom.Point2F)pi0.Point) || _P2FMatchTol(ip, (Geom.Point2F)pi1.Point)) {
                            if (_P2FMatchTol(ip, line.p1) || _P2FMatchTol(ip, line.p2)) {
                                ip = Geom.Point2F.Undefined;
                            }
                        }
                    }
                    if (!ip.IsUndefined) pts.Add(ip);
                }
                else {
                    Geom.Arc2F arc = new Geom.Arc2F((Geom.Point2F)pi0.Point, (Geom.Point2F)pi1.Point, (float)(Math.Atan(pi0.Bulge) * 4d / Math.PI * 180d));
                    Geom.Line2F hits = arc.LineIntersect(line);
                    if (adjacent) {
                        if (_P2FMatchTol(hits.p1, (Geom.Point2F)pi0.Point) || _P2FMatchTol(hits.p1, (Geom.Point2F)pi1.Point)) {
                            if (_P2FMatchTol(hits.p1, line.p1) || _P2FMatchTol(hits.p1, line.p2)) {
                                hits.p1 = Geom.Point2F.Undefined;
                            }
                        }
                        if (_P2FMatchTol(hits.p2, (Geom.Point2F)pi0.Point) || _P2FMatchTol(hits.p2, (Geom.Point2F)pi1.Point)) {
                            if (_P2FMatchTol(hits.p2, line.p1) || _P2FMatchTol(hits.p2, line.p2)) {
                                hits.p2 = Geom.Point2F.Undefined;
                            }
                        }
                        // If both hits match within tolerance, only the first is kept.
                        if (_P2FMatchTol(hits.p2, hits.p1)) {
                            hits.p2 = Geom.Point2F.Undefined;
                        }
                    }
                    if (!hits.p1.IsUndefined) pts.Add(hits.p1);
                    if (!hits.p2.IsUndefined) pts.Add(hits.p2);
                }
            }
            //drop coincident intersection points
            Hashtable dups = new Hashtable();
            // Pairwise scan: each later point within 0.0001 (summed X and Y difference) of an
            // earlier one is marked, so the earliest point of a cluster survives.
            for (int i = 0; i < pts.Count - 1; i++) {
                for (int j = i + 1; j < pts.Count; j++) {
                    if (!dups.ContainsKey(j) && _P2FMatchTol((Geom.Point2F)pts[i], (Geom.Point2F)pts[j], 0.0001f)) {
                        dups.Add(j, null);
                    }
                }
            }
            if (dups.Count == 0) {
                return (Geom.Point2F[])pts.ToArray(typeof(Geom.Point2F));
            }
            ArrayList unique = new ArrayList();
            for (int i = 0; i < pts.Count; i++) {
                if (!dups.ContainsKey(i)) unique.Add(pts[i]);
            }
            return (Geom.Point2F[])unique.ToArray(typeof(Geom.Point2F));
        }

        /// <summary>
        /// find intersections of an arc with the segments of this polyline
        /// </summary>
        /// <param name="arc">arc to intersect</param>
        /// <param name="maxitem">index of segment to skip (-1 for none)</param>
        /// <returns>intersection points</returns>
        private Geom.Point2F[] _ArcIntersections(Geom.Arc2F arc, int maxitem) {
            // Works like _LineIntersections, but for an arc: straight segments are tested with
            // LineIntersect, bulged ones with ArcIntersect, and joint hits are matched against the
            // arc's endpoints P1 and P2.
            ArrayList pts = new ArrayList();
            Geom.Line2F hits = Geom.Line2F.Undefined;
            for (int i = 0; i <= Points.Count - 1; i++) {
                bool adjacent = false;
                if (i == maxitem) continue;
                if (maxitem == i + 1 || maxitem == i - 1
                        || (i == 0 && maxitem == Points.Count - 1)
                        || (maxitem == 0 && i == Points.Count - 1)) {
                    adjacent = true;
                }
                PolyLineItem pi0 = Points[i];
                PolyLineItem pi1;
                if (i == Points.Count - 1) {
                    if (!Closed) break;
                    pi1 = Points[0];
                }
                else {
                    pi1 = Points[i + 1];
                }
                if (pi0.Bulge == 0f) {
                    hits = arc.LineIntersect(new Geom.Line2F((Geom.Point2F)pi0.Point, (Geom.Point2F)pi1.Point));
                }
                else {
                    Geom.Arc2F sarc = new Geom.Arc2F((Geom.Point2F)pi0.Point, (Geom.Point2F)pi1.Point, (float)(Math.Atan(pi0.Bulge) * 4d / Math.PI * 180d));
                    hits = arc.ArcIntersect(sarc);
                }
                if (adjacent) {
                    if (_P2FMatchTol(hits.p1, (Geom.Point2F)pi0.Point) || _P2FMatchTol(hits.p1, (Geom.Point2F)pi1.Point)) {
                        if (_P2FMatchTol(hits.p1, arc.P1) || _P2FMatchTol(hits.p1, arc.P2)) {
                            hits.p1 = Geom.Point2F.Undefined;
                        }
                    }
                    if (_P2FMatchTol(hits.p2, (Geom.Point2F)pi0.Point) || _P2FMatchTol(hits.p2, (Geom.Point2F)pi1.Point)) {
                        if (_P2FMatchTol(hits.p2, arc.P1) || _P2FMatchTol(hits.p2, arc.P2)) {
                            hits.p2 = Geom.Point2F.Undefined;
                        }
                    }
                    if (_P2FMatchTol(hits.p2, hits.p1)) {
                        hits.p2 = Geom.Point2F.Undefined;
                    }
                }
                if (!hits.p1.IsUndefined) pts.Add(hits.p1);
                if (!hits.p2.IsUndefined) {
                    // An exact repeat of hits.p1 is not added a second time.
                    if (hits.p1.X != hits.p2.X || hits.p1.Y != hits.p2.Y) {
                        pts.Add(hits.p2);
                    }
                }
            }
            //drop coincident intersection points
            Hashtable dups = new Hashtable();
            for (int i = 0; i < pts.Count - 1; i++) {
                for (int j = i + 1; j < pts.Count; j++) {
                    if (!dups.ContainsKey(j) && _P2FMatchTol((Geom.Point2F)pts[i], (Geom.Point2F)pts[j], 0.0001f)) {
                        dups.Add(j, null);
                    }
                }
            }
            if (dups.Count == 0) {
                return (Geom.Point2F[])pts.ToArray(typeof(Geom.Point2F));
            }
            ArrayList unique = new ArrayList();
            for (int i = 0; i < pts.Count; i++) {
                if (!dups.ContainsKey(i)) unique.Add(pts[i]);
            }
            return (Geom.Point2F[])unique.ToArray(typeof(Geom.Point2F));
        }

        /// <summary>
        /// find the points where this polyline crosses itself
        /// </summary>
        /// <returns>self intersection points</returns>
        public Geom.Point2F[] FindLoopPoints() {
            // Each segment is tested against all the others, with its own index as maxitem so its
            // joints with its neighbours are not reported. A crossing between two segments can be
            // found once from each of them, and no duplicates are removed across segments here.
            ArrayList pts = new ArrayList();
            for (int i = 0; i <= Points.Count - 1; i++) {
                PolyLineItem pi0 = Points[i];
                PolyLineItem pi1;
                if (i == Points.Count - 1) {
                    // Open polylines have no closing segment.
                    if (!Closed) break;
                    pi1 = Points[0];
                }
                else {
                    pi1 = Points[i + 1];
                }
                Geom.Point2F[] found;
                if (pi0.Bulge == 0f) {
                    Geom.Line2F line = new Geom.Line2F((Geom.Point2F)pi0.Point, (Geom.Point2F)pi1.Point);
                    found = _LineIntersections(line, i);
                }
                else {
                    Geom.Arc2F arc = new Geom.Arc2F((Geom.Point2F)pi0.Point, (Geom.Point2F)pi1.Point, (float)(Math.Atan(pi0.Bulge) * 4d / Math.PI * 180d));
                    found = _ArcIntersections(arc, i);
                }
                if (found.Length > 0) {
                    pts.AddRange(found);
                }
            }
            return (Geom.Point2F[])pts.ToArray(typeof(Geom.Point2F));
        }

        /// <summary>
        /// angle (radians) from the arc start to a point, in the arc's direction
        /// </summary>
        /// <param name="arc">arc</param>
        /// <param name="p">point</param>
        /// <returns>swept angle in radians</returns>
        private double _ArcSweepDiff(Geom.Arc2F arc, Geom.Point2F p) {
            // The arc start and the direction of p from the center are both brought into 0..2π
            // before subtracting; Atan2 returns values in -π..π, so negative angles gain 2π.
            double start = arc.Start / 180d * Math.PI;
            double angle = Math.Atan2(p.Y - arc.Center.Y, p.X - arc.Center.X);
            while (start > 2 * Math.PI) start -= 2 * Math.PI;
            while (start < 0d) start += 2 * Math.PI;
            while (angle > 2 * Math.PI) angle -= 2 * Math.PI;
            while (angle < 0d) angle += 2 * Math.PI;
            double diff = angle - start;
            // The difference is wrapped to follow the arc's direction: 0..2π for a non-negative
            // sweep, -2π..0 for a negative one. With start 350° and p at 10°, diff is -340°, which
            // wraps to 20° for a positive sweep. With start 10°, p at 350° and a negative sweep,
            // 340° becomes -20°.
            if (arc.Sweep >= 0f) {
                if (diff < 0d) {
                    diff = 2 * Math.PI + diff;
                }
            }
            else if (diff > 0d) {
                diff -= 2 * Math.PI;
            }
            return diff;
        }

        /// <summary>
        /// split this polyline at the points where it crosses itself
        /// </summary>
        /// <returns>polyline pieces</returns>
        public GOBPolyLine[] SplitAtLoopPoints() {
            // Vertices are copied into current; at each crossing, current is ended at the crossing
            // point and a new piece starting there is added to result.
            ArrayList result = new ArrayList();
            Geom.Point2F[] found;
            GOBPolyLine current = new GOBPolyLine();
            result.Add(current);
            for (int i = 0; i <= Points.Count - 1; i++) {
                PolyLineItem pi0 = Points[i];
                PolyLineItem pi1;
                // The segment's start vertex is always copied, even when the segment has zero
                // length.
                current.Points.Add(pi0);
                if (i == Points.Count - 1) {
                    if (!Closed) break;
                    pi1 = Points[0];
                }
                else {
                    pi1 = Points[i + 1];
                }
                // Zero-length segments have no crossings; this continue also skips the final
                // append below.
                if (pi0.Point.X == pi1.Point.X && pi0.Point.Y == pi1.Point.Y) continue;
                if (pi0.Bulge == 0f) {
                    Geom.Line2F line = new Geom.Line2F((Geom.Point2F)pi0.Point, (Geom.Point2F)pi1.Point);
                    found = _LineIntersections(line, i);
                    // Crossings on a line are ordered by distance from its start; SortedList keeps
                    // one point per distance, so two crossings at exactly the same distance keep
                    // only the first.
                    SortedList sorted = new SortedList();
                    foreach (Geom.Point2F p in found) {
                        double dist = line.p1.DistanceTo(p);
                        if (!sorted.ContainsKey(dist)) sorted.Add(dist, p);
                    }
                    foreach (Geom.Point2F p in sorted.Values) {
                        // The crossing ends the current piece with a straight step and starts the
                        // next piece.
                        current.Points.Add(new PolyLineItem(p, pi0.Point.Z, 0f));
                        current = new GOBPolyLine();
                        current.Points.Add(new PolyLineItem(p, pi0.Point.Z, 0f));
                        result.Add(current);
                    }
                }
                else {
                    Geom.Arc2F arc = new Geom.Arc2F((Geom.Point2F)pi0.Point, (Geom.Point2F)pi1.Point, (float)(Math.Atan(pi0.Bulge) * 4d / Math.PI * 180d));
                    found = _ArcIntersections(arc, i);
                    if (found.Length > 0) {
                        SortedList sorted = new SortedList();
                        foreach (Geom.Point2F p in found) {
                            // Crossings on an arc are ordered by the absolute angle swept from the
                            // arc's start.
                            double diff = Math.Abs(_ArcSweepDiff(arc, p));
                            if (!sorted.ContainsKey(diff)) sorted.Add(diff, p);
                        }
                        foreach (Geom.Point2F p in sorted.Values) {
                            double sweep = _ArcSweepDiff(arc, p);
                            // The current piece's last vertex gets a bulge that ends its arc at p;
                            // a crossing reached after π/2 gives tan(π/8) ≈ 0.414.
                            current.Points[current.Points.Count - 1] = new PolyLineItem(current.Points[current.Points.Count - 1].Point, (float)Math.Tan(sweep / 4d));
                            current.Points.Add(new PolyLineItem(p, pi0.Point.Z, 0f));
                            // The arc is shortened to start at p, so the next crossing's angle is
                            // measured from there.
                            double start = arc.Start / 180d * Math.PI + Math.Sign(arc.Sweep) * Math.Abs(sweep);
                            sweep = arc.Sweep / 180d * Math.PI - sweep;
                            // If 0.0001 radians or less of the arc remains, no new piece is
                            // started; otherwise the new piece begins at p with the remaining
                            // sweep as its bulge.
                            if (Math.Abs(sweep) > 0.0001) {
                                // A remaining sweep running opposite to the arc's direction is
                                // logged and replaced by the arc's current full sweep.
                                if (Math.Sign(sweep) != Math.Sign(arc.Sweep)) {
                                    ThisApplication.AddLogMessage(LOGLEVEL.Warn,
                                        String.Format("SplitAtLoopPoints arc sweep direction change old={0}, new={1}", arc.Sweep, sweep / Math.PI * 180d));
                                    sweep = arc.Sweep / 180d * Math.PI;
                                }
                                arc.Sweep = (float)(sweep / Math.PI * 180d);
                                arc.Start = (float)(start / Math.PI * 180d);
                                current = new GOBPolyLine();
                                current.Points.Add(new PolyLineItem(p, pi0.Point.Z, (float)Math.Tan(sweep / 4d)));
                                result.Add(current);
                            }
                        }
                    }
                }
                // Reached only for a closed polyline, since open ones break earlier: the closing
                // segment's end, vertex 0, is appended to the last piece.
                if (i == Points.Count - 1) {
                    current.Points.Add(new PolyLineItem(pi1.Point, 0f));
                }
            }
            // If the last piece ends exactly where it started, the repeated end vertex is removed
            // and the piece is marked closed. A closed square without crossings comes back as one
            // closed piece of four vertices.
            if (current.Points.Count > 1) {
                PolyLineItem last = current.Points[current.Points.Count - 1];
                PolyLineItem head = current.Points[0];
                if (last.Point.X == head.Point.X && last.Point.Y == head.Point.Y) {
                    PolyLineItemList pts = new PolyLineItemList();
                    for (int k = 0; k < current.Points.Count - 1; k++) {
                        pts.Add(current.Points[k]);
                    }
                    current.Points = pts;
                    current.Closed = true;
                }
            }
            // Every piece except possibly the last is returned open.
            return (GOBPolyLine[])result.ToArray(typeof(GOBPolyLine));
        }

        /// <summary>
        /// convert this polyline to separate line and arc primitives
        /// </summary>
        /// <returns>primitives</returns>
        public GOBPrimitive[] ToPrimitives() {
            // Unlike the cache built by _InterpretPoints, each straight segment becomes its own
            // GOBLine rather than being merged into a run.
            ArrayList prims = new ArrayList();
            for (int i = 0; i <= Points.Count - 1; i++) {
                PolyLineItem pi0 = Points[i];
                PolyLineItem pi1;
                if (i == Points.Count - 1) {
                    if (!Closed) break;
                    pi1 = Points[0];
                }
                else {
                    pi1 = Points[i + 1];
                }
                if (pi0.Bulge == 0f) {
                    prims.Add(new GOBLine(new Geom.Line2F((Geom.Point2F)pi0.Point, (Geom.Point2F)pi1.Point)));
                }
                else {
                    Geom.Arc2F arc = new Geom.Arc2F((Geom.Point2F)pi0.Point, (Geom.Point2F)pi1.Point, (float)(Math.Atan(pi0.Bulge) * 4d / Math.PI * 180d));
                    // Arcs that come out with no center, a non-positive radius or NaN angles are
                    // left out.
                    if (!arc.Center.IsUndefined && arc.Radius > 0f && !float.IsNaN(arc.Start) && !float.IsNaN(arc.Sweep)) {
                        prims.Add(new GOBArc(arc));
                    }
                }
            }
            return (GOBPrimitive[])prims.ToArray(typeof(GOBPrimitive));
        }

        #region overrides

        /// <summary>
        /// test if a Point2F is near this Primitive
        /// </summary>
        /// <param name="p">Point2F to test</param>
        /// <param name="gv">geometry view containing viewer</param>
        /// <param name="tolerance">allowed tolerance in CAD units</param>
        /// <returns>true if intersects</returns>
        public override bool PointIntersect(Geom.Point2F p, GeometryView gv, float tolerance) {
            if (_prims == null || _prims.Count == 0) Update();
            if (_prims == null || _prims.Count == 0) return false;
            foreach (GOBPrimitive prim in _prims) {
                // Returns true as soon as any sub-primitive reports a hit within tolerance.
                if (prim.PointIntersect(p, gv, tolerance)) return true;
            }
            return false;
        }

        /// <summary>
        /// update object to match member variables
        /// </summary>
        public override void Update() {
            // Both steps read the current Points and Closed: the first replaces the cache and the
            // second recomputes Direction.
            _InterpretPoints();
            _Direction = _GetDirection();
        }

        #endregion

        /// <summary>
        /// return true if Point2F is within polyline
        /// </summary>
        /// <param name="p">Point to test</param>
        /// <returns>true if Point is inside polyline</returns>
        public bool PointInPolyLine(Geom.Point2F p) {
            // Open polylines enclose nothing, so every point counts as outside.
            if (!this.Closed) return false;
            PointF min;
            PointF max;
            min = new PointF(float.NaN, float.NaN);
            max = min;
            // GetExtents also rebuilds the cache if needed; min.X - 1 then places the start of the
            // test segment to the left of the whole outline.
            this.GetExtents(ref min, ref max);
            // The test segment runs from left of the extents, π below p's height, up to p itself,
            // so it is not horizontal. With min.X 0 and p (5,5), it runs from (-1, 1.858) to
            // (5,5).
            Geom.Line2F line = new Geom.Line2F(
                    min.X - 1, p.Y - (float)Math.PI,
                    p.X, p.Y);
            // maxitem -1 skips no segment and marks none as adjacent. An odd number of crossings
            // means p is inside; an even number, including zero, means outside.
            Geom.Point2F[] pts = _LineIntersections(line, -1);
            if (pts.Length % 2 == 0)
                return false;
            return true;
        }

        /// <summary>
        /// return true if any vertex of Poly is inside this (closed) polyline
        /// </summary>
        /// <param name="poly">Poly to test</param>
        /// <returns>true if a vertex of poly is inside this</returns>
        public bool PolyLineInsidePolyLine(GOBPolyLine poly) {
            if (!this.Closed) return false;
            // Returns true as soon as one vertex of poly is inside; poly's segments are not
            // checked, and an empty poly gives false.
            foreach (PolyLineItem pi in poly.Points) {
                if (PointInPolyLine((Geom.Point2F)pi.Point)) return true;
            }
            return false;
        }

        /// <summary>
        /// return true if any vertex of Poly is outside this (closed) polyline
        /// </summary>
        /// <param name="poly">Poly to test</param>
        /// <returns>true if a vertex of poly is outside this</returns>
        public bool PolyLineOutsidePolyLine(GOBPolyLine poly) {
            if (!this.Closed) return false;
            // Returns true as soon as one vertex of poly is outside; poly's segments are not
            // checked, and an empty poly gives false.
            foreach (PolyLineItem pi in poly.Points) {
                if (!PointInPolyLine((Geom.Point2F)pi.Point)) return true;
            }
            return false;
        }

        /// <summary>
        /// determine direction of polyline
        /// </summary>
        /// <returns>rotation direction of the polyline</returns>
        private Geom.RotationDirection _GetDirection() {
            // Open polylines and those with fewer than two vertices get Unknown.
            if (!Closed || Points.Count < 2) return Geom.RotationDirection.Unknown;
            if (Points.Count == 2) {
                // Two vertices can only enclose area through a bulge; the sign (+1 or -1) of the
                // first non-zero bulge is cast straight to RotationDirection.
                if (Points[0].Bulge != 0) {
                    return (Geom.RotationDirection)Math.Sign(Points[0].Bulge);
                }
                if (Points[1].Bulge != 0) {
                    return (Geom.RotationDirection)Math.Sign(Points[1].Bulge);
                }
                //Lines of just two points have no direction
                return Geom.RotationDirection.Unknown;
            }
            // sum accumulates (x0 + x1)·(y1 - y0) over the edges, which is twice the signed area
            // and is positive for counter-clockwise. For the square (0,0),(1,0),(1,1),(0,1), only
            // the edge (1,0)-(1,1) contributes, giving 2·1 = 2, so the result is CCW.
            float sum = 0;
            for (int i = 0; i < Points.Count; i++) {
                PolyLineItem pi0 = Points[i];
                PolyLineItem pi1;
                if (i == Points.Count - 1) {
                    if (!Closed) break;
                    pi1 = Points[0];
                }
                else {
                    pi1 = Points[i + 1];
                }
                if (pi0.Point.X == pi1.Point.X && pi0.Point.Y == pi1.Point.Y) continue;
                if (pi0.Bulge == 0) {
                    //calculate linear portion
                    sum += (pi0.Point.X + pi1.Point.X) * (pi1.Point.Y - pi0.Point.Y);
                }
                else {
                    //calculate arc portions
                    Geom.Arc2F arc = new Geom.Arc2F((Geom.Point2F)pi0.Point, (Geom.Point2F)pi1.Point, (float)(Math.Atan(pi0.Bulge) * 4 / Math.PI * 180));
                    // Each arc is replaced by two chords through the point at half its sweep, so
                    // its bulge still affects the sign of the area.
                    Geom.Point2F mp = arc.Center;
                    double ma = arc.Start / 180.0 * Math.PI + arc.Sweep / 180.0 * Math.PI / 2.0;
                    mp.X += (float)(arc.Radius * Math.Cos(ma));
                    mp.Y += (float)(arc.Radius * Math.Sin(ma));
                    sum += (pi0.Point.X + mp.X) * (mp.Y - pi0.Point.Y);
                    sum += (mp.X + pi1.Point.X) * (pi1.Point.Y - mp.Y);
                }
            }
            // A zero sum, for example from three collinear vertices, gives Unknown.
            if (sum < 0) return Geom.RotationDirection.CW;
            if (sum > 0) return Geom.RotationDirection.CCW;
            return Geom.RotationDirection.Unknown;
        }

        /// <summary>
        /// reverse the order of the vertices in Points, and update
        /// </summary>
        public void Reverse() {
            // Pre-filled with placeholders so the loop can assign entries by index.
            PolyLineItemList nPoints = new PolyLineItemList(Points.Count);
            int n = 0;
            float bulge;
            for (int i = Points.Count - 1; i >= 0; i--) {
                if (i > 0) {
                    // A bulge belongs to a segment's start vertex. Walking backwards, vertex i now
                    // starts the segment that used to run from i-1 to i, so it takes that bulge
                    // negated. Open A(0.5), B(0), C(0) becomes C(0), B(-0.5), A(0).
                    bulge = -Points[i - 1].Bulge;
                }
                else {
                    // The original first vertex becomes the last one. It starts the closing
                    // segment only when Closed, taking the old last vertex's bulge negated;
                    // otherwise it starts nothing and gets 0.
                    if (Closed) {
                        bulge = -Points[Points.Count - 1].Bulge;
                    }
                    else {
                        bulge = 0.0F;
                    }
                }
                nPoints[n++] = new PolyLineItem(Points[i].Point, bulge);
            }
            Points = nPoints;
            // Update rebuilds the cache and Direction, which flips for a closed polyline with
            // non-zero area.
            Update();
        }

        /// <summary>
        /// build a polyline from an array of polylines
        /// </summary>
        /// <param name="plines">polylines to join</param>
        /// <param name="tolerance">joining tolerance</param>
        /// <returns>joined polyline</returns>
        public static GOBPolyLine JoinPolyLines(ref GOBPolyLine[] plines, float tolerance) {
            // Greedy chaining: an open polyline is appended when its start, or failing that its
            // end, lies within tolerance (3D distance) of result's current end. Pieces are only
            // ever added at the end of result, never in front of its start.
            int i, j;
            GOBPolyLine result = new GOBPolyLine();
            Hashtable ht = new Hashtable();
            // Makes up to plines.Length passes and stops early once every polyline is used; ht
            // holds the indices of the polylines already used.
            for (i = 0; i < plines.Length; i++) {
                for (j = 0; j < plines.Length; j++) {
                    if (!ht.ContainsKey(j)) {
                        GOBPolyLine jp = plines[j];
                        // Closed polylines are never used, and the warning is logged again on
                        // every pass.
                        if (jp.Closed) {
                            ThisApplication.AddLogMessage(LOGLEVEL.Warn,
                                "Can't join closed polyline");
                            continue;
                        }
                        // The first usable polyline seeds result.
                        if (result.Points.Count == 0) {
                            foreach (PolyLineItem pi in jp.Points) {
                                result.Points.Add(new PolyLineItem(pi.Point, pi.Bulge));
                            }
                            ht.Add(j, null);
                        }
                        else {
                            if (Geom.Point3F.Distance(result.Points[result.Points.Count - 1].Point, jp.Points[0].Point) <= tolerance) {
                                // The matching start replaces result's end vertex, so the bulge
                                // shaping the next segment comes from the joined polyline.
                                result.Points[result.Points.Count - 1] = new PolyLineItem(jp.Points[0].Point, jp.Points[0].Bulge);
                                for (int k = 1; k < jp.Points.Count; k++) {
                                    result.Points.Add(new PolyLineItem(jp.Points[k].Point, jp.Points[k].Bulge));
                                }
                                ht.Add(j, null);
                            }
                            else if (Geom.Point3F.Distance(result.Points[result.Points.Count - 1].Point, jp.Points[jp.Points.Count - 1].Point) <= tolerance) {
                                ThisApplication.AddLogMessage(LOGLEVEL.Info, "Reversing polyline in join");
                                // A reversed copy is used so the caller's polyline is left
                                // unchanged.
                                GOBPolyLine rj = new GOBPolyLine(jp);
                                rj.Reverse();
                                result.Points[result.Points.Count - 1] = new PolyLineItem(rj.Points[0].Point, rj.Points[0].Bulge);
                                for (int k = 1; k < rj.Points.Count; k++) {
                                    result.Points.Add(new PolyLineItem(rj.Points[k].Point, rj.Points[k].Bulge));
                                }
                                ht.Add(j, null);
                            }
                        }
                    }
                }
                if (ht.Count == plines.Length) break;
            }

            // When nothing could be used, plines is left as it was and null is returned.
            if (result.Points.Count == 0) {
                ThisApplication.AddLogMessage(LOGLEVEL.Warn, "No polylines found to join");
                return null;
            }
            // If the chain returns to its start within tolerance, the repeated end is dropped and
            // the result is closed.
            if (Geom.Point3F.Distance(result.Points[result.Points.Count - 1].Point, result.Points[0].Point) <= tolerance) {
                result.Points.RemoveAt(result.Points.Count - 1);
                result.Closed = true;
            }

            GOBPolyLine[] used = new GOBPolyLine[ht.Count];
            {
                int k = 0;
                // plines is replaced by the used polylines, in the Hashtable's key enumeration
                // order, which need not match their input order.
                foreach (int i1 in ht.Keys) {
                    used[k++] = plines[i1];
                }
                plines = used;
                return result;
            }
        }

        /// <summary>
        /// remove duplicate (i.e. coincident) points from Points
        /// </summary>
        /// <returns>true of duplicates were removed</returns>
        public bool RemoveDuplicatePoints() {
            // With fewer than two vertices there is nothing to compare.
            if (Points.Count < 2) return false;
            ArrayList dups = new ArrayList();
            int j = 0;
            // j is the last kept vertex. A following vertex closer than the tiny threshold
            // overwrites it with its own point and bulge and is recorded for removal, so in a run
            // of coincident vertices the last one's bulge survives. A, A2, B with A2 on A leaves
            // A2 and B.
            for (int pi = 1; pi < Points.Count; pi++) {
                if (Geom.Point3F.Distance(Points[j].Point, Points[pi].Point) < 1.401e-42f) {
                    Points[j] = new PolyLineItem(Points[pi].Point, Points[pi].Bulge);
                    dups.Add(pi);
                }
                else {
                    j = pi;
                }
            }
            int k = 0;
            // dups is in ascending order, and each removal shifts the later indices down by one,
            // which k corrects; removing 2 and 3 removes index 2 twice.
            foreach (int pi in dups) {
                Points.RemoveAt(pi - k);
                k++;
            }
            // A last vertex coinciding with the first is dropped and counted, and the polyline
            // becomes closed.
            if (Points.Count > 1 && Geom.Point3F.Distance(Points[Points.Count - 1].Point, Points[0].Point) <= 1.401e-42f) {
                Points.RemoveAt(Points.Count - 1);
                k++;
                if (!Closed) {
                    ThisApplication.AddLogMessage(LOGLEVEL.Info,
                        String.Format("Closing polyline (id={0})", this.ID));
                    Closed = true;
                }
            }
            // The cache is not rebuilt here; call Update afterwards if it was already built.
            if (k > 0) {
                ThisApplication.AddLogMessage(LOGLEVEL.Warn,
                    String.Format("{0} duplicate points removed in polyline (id={1})",
                    k, this.ID));
                return true;
            }
            return false;
        }
    }
}
