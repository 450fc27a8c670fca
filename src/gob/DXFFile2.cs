/*
 * Reads a DXF drawing, a text stream of alternating group-code and value lines, into a tree of
 * sections and nested groups, turns that tree into GOBFile primitives, and writes a GOBFile back
 * out as DXF text. ReadFile or ReadTextStream fills both Sections and the name-keyed Section
 * table. ExtractGeometry(GOBFile) then takes units from HEADER, layers from TABLES and shapes from
 * ENTITIES, recursing through the per-entity overload for INSERT and BLOCK. Writing reads
 * everything from _gobfile, so GeometryToDXF must be called before WriteTextStream or WriteToFile.
 * The Handle counter is shared by the writers and AddGOBLayer and grows as handles are handed out.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Text;
using System.Drawing;
using System.Globalization;
using Geom;

namespace gob
{
	/// <summary>
	/// Holds one parsed DXF drawing; an instance can be read again, since ReadFile clears the
	/// previous sections first.
	/// </summary>
	public class DXFFile2
	{
		#region Data

		/// <summary>
		/// Path last passed to ReadFile; calling ReadTextStream directly leaves it unchanged.
		/// </summary>
		public string Filename;
		/// <summary>
		/// Sections in the order their end markers were read; Section holds the same objects keyed
		/// by name.
		/// </summary>
		public ArrayList Sections;
		/// <summary>
		/// Maps a section name such as HEADER, TABLES, BLOCKS or ENTITIES to its DXFSection; keys
		/// stay unique because ReadTextStream stops on a duplicate name.
		/// </summary>
		public Hashtable Section;
		/// <summary>
		/// Decides whether the table writers add handle and subclass-marker codes; those are
		/// written only for versions above R12, and WriteTextStream sets R12.
		/// </summary>
		public ACADVersion Version;
		/// <summary>
		/// Next handle to hand out; WriteHandle, WriteLAYERS and AddGOBLayer each use the current
		/// value and then increment it, and WriteTextStream restarts it at 140.
		/// </summary>
		public int Handle = 1;
		/// <summary>
		/// Drawing that the write methods read layers, extents, scale and primitives from; it stays
		/// null until GeometryToDXF sets it.
		/// </summary>
		protected GOBFile _gobfile = null;

		#endregion

		#region operations

		/// <summary>
		/// Both collections start empty and stay so until ReadFile or ReadTextStream fills them.
		/// </summary>
		public DXFFile2()
		{
			Section = new Hashtable();
			Sections = new ArrayList();
		}

		public void Clear()
		{
			// The ordered list and the name table are always cleared together so they stay in
			// step.
			Sections.Clear ();
			Section.Clear ();
		}

		public void ReadFile(string filename)
		{
			Filename = filename;
			// Clearing first makes a second read replace the earlier sections; otherwise a section
			// name from the old file would be rejected as a duplicate.
			Clear ();
			ThisApplication.ClearLogMessages();
			StringBuilder errs = new StringBuilder ();
			// The reader is disposed even if an exception escapes; parse errors, though, are
			// caught inside ReadTextStream and arrive here only as text in errs.
			using (StreamReader sr = new StreamReader (Filename))
			{
				ReadTextStream(sr, errs);
			}			
			// The bool from ReadTextStream is not checked, so a failed parse shows only as log
			// text plus whatever sections were completed before the error.
			if (errs.Length > 0)
			{
				ThisApplication.AddLogMessage (errs.ToString ());
			}
			// The count covers only sections whose end marker was reached.
			ThisApplication.AddLogMessage
				(string.Format ("{0} sections read from {1}", Sections.Count, Filename));
		}      

		/// <summary>
		/// Reads code/value line pairs until end of input or an EOF value, building sections and
		/// nested groups; returns false on the first structural error or exception, with a message
		/// appended to errs.
		/// </summary>
		public bool ReadTextStream(TextReader tr, StringBuilder errs)
		{
			// Counts both lines of each pair, so messages cite the line number of the value line.
			int NumLines = 0;
			string codeLine;
			string valueLine;
			DXFSection section = null;
			DXFGroup group = null;
			DXFEnt ent = null;
			// Holds the enclosing group of each open group; null is pushed when a group opens
			// directly under the section, so popping it returns later entities to the section
			// list.
			Stack groupStack = new Stack ();

			while (true)
			{
				codeLine = tr.ReadLine();
				// A clean end of input between pairs ends the loop and returns true; a section
				// still open at that point is never added.
				if (codeLine == null) break;
				NumLines++;
				valueLine = tr.ReadLine ();
				// A code line without its value line is reported, yet the method still returns
				// true after the loop.
				if (valueLine == null)
				{
					errs.AppendFormat("Line {0} : Unexpected end of file", NumLines);
					break;
				}
				NumLines++;
				try
				{
					// int.Parse throws on a non-numeric code line and the catch below turns that
					// into an error that stops the read; CreateNew picks the DXFEnt subclass for
					// the code and value.
					ent = DXFEnt.CreateNew(int.Parse(codeLine), valueLine, NumLines);
					if (ent.GroupCode == 0)
					{
						// EOF with code 0 ends the read before any section handling, so nothing
						// after it is processed.
						if (ent.Value.ToString().ToUpper() == "EOF") break;
					}
					// An exact type test, so a subclass of DXFSection would take the else branch.
					if (ent.GetType().Equals(typeof(DXFSection)))
					{
						// A section start while another section is still open stops the whole
						// read, since sections cannot nest.
						if (section != null)
						{
							errs.AppendFormat("Line {0} : nested section detected", ent.LineNumber);
							return false;
						}
						section = (DXFSection) ent;
					}
					else
					{
						if (section == null)
						{
							// An entity outside any section is reported but skipped, and reading
							// continues.
							errs.AppendFormat("Line {0} : unexpected entity {1}:{2}",
								ent.LineNumber, ent.GroupCode, ent.Value.ToString());
						}
						else
						{
							if (group != null)
							{
								// An end marker closes the current group and restores the
								// enclosing one; if that enclosing group also ends at this marker
								// it is popped too, so one marker closes at most two levels.
								if (group.IsEndGroup(ent))
								{
									group = (DXFGroup) groupStack.Pop();
									if (group != null)
									{
										if (group.IsEndGroup(ent))
										{
											group = (DXFGroup) groupStack.Pop();
										}
									} 
								}
							}
							// Group closing runs first, so an entity that ends a group is then
							// stored in the restored enclosing group or the section; the section's
							// own end marker is not stored anywhere.
							if (section.IsEndGroup(ent))
							{
								// Both name checks return false at once, so the section being
								// closed is dropped along with the rest of the read.
								if (section.Name == string.Empty)
								{
									errs.AppendFormat("Line {0} : Section missing name", section.LineNumber);
									return false;
								}
								if (Section.ContainsKey(section.Name))
								{
									errs.AppendFormat("Line {0} : Duplicate section name",
										section.LineNumber);
									return false;
								}
								// Added to both collections so name lookup and file order agree.
								Section.Add(section.Name, section);
								Sections.Add(section);
								section = null;
							}
							else
							{
								if (group != null)
								{
									group.Entities.Add(ent);
								}
								else
								{
									section.Entities.Add(ent);
								}
							}
							// A group is first added to its parent and only then becomes current,
							// so the entities after it go inside it until its end marker arrives.
							if (ent.IsGroup)
							{
								groupStack.Push (group);
								group = (DXFGroup) ent;
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Any exception from parsing, casting or popping is reported with the current
					// line count and ends the read with false.
					errs.AppendFormat("Line {0} : {1}", NumLines, ex.Message);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// A point of an entity scaled, turned by Rotate degrees about the Z axis and moved by pOffset
		/// </summary>
		static Point3F Place (Point3F p, Point3F pScale, Point3F pOffset, float Rotate)
		{
			// Scaling is per axis and comes before rotation; for example (1,0,0) scaled by (2,1,1)
			// and turned 90 degrees gives (0,2,0), and then pOffset is added.
			p = p * pScale;
			// Degrees become radians; Z is only scaled and offset, never rotated.
			double a = Rotate * Math.PI / 180.0;
			return new Point3F ((float) (p.X * Math.Cos (a) - p.Y * Math.Sin (a)),
				(float) (p.X * Math.Sin (a) + p.Y * Math.Cos (a)), p.Z) + pOffset;
		}

		/// <summary>
		/// Turns one drawing entity into GOB primitives added to gob, mapping every point through
		/// Place with the given offset, scale and rotation; INSERT and BLOCK call back into this
		/// method with combined transforms, so nested blocks compose.
		/// </summary>
		public void ExtractGeometry(GOBFile gob, DXFDrawingEntity ent, Point3F pOffset, Point3F pScale, float Rotate)
		{
			// Undefined marks a point not read yet; the vertex loops test for it before calling
			// Place.
			Point3F p1 = Point3F.Undefined;
			Point3F p2 = Point3F.Undefined;
			Point3F p3 = Point3F.Undefined;
			Point3F pt = Point3F.Undefined;

			int flags;
			string lay;
			float r, a1, a2;
			float pl_bulge = 0f;
			Point3FArray pl_pts = new Point3FArray ();
			bool pl_found = false;
			bool pl_start = true;

			// Code 8 names the layer; when gob has no layer of that name, the active layer is left
			// as it was, possibly set by an earlier entity.
			lay = ent.GetString (8);
			if (lay != null)
			{
				if (gob.HasLayer (lay))
				{
					gob.SetActiveLayer(lay);
				}
			}

			// The entity's value is its type name, matched in upper case so case in the file does
			// not matter.
			string entname = ent.Value.ToString().ToUpper();

			switch (entname)
			{
				case "POLYLINE":
					GOBPolyLine poly = new GOBPolyLine ();
					// Bit 1 of code 70 marks a closed polyline, applied once all vertices are
					// read.
					flags = ent.GetInteger(70, 0);
					foreach (DXFEnt pe in ent.Entities)
					{
						// Only nested groups are treated as vertices; plain values of the POLYLINE
						// itself are passed over.
						if (!pe.IsGroup) continue;
						// Any other group type logs a message and returns at once, so the polyline
						// built so far is never added to gob.
						if (pe.Value.ToString().ToUpper() != "VERTEX")
						{
							ThisApplication.AddLogMessage (string.Format
								("Line {0} : unknown polyline entity : {1}\n",
								pe.LineNumber, pe.Value.ToString().ToUpper() ));
							return;
						}
						DXFGroup vert = (DXFGroup) pe;
						// A vertex's own layer code switches the active layer in gob before the
						// polyline is added.
						lay = vert.GetString (8);
						if (lay != null)
						{
							if (gob.HasLayer (lay))
							{
								gob.SetActiveLayer(lay);
							}
						}
						p1 = vert.GetPoint3F ();
						// A vertex without coordinates throws; the exception leaves this recursion
						// and is logged by ExtractGeometry(GOBFile), which then processes no
						// further entities.
						if (p1.IsUndefined)
						{
							throw new Exception (string.Format
								("Line {0} : no coordinates found for entity", 
								vert.LineNumber));
						}
						p1 = Place (p1, pScale, pOffset, Rotate);
						// Code 42 is the bulge of the segment starting at this vertex, taken as 0
						// when absent.
						pl_bulge = vert.GetFloat (42, 0f);
						poly.Points.Add (new PolyLineItem(p1, pl_bulge));
					}
					poly.Closed = ((flags & 1) != 0);
					gob.Add (poly);
					break;
				case "LINE":
					// Here p2 holds the start from the default point codes and p1 the end from
					// codes 11, 21 and 31, and GOBLine receives them start first.
					p2 = ent.GetPoint3F ();
					p2 = Place (p2, pScale, pOffset, Rotate);
					p1 = ent.GetPoint3F (11, 21, 31);
					p1 = Place (p1, pScale, pOffset, Rotate);
					gob.Add(new GOBLine(p2,p1));
					break;
				case "ARC":
					p1 = ent.GetPoint3F ();
					p1 = Place (p1, pScale, pOffset, Rotate);
					// The radius is scaled by the X factor only, so a non-uniform scale still
					// yields a circular arc.
					float rad = ent.GetFloat (40, 0f);
					rad *= pScale.X;
					// Angles are in degrees; the sweep is end minus start, wrapped to stay
					// positive, so start 350 and end 10 give 10 - 350 + 360 = 20, and only the
					// start angle gets the inherited rotation added.
					float start = ent.GetFloat (50, 0f);
					float end = ent.GetFloat (51, 0f);
					// DXF arcs run counter-clockwise from 50 to 51
					gob.Add (new GOBArc(p1, rad, start + Rotate, end < start ? end - start + 360 : end - start));
					break;
				case "CIRCLE":
					p1 = ent.GetPoint3F ();
					p1 = Place (p1, pScale, pOffset, Rotate);
					// As for ARC, the radius follows only the X scale factor.
					r = ent.GetFloat (40, 0f);
					r *= pScale.X;
					gob.Add (new GOBCircle(p1, r));
					break;
				case "POINT":
					p1 = ent.GetPoint3F ();
					p1 = Place (p1, pScale, pOffset, Rotate);
					// A single POINT becomes a GOBPoints holding one point.
					gob.Add (new GOBPoints (p1));
					break;
				case "INSERT":
					// this references a block
					string name = ent.GetString (2);
					// Without a block name or a BLOCKS section the insert is dropped without a log
					// message.
					if ((name == null) || !Section.ContainsKey ("BLOCKS")) break;
					DXFSection sect = (DXFSection) Section["BLOCKS"];
					// The definition is looked up by name inside BLOCKS; an unknown name is
					// likewise skipped without a message.
					DXFEnt blk = sect.FindGroup (name);
					if (blk == null) break;
					
					// get position

					p1 = ent.GetPoint3F ();
					// The insertion point is placed in the parent's frame and becomes the offset
					// for everything inside the block.
					p1 = Place (p1, pScale, pOffset, Rotate);

					// get scaling
					Point3F sc = Point3F.Undefined;
					// Codes 41 to 43 default to 1 so an insert without scale codes keeps its size;
					// they multiply the inherited scale, so a parent of 2 and an insert of 0.5
					// give 1.
					sc.X = ent.GetFloat (41, 1f);
					sc.Y = ent.GetFloat (42, 1f);
					sc.Z = ent.GetFloat (43, 1f);
					sc *= pScale;

					// get array qty and spacing
					int cols = ent.GetInteger (70, 0);
					// A zero row or column count, the default, means a single copy.
					int rows = ent.GetInteger (71, 0);
					// Spacings are added to the already placed insertion point, so they are not
					// scaled or rotated by the inherited transform.
					float colSpacing = ent.GetFloat (44, 0);
					float rowSpacing = ent.GetFloat (45, 0);

					// get rotation (only Z-axis supported)
					r = ent.GetFloat (50, 0) + Rotate;

					// copy definition
					if ((cols == 0) || (rows == 0))
					{
						// non-array
						ExtractGeometry (gob, (DXFDrawingEntity) blk, p1, sc, r);
					}

					else
					{
						// array
						Point3F tp = p1;
						for (int col = 0; col < cols; col++)
						{
							// tp restarts at the insertion point for each column and Y grows per
							// row; with 2 columns, 3 rows, column spacing 10 and row spacing 5,
							// copies sit at X offsets 0 and 10 and Y offsets 0, 5 and 10.
							tp = p1;
							tp.X += col * colSpacing;
							for (int row = 0; row < rows; row++)
							{
								ExtractGeometry (gob, (DXFDrawingEntity) blk, tp, sc, r);
								tp.Y += rowSpacing;
							}
						}
					}
					break;
				case "BLOCK":
					// expand all definition entities
					// insert symbols are what use them
					// the block's base point lands on the insertion point
					p1 = Place (new Point3F (0, 0, 0) - ent.GetPoint3F (), pScale, pOffset, Rotate);
					// Only drawing entities are expanded; the block's own name and base-point
					// values are passed over.
					foreach (DXFEnt ie in ent.Entities)
					{
						if (ie.IsDrawingEntity)
						{
							ExtractGeometry (gob, (DXFDrawingEntity) ie, p1, pScale, Rotate);
						}
					}
					break;
				case "MTEXT":
				case "TEXT":
				case "ATTDEF":
					// Code 10 gives the first text point and codes 11, 21 and 31 the second; both
					// go through the same transform.
					p1 = ent.GetPoint3F ();
					p1 = Place (p1, pScale, pOffset, Rotate);
					p2 = ent.GetPoint3F (11, 21, 31);
					p2 = Place (p2, pScale, pOffset, Rotate);
					// Height defaults to 1 and follows the Y scale factor.
					r = ent.GetFloat (40, 1f);  // height
					r *= pScale.Y;
					string text = ent.GetString (1);
					// A value wrapped in braces is treated as rich text and reduced to plain text;
					// if that parser throws, the raw text is kept and the message logged.
					if (text.StartsWith ("{") && text.EndsWith ("}"))
					{
						try
						{
							RTFParser rtf = new RTFParser (text);
							text = rtf.GetSimpleText ();
						}
						catch (Exception ex)
						{
							ThisApplication.AddLogMessage (ex.Message);		
						}
					}

					GOBText t = new GOBText (p1, text, r);
					t.P2 = p2;
					// The inherited rotation is added to code 50; the NaN test keeps the GOBText
					// default rotation when the sum is not a number.
					a1 = ent.GetFloat (50, 0f) + Rotate;
					if (!float.IsNaN (a1))
					{
						t.Rotate = a1;
					}
					// The style name is only logged, never applied to the text.
					string style = ent.GetString (7);
					if (style != null)
					{
						ThisApplication.AddLogMessage (style);
					}
					int align_h = ent.GetInteger (72, 0);
					// Code 72 maps 0 to left, 1 and 4 to center and 2 to right; other values leave
					// the GOBText default.
					switch (align_h)
					{
						case 0:
							t.TextAlignmentH = TextAlignmentH.left;
							break;
						case 1:
						case 4:
							t.TextAlignmentH = TextAlignmentH.center;
							break;
						case 2:
							t.TextAlignmentH = TextAlignmentH.right;
							break;
					}
					int align_v = ent.GetInteger (73, 0);
					// Code 73 maps 0 and 1 to bottom, 2 to center and 3 to top; other values leave
					// the default.
					switch (align_v)
					{
						case 0:
						case 1:
							t.TextAlignmentV = TextAlignmentV.bottom;
							break;
						case 2:
							t.TextAlignmentV = TextAlignmentV.center;
							break;
						case 3:
							t.TextAlignmentV = TextAlignmentV.top;
							break;
					}
					// dxf origin is top left
					// gob origin is bottom left
					// therefore not middle aligned
					if ((align_h != 0) || (align_v != 0))
					{
						// For any non-default alignment the second point, when defined, replaces
						// P1 as the anchor; WriteEntityText writes P1 to code 11 in that case, so
						// the position survives a round trip.
						if (!p2.IsUndefined)
						{
							t.P1 = p2;
						}
					}
					gob.Add (t);
					break;
				case "LWPOLYLINE":
					// Vertex data arrives as flat codes in file order; each code 10 starts a new
					// vertex, so a vertex is complete only when the next 10 arrives or the list
					// ends.
					flags = ent.GetInteger(70, 0);
					lay = ent.GetString (8);
					if (lay != null)
					{
						if (gob.HasLayer (lay))
						{
							gob.SetActiveLayer(lay);
						}
					}
					p1 = Point3F.Undefined;
					// pt starts with NaN X and Y so unset coordinates stay detectable; Z defaults
					// to 0 for 2D vertices.
					pt = new Point3F (float.NaN, float.NaN, 0);
					pl_bulge = 0;
					r = 0;
					pl_found = false;
					pl_start = true;
					GOBPolyLine lw_poly = new GOBPolyLine ();
					foreach (DXFEnt le in ent.Entities)
					{
						switch (le.GroupCode)
						{
							// On every 10 after the first, the collected point and its bulge move
							// to p1 and pl_bulge and pt and r are reset; codes 10,20,42,10,20 emit
							// the first vertex with its bulge when the second 10 is read.
							case 10:
								if (!pl_start)
								{
									p1 = pt;
									pl_bulge = r;
									pl_found = true;
									pt = new Point3F (float.NaN, float.NaN, 0);
									r = 0;
								}
								else
								{
									pl_start = false;
								}
								pt.X = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								break;
							case 20:
								pt.Y = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								break;
							case 30:
								pt.Z = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								break;
							case 42:
								r = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								break;
						}
						// The finished vertex is emitted after the switch, once the new X is
						// already stored in the fresh pt.
						if (pl_found)
						{
							if (p1.IsUndefined)
							{
								throw new Exception (string.Format
									("Line {0} : no coordinates found for entity", 
									le.LineNumber));
							}
							p1 = Place (p1, pScale, pOffset, Rotate);
							lw_poly.Points.Add (new PolyLineItem(p1, pl_bulge));
							pl_found = false;
						}
					}
					// The last vertex has no following 10, so it is added here with the bulge read
					// after it.
					if (!pt.IsUndefined)
					{
						p1 = Place (pt, pScale, pOffset, Rotate);
						pl_bulge = r;
						lw_poly.Points.Add (new PolyLineItem(p1, pl_bulge));
					}
					// Bit 1 of code 70 closes the polyline, as for POLYLINE.
					if ((flags & 1) != 0)
					{
						lw_poly.Closed = true;
					}
					else
					{
						lw_poly.Closed = false;
					}
					gob.Add (lw_poly);
					break;
				case "SPLINE":
					// Reads all spline codes in one pass: 71 degree, 72 and 73 size the knot and
					// weight arrays, 10/20/30 control points, 11/21/31 fit points, 40 knots, 41
					// weights, 12/22/32 start tangent and 42 to 44 tolerances.
					GOBSpline spl = new GOBSpline ();
					flags = ent.GetInteger (70, 0);
					// ki and wi are the next free slots in the knot and weight arrays; they only
					// advance when a value is stored.
					int ki = 0;
					float weight = 1;
					int wi = 0;
					Point3F fp = Point3F.Undefined;
					lay = ent.GetString (8);
					if (lay != null)
					{
						if (gob.HasLayer (lay))
						{
							gob.SetActiveLayer(lay);
						}
					}
					p1 = Point3F.Undefined;
					pt = new Point3F (float.NaN, float.NaN, 0);
					pl_found = false;
					pl_start = true;
					foreach (DXFEnt le in ent.Entities)
					{
						switch (le.GroupCode)
						{
							case 71:
								spl.Degree = int.Parse (le.Value.ToString ());
								break;
							case 72:
								// Array sizes are capped at the number of values in the spline, so
								// an oversized count cannot allocate more slots than values that
								// could follow.
								spl.Knots = new float[Math.Min (int.Parse (le.Value.ToString ()), ent.Entities.Count)];
								break;
							case 73:
								spl.Weights = new float[Math.Min (int.Parse (le.Value.ToString ()), ent.Entities.Count)];
								break;
							case 10:
								// Control points use the same deferred pattern as LWPOLYLINE: the
								// previous point is emitted when the next code 10 arrives.
								if (!pl_start)
								{
									p1 = pt;
									pl_found = true;
									pt = new Point3F (float.NaN, float.NaN, 0);
								}
								else
								{
									pl_start = false;
								}
								pt.X = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								break;
							case 20:
								pt.Y = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								break;
							case 30:
								pt.Z = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								break;
							case 11:
								// A pending fit point, one whose X is not NaN, is placed and added
								// when the next code 11 arrives, and fp is reset.
								if (!float.IsNaN (fp.X))
								{
									fp = Place (fp, pScale, pOffset, Rotate);
									spl.FitPoints.Add (fp);
									fp = new Point3F(float.NaN, float.NaN, 0);
								}
								fp.X = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								break;
							case 21:
								fp.Y = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								break;
							case 31:
								fp.Z = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								break;
							case 42:
								spl.KnotTolerance = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								break;
							case 43:
								spl.ControlPointTolerance = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								break;
							case 44:
								spl.FitTolerance = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								break;
							case 12:
								spl.StartTangent.X = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								break;
							case 22:
								spl.StartTangent.Y = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								break;
							case 32:
								spl.StartTangent.Z = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								break;
							case 40:
								// Knot values beyond the allocated array are dropped.
								if (ki < spl.Knots.Length)
								{
									spl.Knots[ki++] = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								}
								break;
							case 41:
								// A weight read while a control point is being collected is
								// attached to that point when it is emitted, and then reset to 1.
								weight = float.Parse (le.Value.ToString (), CultureInfo.InvariantCulture);
								break;
						}
						if (pl_found)
						{
							if (p1.IsUndefined)
							{
								throw new Exception (string.Format
									("Line {0} : no coordinates found for entity", 
									le.LineNumber));
							}
							p1 = Place (p1, pScale, pOffset, Rotate);
							spl.ControlPoints.Add (p1);
							// Weights beyond the allocated array are dropped, but the control
							// point is still added.
							if (wi < spl.Weights.Length)
							{
								spl.Weights[wi++] = weight;
							}
							weight = 1;
							pl_found = false;
						}
					}
					// The last control point has no following 10, so it is emitted here with its
					// pending weight.
					if (!pt.IsUndefined)
					{
						p1 = Place (pt, pScale, pOffset, Rotate);
						spl.ControlPoints.Add (p1);
						if (wi < spl.Weights.Length)
						{
							spl.Weights[wi++] = weight;
						}
					}
					// The last fit point is likewise flushed after the loop.
					if (!float.IsNaN (fp.X))
					{
						fp = Place (fp, pScale, pOffset, Rotate);
						spl.FitPoints.Add (fp);
					}
					// Code 70 bits 1, 2, 4, 8 and 16 set Closed, Periodic, Rational, Planar and
					// Linear.
					spl.Closed = ((flags & 1) != 0);
					spl.Periodic = ((flags & 2) != 0);
					spl.Rational = ((flags & 4) != 0);
					spl.Planar = ((flags & 8) != 0);
					spl.Linear = ((flags & 16) != 0);
					gob.Add (spl);
					break;
				default:
					// Entity types without a case are logged by name and produce no geometry.
					ThisApplication.AddLogMessage (string.Format ("unhandled entity : {0}", ent.Value));
					break;
			}
		}

		/// <summary>
		/// Fills gob from the parsed sections: units from HEADER, layers from TABLES, the first
		/// listed layer made active, then every drawing entity in ENTITIES with an identity
		/// transform; any exception is logged and stops further extraction, leaving what was
		/// already added.
		/// </summary>
		public void ExtractGeometry(GOBFile gob)
		{
			// Nothing read means nothing to extract, and gob is left untouched.
			if (Sections.Count == 0) return;
			string first_layer = null;
			try
			{
				// Events on gob stay suspended for the whole extraction and are switched back on
				// in finally, even after an exception.
				gob.SuspendEvents = true;
				if (Section.ContainsKey ("HEADER"))
				{
					DXFSection s;
					DXFVariable u;
					// 0 stands for units not found yet.
					float scale = 0;
					int units;
					int metric;

					s = (DXFSection) Section["HEADER"];

					// $INSUNITS variable: 1 inches, 4 mm

					u = (DXFVariable) s.FindGroup("$INSUNITS");
					// $INSUNITS is tried first; only 1 and 4 are recognised, giving a scale of
					// 25.4 or 1, the same pair WriteTextStream writes back.
					if (u != null)
					{
						units = u.GetInteger(70, 0);
						switch (units)
						{
							case 1:
								scale = 25.4f;
								break;
							case 4:
								scale = 1;
								break;
						}
					}

					// $MEASUREMENT is consulted only when $INSUNITS was missing or unrecognised: 0
					// gives 25.4 and 1 gives 1.
					if (scale == 0)
					{
						// $MEASUREMENT variable

						u = (DXFVariable) s.FindGroup("$MEASUREMENT");
						if (u != null)
						{
							metric = u.GetInteger (70, 0);
							switch (metric)
							{
								case 0:
									scale = 25.4f;
									break;
								case 1:
									scale = 1;
									break;
							}
						}
					}

					// With neither variable usable, gob keeps the scale it already had.
					if (scale != 0)
					{
						gob.Scale = scale;
					}
					
				}
				if (Section.ContainsKey ("TABLES"))
				{
					DXFSection ts;
					DXFGroup lt;
					string name;
					string ltype;
					GOBLayer lay;
					int col;

					ts = (DXFSection) Section["TABLES"];
					lt = ts.FindGroup ("LAYER");
					if (lt != null)
					{
						foreach (DXFEnt l in lt.Entities)
						{
							// Only LAYER records are used; the table's own header values are
							// passed over.
							if ((l.IsGroup) && (l.Value.ToString () == "LAYER"))
							{
								DXFGroup layer = (DXFGroup) l;
								name = layer.Name;

								// A layer gob already has keeps its existing colour and
								// visibility.
								if (!gob.HasLayer (name))
								{
									// create layer
									lay = gob.CreateLayer (name);
									// 1000 marks a missing colour code; a negative colour hides
									// the layer and its absolute value picks the colour, so -3
									// gives a hidden layer with colour 3.
									col = layer.GetInteger(62, 1000);
									if (col < 0)
									{
										lay.Visible = false;
										col = -col;
									}
									if (col != 1000)
									{
										lay.Color = DXFColor.GetColor(col);
									}
								}

								// The first record in the table, new or already present, becomes
								// the active layer before entities are read.
								if (first_layer == null)
								{
									first_layer = name;
								}
							}
						}
					}
				}
				if (first_layer != null)
				{
					gob.SetActiveLayer (first_layer);
				}
				if (Section.ContainsKey ("ENTITIES"))
				{
					DXFSection es;

					es = (DXFSection) Section["ENTITIES"];
					foreach (DXFEnt ge in es.Entities)
					{
						if (ge.IsDrawingEntity)
						{
							// Top-level entities start with no offset, unit scale and no rotation.
							ExtractGeometry(gob, (DXFDrawingEntity) ge,
								new Point3F(0, 0, 0), new Point3F(1, 1, 1), 0f);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ThisApplication.AddLogMessage (ex.Message);
			}
			finally
			{
				// Runs on both success and failure so gob is never left with events suspended.
				gob.SuspendEvents = false;
			}
		}
		#endregion
	
		#region write DXF functions

		/// <summary>
		/// Writes an entity and, for a DXFGroup or subclass, all its nested entities depth-first in
		/// stored order, so a read tree is written back in the same sequence.
		/// </summary>
		protected void WriteEntity(DXFEnt ent, TextWriter tw)
		{
			// The group code is right-aligned in three characters, so 8 is written as two spaces
			// followed by 8.
			tw.WriteLine (string.Format ("{0,3}", ent.GroupCode));
			tw.WriteLine (ent.Value.ToString ());
			if ((ent.GetType () == typeof (DXFGroup)) || 
				ent.GetType ().IsSubclassOf (typeof(DXFGroup)))
			{
				foreach (DXFEnt e in ((DXFGroup) ent).Entities)
				{
					WriteEntity(e, tw);
				}
			}
		}

		protected void WriteString(TextWriter tw, int groupcode, string value)
		{
			tw.WriteLine (string.Format ("{0,3}", groupcode));
			tw.WriteLine (value);
		}

		protected void WriteFloat(TextWriter tw, int groupcode, float value)
		{
			tw.WriteLine (string.Format ("{0,3}", groupcode));
			// At least one decimal and up to thirteen more, with invariant culture so the
			// separator is always a dot; 2 is written 2.0 and 0.25 as 0.25.
			tw.WriteLine (value.ToString ("0.0############", CultureInfo.InvariantCulture));
		}

		protected void WriteInt(TextWriter tw, int groupcode, int value)
		{
			tw.WriteLine (string.Format ("{0,3}", groupcode));
			// The integer is right-aligned in six characters, so 1 becomes five spaces followed by
			// 1.
			tw.WriteLine (string.Format ("{0,6}", value));
		}

		protected void WriteHex(TextWriter tw, int groupcode, int value)
		{
			tw.WriteLine (string.Format ("{0,3}", groupcode));
			// Upper-case hexadecimal without prefix, so 140 is written 8C.
			tw.WriteLine (value.ToString ("X"));
		}

		protected void WriteHandle (TextWriter tw)
		{
			// Writes the current handle first and only then advances the counter.
			WriteHex (tw, 5, this.Handle);
			this.Handle++;
		}

		protected void WriteTableHead(TextWriter tw, string name, int hand, int numitems)
		{
			WriteString(tw, 0, "TABLE");
			WriteString(tw, 2, name);
			// With R12 the handle and subclass marker are left out.
			if (Version > ACADVersion.R12)
			{
				WriteHex(tw, 5, hand);
                WriteString(tw, 100, "AcDbSymbolTable");
			}
			WriteInt(tw, 70, numitems);
		}

		protected void WriteVPORTS(TextWriter tw)
		{
			// Writes one fixed viewport record named *Active inside its own table; none of its
			// values depend on the drawing.
			WriteTableHead (tw, "VPORT", 8, 1);
			WriteString (tw, 0, "VPORT");
			if (Version > ACADVersion.R12)
			{
				WriteHandle (tw);
				WriteString (tw, 100, "AcDbSymbolTableRecord");
				WriteString (tw, 100, "AcDbViewportTableRecord");
			}
			WriteString (tw, 2, "*Active");
			WriteInt (tw, 70, 0);
			WriteFloat (tw, 10, 0f);  // x start 1
			WriteFloat (tw, 20, 0f);  // y start 1
			WriteFloat (tw, 11, 1f);  // x start 2
			WriteFloat (tw, 21, 1f);  // y start 2
			WriteFloat (tw, 12, 799.7374f);
			WriteFloat (tw, 22, 472.2859f);
			WriteFloat (tw, 13, 0f);
			WriteFloat (tw, 23, 0f);
			WriteFloat (tw, 14, 10f);
			WriteFloat (tw, 24, 10f);
			WriteFloat (tw, 15, 10f);
			WriteFloat (tw, 25, 10f);
			WriteFloat (tw, 16, 0f);
			WriteFloat (tw, 26, 0f);
			WriteFloat (tw, 36, 1f);
			WriteFloat (tw, 17, 0f);
			WriteFloat (tw, 27, 0f);
			WriteFloat (tw, 37, 0f);
			WriteFloat (tw, 40, 944.5718f);  // height
			WriteFloat (tw, 41, 1.6933334f);
			WriteFloat (tw, 42, 50f);
			WriteFloat (tw, 43, 0f);
			WriteFloat (tw, 44, 0f);
			WriteFloat (tw, 50, 0f);
			WriteFloat (tw, 51, 0f);
			WriteInt (tw, 71, 0);
			WriteInt (tw, 72, 1000);
			WriteInt (tw, 73, 1);
			WriteInt (tw, 74, 3);
			WriteInt (tw, 75, 0);
			WriteInt (tw, 76, 0);
			WriteInt (tw, 77, 0);
			WriteInt (tw, 78, 0);
			WriteInt (tw, 281, 0);
			WriteInt (tw, 65, 1);
			WriteFloat (tw, 110, 0f);
			WriteFloat (tw, 120, 0f);
			WriteFloat (tw, 130, 0f);
			WriteFloat (tw, 111, 1f);
			WriteFloat (tw, 121, 0f);
			WriteFloat (tw, 131, 0f);
			WriteFloat (tw, 112, 0f);
			WriteFloat (tw, 122, 1f);
			WriteFloat (tw, 132, 0f);
			WriteInt (tw, 79, 0);
			WriteFloat (tw, 146, 0f);
			WriteString (tw, 0, "ENDTAB");
		}

		protected void WriteLTYPES (TextWriter tw)
		{
			// by block
			WriteString(tw, 0, "LTYPE");
			// Three fixed linetype records, ByBlock, ByLayer and Continuous, carry fixed handles
			// for versions above R12; the caller must supply the table head and ENDTAB.
			if (Version > ACADVersion.R12)
			{
				WriteHex (tw, 5, 20);
				WriteString (tw, 100, "AcDbSymbolTableRecord");
				WriteString (tw, 100, "AcDbLinetypeTableRecord");
			}
			WriteString(tw, 2, "ByBlock");
			WriteInt(tw, 70, 0);
			WriteString(tw, 3, "");
			WriteInt(tw, 72, 65);
			WriteInt(tw, 73, 0);
			WriteFloat(tw, 40, 0f);

			// bylayer
			WriteString(tw, 0, "LTYPE");
			if (Version > ACADVersion.R12)
			{
				WriteHex (tw, 5, 21);
				WriteString (tw, 100, "AcDbSymbolTableRecord");
				WriteString (tw, 100, "AcDbLinetypeTableRecord");
			}
			WriteString(tw, 2, "ByLayer");
			WriteInt(tw, 70, 0);
			WriteString(tw, 3, "");
			WriteInt(tw, 72, 65);
			WriteInt(tw, 73, 0);
			WriteFloat(tw, 40, 0f);

			// continuous
			WriteString(tw, 0, "LTYPE");
			if (Version > ACADVersion.R12)
			{
				WriteHex (tw, 5, 22);
				WriteString (tw, 100, "AcDbSymbolTableRecord");
				WriteString (tw, 100, "AcDbLinetypeTableRecord");
			}
			WriteString(tw, 2, "Continuous");
			WriteInt(tw, 70, 0);
			WriteString(tw, 3, "Solid line");
			WriteInt(tw, 72, 65);
			WriteInt(tw, 73, 0);
			WriteFloat(tw, 40, 0f);
		}

		protected void WriteLayer(TextWriter tw, string name, int dxfcolor,
			string lstyle, int hand)
		{
			// A negative dxfcolor is how a hidden layer is written, the same sign convention
			// ExtractGeometry reads back.
			WriteString(tw, 0, "LAYER");
			if (Version > ACADVersion.R12)
			{
				WriteHex (tw, 5, hand);
				WriteString (tw, 100, "AcDbSymbolTableRecord");
				WriteString (tw, 100, "AcDbLayerTableRecord");
			}
			WriteString(tw, 2, name);
			WriteInt(tw, 70, 0);
			WriteInt(tw, 62, dxfcolor);
			WriteString(tw, 6, lstyle);
			if (Version > ACADVersion.R12)
			{
				WriteInt (tw, 370, -3);
				WriteHex (tw, 390, 15);
			}
		}

		protected void WriteLAYERS(TextWriter tw)
		{
			// layer 0
			int color = 7;
			// Layer 0 is always written first, with fixed handle 16 and colour 7 when the drawing
			// has no layer 0.
			if (_gobfile.HasLayer ("0"))
			{
				// FindColor turns the layer's colour back into a DXF colour number.
				color = DXFColor.FindColor (_gobfile.Layers["0"].Color);
				if (!_gobfile.Layers["0"].Visible)
				{
					color = -color;
				}
			}
			WriteLayer (tw, "0", color, "Continuous", 16);

			foreach (GOBLayer l in _gobfile.Layers)
			{
				// Layer 0 is skipped here so it is not written twice; every other layer takes the
				// next Handle.
				if (l.Name != "0")
				{
					color = DXFColor.FindColor (l.Color);
					if (!l.Visible)
					{
						color = -color;
					}
					WriteLayer(tw, l.Name, color, "Continuous", Handle++);
				}
			}
		}

		protected void WriteSTYLES(TextWriter tw)
		{
			// Writes one fixed text style named Standard; the caller supplies the table head and
			// ENDTAB.
			WriteString (tw, 0, "STYLE");
			if (Version > ACADVersion.R12)
			{
				WriteHex (tw, 5, 17);
				WriteString (tw, 100, "AcDbSymbolTableRecord");
				WriteString (tw, 100, "AcDbTextStyleTableRecord");
			}
			WriteString (tw, 2, "Standard");
			WriteInt (tw, 70, 0);
			WriteFloat (tw, 40, 0f);
			WriteFloat (tw, 41, 1.0f);
			WriteFloat (tw, 50, 0f);
			WriteInt (tw, 71, 0);
			WriteFloat (tw, 42, 2.5f);
			WriteString (tw, 3, "txt");
			WriteString (tw, 4, "");
		}

		protected void WriteAPPIDS(TextWriter tw)
		{
			// Writes the single ACAD application record; the caller supplies the table head and
			// ENDTAB.
			WriteString(tw, 0, "APPID");
			if (Version > ACADVersion.R12)
			{
				WriteHex(tw, 5, 18);
				WriteString(tw, 100, "AcDbSymbolTableRecord");
				WriteString(tw, 100, "AcDbRegAppTableRecord");
			}
			WriteString(tw, 2, "ACAD");
			WriteInt(tw, 70, 0);
		}

		protected void WriteObjects(TextWriter tw)
		{
			// Writes fixed dictionary, line-style and layout objects that refer to each other by
			// fixed handles; only the last dictionary and its two variables take handles from the
			// counter.
			WriteString(tw, 0, "DICTIONARY");
			WriteHex(tw, 5, 12);
			WriteString(tw, 100, "AcDbDictionary");
			WriteInt(tw, 280, 0);
			WriteInt(tw, 281, 1);
			WriteString(tw, 3, "ACAD_GROUP");
			WriteHex(tw, 350, 13);
			WriteString(tw, 3, "ACAD_LAYOUT");
			WriteHex(tw, 350, 26);
			WriteString(tw, 3, "ACAD_MLINESTYLE");
			WriteHex(tw, 350, 23);
			WriteString(tw, 3, "ACAD_PLOTSETTINGS");
			WriteHex(tw, 350, 25);
			WriteString(tw, 3, "ACAD_PLOTSTYLENAME");
			WriteHex(tw, 350, 14);
			WriteString(tw, 3, "AcDbVariableDictionary");
			// The variable dictionary is referenced by the current Handle, which is the value the
			// later WriteHandle call for that dictionary writes, as long as nothing takes a handle
			// in between.
			WriteHex(tw, 350, Handle);

			WriteString(tw, 0, "DICTIONARY");
			WriteHex(tw, 5, 13);
			WriteString(tw, 100, "AcDbDictionary");
			WriteInt(tw, 280, 0);
			WriteInt(tw, 281, 1);
			WriteString(tw, 0, "ACDBDICTIONARYWDFLT");
			WriteHex(tw, 5, 14);
			WriteString(tw, 100, "AcDbDictionary");
			WriteInt(tw, 281, 1);
			WriteString(tw, 3, "Normal");
			WriteHex(tw, 350, 15);
			WriteString(tw, 100, "AcDbDictionaryWithDefault");
			WriteHex(tw, 340, 15);
			WriteString(tw, 0, "ACDBPLACEHOLDER");
			WriteHex(tw, 5, 15);

			WriteString(tw, 0, "DICTIONARY");
			WriteHex(tw, 5, 23);
			WriteString(tw, 100, "AcDbDictionary");
			WriteInt(tw, 280, 0);
			WriteInt(tw, 281, 1);
			WriteString(tw, 3, "Standard");
			WriteHex(tw, 350, 24);
			WriteString(tw, 0, "MLINESTYLE");
			WriteHex(tw, 5, 24);
			WriteString(tw, 100, "AcDbMlineStyle");
			WriteString(tw, 2, "STANDARD");
			WriteInt(tw, 70, 0);
			WriteString(tw, 3, "");
			WriteInt(tw, 62, 256);
			WriteFloat(tw, 51, 90);
			WriteFloat(tw, 52, 90);
			WriteInt(tw, 71, 2);
			WriteFloat(tw, 49, .5f);
			WriteInt(tw, 62, 256);
			WriteString(tw, 6, "BYLAYER");
			WriteFloat(tw, 49, -.5f);
			WriteInt(tw, 62, 256);
			WriteString(tw, 6, "BYLAYER");

			WriteString(tw, 0, "DICTIONARY");
			WriteHex(tw, 5, 25);
			WriteString(tw, 100, "AcDbDictionary");
			WriteInt(tw, 280, 0);
			WriteInt(tw, 281, 1);

			WriteString(tw, 0, "DICTIONARY");
			WriteHex(tw, 5, 26);
			WriteString(tw, 100, "AcDbDictionary");
			WriteInt(tw, 281, 1);
			WriteString(tw, 3, "Layout1");
			WriteHex(tw, 350, 30);
			WriteString(tw, 3, "Layout2");
			WriteHex(tw, 350, 38);
			WriteString(tw, 3, "Model");
			WriteHex(tw, 350, 34);
			WriteString(tw, 0, "LAYOUT");
			WriteHex(tw, 5, 30);
			WriteString(tw, 100, "AcDbPlotSettings");
			WriteString(tw, 1, "");
			WriteString(tw, 2, "C:\\Program Files\\AutoCAD 2002\\plotters\\DWF ePlot (optimized for plotting).pc3");
			WriteString(tw, 4, "");
			WriteString(tw, 6, "");
			WriteFloat(tw, 40, 0);
			WriteFloat(tw, 41, 0);
			WriteFloat(tw, 42, 0);
			WriteFloat(tw, 43, 0);
			WriteFloat(tw, 44, 0);
			WriteFloat(tw, 45, 0);
			WriteFloat(tw, 46, 0);
			WriteFloat(tw, 47, 0);
			WriteFloat(tw, 48, 0);
			WriteFloat(tw, 49, 0);
			WriteFloat(tw, 140, 0);
			WriteFloat(tw, 141, 0);
			WriteFloat(tw, 142, 1);
			WriteFloat(tw, 143, 1);
			WriteInt(tw, 70, 688);
			WriteInt(tw, 72, 0);
			WriteInt(tw, 73, 0);
			WriteInt(tw, 74, 5);
			WriteString(tw, 7, "");
			WriteInt(tw, 75, 16);
			WriteFloat(tw, 147, 1);
			WriteFloat(tw, 148, 0);
			WriteFloat(tw, 149, 0);
			WriteString(tw, 100, "AcDbLayout");
			WriteString(tw, 1, "Layout1");
			WriteInt(tw, 70, 1);
			WriteInt(tw, 71, 1);
			WriteFloat(tw, 10, 0);
			WriteFloat(tw, 20, 0);
			WriteFloat(tw, 11, 420);
			WriteFloat(tw, 21, 297);
			WriteFloat(tw, 12, 0);
			WriteFloat(tw, 22, 0);
			WriteFloat(tw, 32, 0);
			WriteFloat(tw, 14, 1E+20F);
			WriteFloat(tw, 24, 1E+20F);
			WriteFloat(tw, 34, 1E+20F);
			WriteFloat(tw, 15, -1E+20F);
			WriteFloat(tw, 25, -1E+20F);
			WriteFloat(tw, 35, -1E+20F);
			WriteFloat(tw, 146, 0);
			WriteFloat(tw, 13, 0);
			WriteFloat(tw, 23, 0);
			WriteFloat(tw, 33, 0);
			WriteFloat(tw, 16, 1);
			WriteFloat(tw, 26, 0);
			WriteFloat(tw, 36, 0);
			WriteFloat(tw, 17, 0);
			WriteFloat(tw, 27, 1);
			WriteFloat(tw, 37, 0);
			WriteInt(tw, 76, 0);
			WriteHex(tw, 330, 27);

			WriteString(tw, 0, "LAYOUT");
			WriteHex(tw, 5, 34);
			WriteString(tw, 100, "AcDbPlotSettings");
			WriteString(tw, 1, "");
			WriteString(tw, 2, "C:\\Program Files\\AutoCAD 2002\\plotters\\DWF ePlot (optimized for plotting).pc3");
			WriteString(tw, 4, "");
			WriteString(tw, 6, "");
			WriteFloat(tw, 40, 0);
			WriteFloat(tw, 41, 0);
			WriteFloat(tw, 42, 0);
			WriteFloat(tw, 43, 0);
			WriteFloat(tw, 44, 0);
			WriteFloat(tw, 45, 0);
			WriteFloat(tw, 46, 0);
			WriteFloat(tw, 47, 0);
			WriteFloat(tw, 48, 0);
			WriteFloat(tw, 49, 0);
			WriteFloat(tw, 140, 0);
			WriteFloat(tw, 141, 0);
			WriteFloat(tw, 142, 1);
			WriteFloat(tw, 143, 1);
			WriteInt(tw, 70, 1712);
			WriteInt(tw, 72, 0);
			WriteInt(tw, 73, 0);
			WriteInt(tw, 74, 0);
			WriteString(tw, 7, "");
			WriteInt(tw, 75, 0);
			WriteFloat(tw, 147, 1);
			WriteFloat(tw, 148, 0);
			WriteFloat(tw, 149, 0);
			WriteString(tw, 100, "AcDbLayout");
			WriteString(tw, 1, "Model");
			WriteInt(tw, 70, 1);
			WriteInt(tw, 71, 0);
			WriteFloat(tw, 10, 0);
			WriteFloat(tw, 20, 0);
			WriteFloat(tw, 11, 12);
			WriteFloat(tw, 21, 9);
			WriteFloat(tw, 12, 0);
			WriteFloat(tw, 22, 0);
			WriteFloat(tw, 32, 0);
			WriteFloat(tw, 14, 0);
			WriteFloat(tw, 24, 0);
			WriteFloat(tw, 34, 0);
			WriteFloat(tw, 15, 0);
			WriteFloat(tw, 25, 0);
			WriteFloat(tw, 35, 0);
			WriteFloat(tw, 146, 0);
			WriteFloat(tw, 13, 0);
			WriteFloat(tw, 23, 0);
			WriteFloat(tw, 33, 0);
			WriteFloat(tw, 16, 1);
			WriteFloat(tw, 26, 0);
			WriteFloat(tw, 36, 0);
			WriteFloat(tw, 17, 0);
			WriteFloat(tw, 27, 1);
			WriteFloat(tw, 37, 0);
			WriteInt(tw, 76, 0);
			WriteHex(tw, 330, 31);

			WriteString(tw, 0, "LAYOUT");
			WriteHex(tw, 5, 38);
			WriteString(tw, 100, "AcDbPlotSettings");
			WriteString(tw, 1, "");
			WriteString(tw, 2, "C:\\Program Files\\AutoCAD 2002\\plotters\\DWF ePlot (optimized for plotting).pc3");
			WriteString(tw, 4, "");
			WriteString(tw, 6, "");
			WriteFloat(tw, 40, 0);
			WriteFloat(tw, 41, 0);
			WriteFloat(tw, 42, 0);
			WriteFloat(tw, 43, 0);
			WriteFloat(tw, 44, 0);
			WriteFloat(tw, 45, 0);
			WriteFloat(tw, 46, 0);
			WriteFloat(tw, 47, 0);
			WriteFloat(tw, 48, 0);
			WriteFloat(tw, 49, 0);
			WriteFloat(tw, 140, 0);
			WriteFloat(tw, 141, 0);
			WriteFloat(tw, 142, 1);
			WriteFloat(tw, 143, 1);
			WriteInt(tw, 70, 688);
			WriteInt(tw, 72, 0);
			WriteInt(tw, 73, 0);
			WriteInt(tw, 74, 5);
			WriteString(tw, 7, "");
			WriteInt(tw, 75, 16);
			WriteFloat(tw, 147, 1);
			WriteFloat(tw, 148, 0);
			WriteFloat(tw, 149, 0);
			WriteString(tw, 100, "AcDbLayout");
			WriteString(tw, 1, "Layout2");
			WriteInt(tw, 70, 1);
			WriteInt(tw, 71, 2);
			WriteFloat(tw, 10, 0);
			WriteFloat(tw, 20, 0);
			WriteFloat(tw, 11, 12);
			WriteFloat(tw, 21, 9);
			WriteFloat(tw, 12, 0);
			WriteFloat(tw, 22, 0);
			WriteFloat(tw, 32, 0);
			WriteFloat(tw, 14, 0);
			WriteFloat(tw, 24, 0);
			WriteFloat(tw, 34, 0);
			WriteFloat(tw, 15, 0);
			WriteFloat(tw, 25, 0);
			WriteFloat(tw, 35, 0);
			WriteFloat(tw, 146, 0);
			WriteFloat(tw, 13, 0);
			WriteFloat(tw, 23, 0);
			WriteFloat(tw, 33, 0);
			WriteFloat(tw, 16, 1);
			WriteFloat(tw, 26, 0);
			WriteFloat(tw, 36, 0);
			WriteFloat(tw, 17, 0);
			WriteFloat(tw, 27, 1);
			WriteFloat(tw, 37, 0);
			WriteInt(tw, 76, 0);
			WriteHex(tw, 330, 35);

			WriteString(tw, 0, "DICTIONARY");
			WriteHandle(tw);
			WriteString(tw, 100, "AcDbDictionary");
			WriteInt(tw, 281, 1);
			// WriteHandle has already advanced the counter, so Handle + 1 and Handle are the
			// handles the two DICTIONARYVAR records below take, HIDETEXT first and DIMASSOC
			// second.
			WriteString(tw, 3, "DIMASSOC");
			WriteHex(tw, 350, Handle + 1);
			WriteString(tw, 3, "HIDETEXT");
			WriteHex(tw, 350, Handle);

			WriteString(tw, 0, "DICTIONARYVAR");
			WriteHandle(tw);
			WriteString(tw, 100, "DictionaryVariables");
			WriteInt(tw, 280, 0);
			WriteInt(tw, 1, 2);

			WriteString(tw, 0, "DICTIONARYVAR");
			WriteHandle(tw);
			WriteString(tw, 100, "DictionaryVariables");
			WriteInt(tw, 280, 0);
			WriteInt(tw, 1, 1);
		}

		protected void WriteBlockRecords(TextWriter tw)
		{
			// Writes three fixed block records whose 340 codes point at the layout handles written
			// by WriteObjects.
			WriteString(tw, 0, "BLOCK_RECORD");
			WriteHex(tw, 5, 31);
			WriteString(tw, 100, "AcDbSymbolTableRecord");
			WriteString(tw, 100, "AcDbBlockTableRecord");
			WriteString(tw, 2, "*Model_Space");
			WriteHex(tw, 340, 34);

			WriteString(tw, 0, "BLOCK_RECORD");
			WriteHex(tw, 5, 80);
			WriteString(tw, 100, "AcDbSymbolTableRecord");
			WriteString(tw, 100, "AcDbBlockTableRecord");
			WriteString(tw, 2, "*Paper_Space");
			WriteHex(tw, 340, 30);

			WriteString(tw, 0, "BLOCK_RECORD");
			WriteHex(tw, 5, 85);
			WriteString(tw, 100, "AcDbSymbolTableRecord");
			WriteString(tw, 100, "AcDbBlockTableRecord");
			WriteString(tw, 2, "*Paper_Space0");
			WriteHex(tw, 340, 38);
		}

		protected void WriteBlocks(TextWriter tw)
		{
			// Writes fixed, empty model-space and paper-space blocks, each a BLOCK and ENDBLK pair
			// with fixed handles.
			WriteString(tw, 0, "BLOCK");
			WriteHex(tw, 5, 32);
			WriteString(tw, 100, "AcDbEntity");
			WriteHex(tw, 8, 0);
			WriteString(tw, 100, "AcDbBlockBegin");
			WriteString(tw, 2, "*Model_Space");
			WriteInt(tw, 70, 0);
			WriteFloat(tw, 10, 0);
			WriteFloat(tw, 20, 0);
			WriteFloat(tw, 30, 0);
			WriteString(tw, 3, "*Model_Space");
			WriteString(tw, 1, "");
			WriteString(tw, 0, "ENDBLK");
			WriteHex(tw, 5, 33);
			WriteString(tw, 100, "AcDbEntity");
			WriteString(tw, 8, "0");
			WriteString(tw, 100, "AcDbBlockEnd");

			WriteString(tw, 0, "BLOCK");
			WriteHex(tw, 5, 28);
			WriteString(tw, 100, "AcDbEntity");
			WriteInt(tw, 67, 1);
			WriteString(tw, 8, "0");
			WriteString(tw, 100, "AcDbBlockBegin");
			WriteString(tw, 2, "*Paper_Space");
			WriteInt(tw, 70, 0);
			WriteFloat(tw, 10, 0);
			WriteFloat(tw, 20, 0);
			WriteFloat(tw, 30, 0);
			WriteString(tw, 3, "*Paper_Space");
			WriteString(tw, 1, "");
			WriteString(tw, 0, "ENDBLK");
			WriteHex(tw, 5, 29);
			WriteString(tw, 100, "AcDbEntity");
			WriteInt(tw, 67, 1);
			WriteHex(tw, 8, 0);
			WriteString(tw, 100, "AcDbBlockEnd");

			WriteString(tw, 0, "BLOCK");
			WriteHex(tw, 5, 36);
			WriteString(tw, 100, "AcDbEntity");
			WriteString(tw, 8, "0");
			WriteString(tw, 100, "AcDbBlockBegin");
			WriteString(tw, 2, "*Paper_Space0");
			WriteInt(tw, 70, 0);
			WriteFloat(tw, 10, 0);
			WriteFloat(tw, 20, 0);
			WriteFloat(tw, 30, 0);
			WriteString(tw, 3, "*Paper_Space0");
			WriteString(tw, 1, "");
			WriteString(tw, 0, "ENDBLK");
			WriteHex(tw, 5, 37);
			WriteString(tw, 100, "AcDbEntity");
			WriteHex(tw, 8, 0);
			WriteString(tw, 100, "AcDbBlockEnd");
		}

		protected void WritePoint3F(TextWriter tw, int groupcode, Point3F pt)
		{
			// Y and Z codes are the X code plus 10 and 20, so 10 gives 10/20/30 and 11 gives
			// 11/21/31.
			WriteFloat (tw, groupcode, pt.X);
			WriteFloat (tw, groupcode + 10, pt.Y);
			WriteFloat (tw, groupcode + 20, pt.Z);
		}

		protected void WritePoint2F(TextWriter tw, int groupcode, Point3F pt)
		{
			// Z is not written, for vertices of a flat polyline whose elevation is in the header.
			WriteFloat (tw, groupcode, pt.X);
			WriteFloat (tw, groupcode + 10, pt.Y);
		}

		protected void WriteEntityLine(TextWriter tw, GOBLine line, string layername)
		{
			// if line is only 2 points do as line
			// otherwise as a polyline
			if (line.Points.Count == 2)
			{
				WriteString(tw, 0, "LINE");
				WriteString(tw, 8, layername);
				WritePoint3F(tw, 10, line.Points[0]);
				WritePoint3F(tw, 11, line.Points[1]);
			}
			else if (line.Points.Count > 2)
			{
				// Reached only for more than two points; a line with fewer than two points writes
				// nothing.
				WriteEntityPolyLine(tw, line, layername);
			}
		}

		protected void WriteEntityPoints(TextWriter tw, GOBPoints points, string layername)
		{
			// Each point becomes its own POINT entity on the same layer.
			foreach (Point3F pt in points.Points)
			{
				WriteString(tw, 0, "POINT");
				WriteString(tw, 8, layername);
				WritePoint3F(tw, 10, pt);
			}
		}

		protected void WriteEntityRectangle(TextWriter tw, GOBRectangle rect, string layername)
		{
			// A rectangle is written as the polyline ToPolyLine returns, so it reads back as a
			// POLYLINE.
			WriteEntityPolyLine(tw, rect.ToPolyLine (), layername);
		}

		protected void WriteEntitySpline(TextWriter tw, GOBSpline spline, string layername)
		{
			// A spline is written as the polyline ToPolyLineNew returns, so knots, weights and fit
			// data are not written.
			WriteEntityPolyLine (tw, spline.ToPolyLineNew (.001f), layername);
		}

		protected void WriteEntityArc(TextWriter tw, GOBArc arc, string layername)
		{
			WriteString(tw, 0, "ARC");
			WriteString(tw, 8, layername);
			WritePoint3F(tw, 10, arc.Point);
			WriteFloat(tw, 40, arc.Radius);
			// DXF arcs run counter-clockwise, so a clockwise arc is written from its end
			WriteFloat(tw, 50, arc.Sweep < 0 ? arc.Start+arc.Sweep : arc.Start);
			WriteFloat(tw, 51, arc.Sweep < 0 ? arc.Start : arc.Start+arc.Sweep);
		}

		protected void WriteEntityText(TextWriter tw, GOBText text, string layername)
		{
			WriteString(tw, 0, "TEXT");
			WriteString(tw, 8, layername);
			WritePoint3F(tw, 10, text.P1);
			WriteFloat(tw, 40, text.Height);

			// Both default to 0 when the alignment matches no case below.
			int align_h = 0;  // horizontal alignment
			int align_v = 0;  // vertical alignment
			switch (text.TextAlignmentH)
			{
				case TextAlignmentH.left:
					align_h = 0;
					break;
				case TextAlignmentH.center:
					align_h = 1;
					break;
				case TextAlignmentH.right:
					align_h = 2;
					break;
			}

			switch (text.TextAlignmentV)
			{
				case TextAlignmentV.bottom:
					// Bottom is written as 1, not 0, so any bottom-aligned text also gets the
					// second point written.
					align_v = 1;
					break;
				case TextAlignmentV.center:
					align_v = 2;
					break;
				case TextAlignmentV.top:
					align_v = 3;
					break;
			}

			WriteString(tw, 1, text.Text);
			// Code 50 is left out for unrotated text, which readers take as 0.
			if (text.Rotate != 0)
			{
				WriteFloat (tw, 50, text.Rotate);
			}
			WriteInt (tw, 72, align_h);
			// The reader uses code 11 as the anchor for any non-default alignment, so P1 is
			// written there too to keep the position on a round trip.
			if ((align_h != 0) || (align_v != 0))
			{
				WritePoint3F (tw, 11, text.P1);
			}
			WriteInt (tw, 73, align_v);
		}

		protected void WriteEntityCircle(TextWriter tw, GOBCircle circle, string layername)
		{
			WriteString(tw, 0, "CIRCLE");
			WriteString(tw, 8, layername);
			WritePoint3F(tw, 10, circle.Center);
			// DXF stores the radius, so the diameter is halved.
			WriteFloat(tw, 40, circle.Diameter/2);
		}

		protected void WriteEntityPolyLine(TextWriter tw, GOBPolyLine poly, string layername)
		{
			WriteString(tw, 0, "POLYLINE");
			WriteString(tw, 8, layername);
			// Code 66 set to 1 announces that VERTEX records follow, ended by SEQEND.
			WriteInt(tw, 66, 1);

			// check whether 3D attribute needs to be set
			// works most of the time
			bool polyHas3DPoints = false;
			// If all vertices share one Z the polyline is written flat at that elevation; Z values
			// 5, 5, 5 give elevation 5 and no 3D flag.
			float constElev = 0;
			if (poly.Points.Count > 0)
			{
				constElev = poly.Points[0].Point.Z;
				foreach (PolyLineItem p in poly.Points)
				{
					if (p.Point.Z != constElev)
					{
						polyHas3DPoints = true;
						break;
					}
				}
			}

			WritePoint3F(tw, 10, new Point3F (0, 0, constElev));
			int flags;
			flags = 0;
			// Flag 1 marks a closed polyline and 8 a 3D one; a closed 3D polyline gets 9.
			if (poly.Closed) flags += 1;
			if (polyHas3DPoints) flags += 8;
			WriteInt(tw, 70, flags);
			foreach (PolyLineItem p in poly.Points)
			{
				WriteString(tw, 0, "VERTEX");
				WriteString(tw, 8, layername);
				if (polyHas3DPoints)
				{
					WritePoint3F(tw, 10, p.Point);
				}
				else
				{
					WritePoint2F(tw, 10, p.Point);
				}
				// Each vertex carries its bulge, which the POLYLINE case of ExtractGeometry reads
				// back.
				WriteFloat(tw, 42, p.Bulge);
			}
			WriteString(tw, 0, "SEQEND");
		}

		// write a line as a polyline
		protected void WriteEntityPolyLine(TextWriter tw, GOBLine line, string layername)
		{
			WriteString(tw, 0, "POLYLINE");
			WriteString(tw, 8, layername);
			WriteInt(tw, 66, 1);

			// check whether 3D attribute needs to be set
			// works most of the time
			bool polyHas3DPoints = false;
			float constElev;  // constant elevation
			// Points[0] is read without a count check; WriteEntityLine calls this overload only
			// for more than two points.
			constElev = line.Points[0].Z;
			foreach (Point3F p in line.Points)
			{
				if (p.Z != constElev)
				{
					// When Z varies, the header elevation becomes 0 and each vertex carries its
					// own Z.
					constElev = 0;
					polyHas3DPoints = true;
					break;
				}
			}
			WritePoint3F(tw, 10, new Point3F (0, 0, constElev));

			int flags;
			flags = 0;
			if (polyHas3DPoints) flags += 8;
			WriteInt(tw, 70, flags);
			foreach (Point3F p in line.Points)
			{
				WriteString(tw, 0, "VERTEX");
				WriteString(tw, 8, layername);
				if (polyHas3DPoints)
				{
					WritePoint3F(tw, 10, p);
					WriteInt(tw, 70, 32);	// 32 = 3D polyline vertex
				}
				else
				{
					WritePoint2F(tw, 10, p);
				}
			}
			WriteString(tw, 0, "SEQEND");
		}

		protected void WriteEntities(TextWriter tw)
		{
			// Walks layers and then their primitives, writing each under its layer's name; the
			// first matching type test picks the writer and primitives of any other type are
			// skipped.
			foreach (GOBLayer l in _gobfile.Layers)
			{
				foreach (GOBPrimitive g in l.Primitives)
				{
					if (g is GOBLine)
					{
						WriteEntityLine(tw, (GOBLine) g, l.Name);
					}
					else if (g is GOBCircle)
					{
						WriteEntityCircle(tw, (GOBCircle) g, l.Name);
					}
					else if (g is GOBPoints)
					{
						WriteEntityPoints(tw, (GOBPoints) g, l.Name);
					}
					else if (g is GOBRectangle)
					{
						WriteEntityRectangle(tw, (GOBRectangle) g, l.Name);
					}
					else if (g is GOBPolyLine)
					{
						WriteEntityPolyLine(tw, (GOBPolyLine) g, l.Name);
					}
					else if (g is GOBSpline)
					{
						WriteEntitySpline (tw, (GOBSpline) g, l.Name);
					}
					else if (g is GOBText)
					{
						WriteEntityText(tw, (GOBText) g, l.Name);
					}
					else if (g is GOBArc)
					{
						WriteEntityArc(tw, (GOBArc) g, l.Name);
					}
				}
			}
		}

		public bool WriteTextStream(TextWriter tw)
		{
			// Restarting the counter makes repeated writes produce the same handles.
			Handle = 140;
			// R12 makes the table writers leave out handles and subclass markers.
			Version = ACADVersion.R12;

			// header
			WriteString (tw, 0, "SECTION");
			WriteString (tw, 2, "HEADER");
			WriteString (tw, 9, "$ACADVER");
			// The numeric value of Version follows AC in the version string.
			WriteString (tw, 1, string.Format ("AC{0}",(int)Version));
			PointF p1 = new PointF (0, 0);
			PointF p2 = new PointF (0, 0);
			// A NaN maximum X means there are no extents, and both extent variables are left out.
			_gobfile.GetExtents (ref p1, ref p2);
			if (!float.IsNaN (p2.X))
			{
				WriteString (tw, 9, "$EXTMAX");
				WritePoint3F (tw, 10, new Point3F (p2.X, p2.Y, 0));
				WriteString (tw, 9, "$EXTMIN");
				WritePoint3F (tw, 10, new Point3F (p1.X, p1.Y, 0));
			}
			WriteString (tw, 9, "$INSUNITS");
			// Exact compare: only a scale of exactly 25.4 is written as inches, anything else as
			// millimetres, matching what the reader maps back.
			if (_gobfile.Scale == 25.4f)
			{
				WriteInt (tw, 70, 1);
			}
			else
			{
				WriteInt (tw, 70, 4);
			}
			WriteString (tw, 9, "$LUNITS");
			WriteInt (tw, 70, 2);
			WriteString (tw, 9, "$LUPREC");
			WriteInt (tw, 70, 4);
			WriteString (tw, 9, "$MEASUREMENT");
			if (_gobfile.Scale == 25.4f)
			{
				WriteInt (tw, 70, 0);
			}
			else
			{
				WriteInt (tw, 70, 1);
			}
			WriteString (tw, 0, "ENDSEC");
			
			// tables
			WriteString (tw, 0, "SECTION");
			WriteString (tw, 2, "TABLES");
			// With R12 the handle passed here is not written.
			WriteTableHead (tw, "LAYER", 0X2, 1);
			WriteLAYERS (tw);
			WriteString (tw, 0, "ENDTAB");
			WriteTableHead (tw, "APPID", 9, 1);
			WriteAPPIDS (tw);
			WriteString (tw, 0, "ENDTAB");
			WriteString (tw, 0, "ENDSEC");
			
			// drawing contents
			WriteString (tw, 0, "SECTION");
			WriteString (tw, 2, "ENTITIES");
			WriteEntities (tw);
			WriteString (tw, 0, "ENDSEC");
			
			// end of file
			WriteString (tw, 0, "EOF");
			return true;
		}

		public bool WriteToFile (string filename)
		{
			try
			{
				// An existing file is overwritten; the writer is disposed even when
				// WriteTextStream throws.
				using (StreamWriter sw = new StreamWriter (filename, false))
				{
					WriteTextStream (sw);
				}
			}
			catch (Exception ex)
			{
				// Any exception, including one from the writers, is logged and reported as false.
				ThisApplication.AddLogMessage (ex.Message);
				return false;
			}
			return true;
		}
		#endregion
	
		#region add geometry
		// these functions should only be used to modify a DXF file
		// after it has been read
		public void AddGOBLayer (GOBLayer layer)
		{
			// Appends a new LAYER record to the parsed TABLES/LAYER group; nothing happens if the
			// file had no such table.
			if (Section.ContainsKey ("TABLES"))
			{
				DXFSection ts;
				DXFGroup lt;
				ts = (DXFSection) Section["TABLES"];
				lt = ts.FindGroup ("LAYER");
				if (lt != null)
				{
					DXFGroup lay = new DXFGroup ();
					lay.GroupCode = 0;
					lay.Value = "LAYER";
					// The handle is taken from the shared counter and stored in hexadecimal, as
					// WriteHex would write it.
					lay.Entities.Add (new DXFEnt (5, (Handle++).ToString ("X"), 0));
					lay.Entities.Add (new DXFEnt (330, 2, 0));
					lay.Entities.Add (new DXFEnt (100, "AcDbSymbolTableRecord", 0));
					lay.Entities.Add (new DXFEnt (100, "AcDbLayerTableRecord", 0));
					lay.Entities.Add (new DXFEnt (2, layer.Name, 0));
					lay.Entities.Add (new DXFEnt (70, "     0", 0));
					// A hidden layer is stored with a negative colour, the convention
					// ExtractGeometry reads, and the value is right-aligned to six characters like
					// WriteInt output.
					int col = DXFColor.FindColor (layer.Color);
					if (!layer.Visible)
					{
						col = -col;
					}
					lay.Entities.Add (new DXFEnt(62, string.Format ("{0,6}", col), 0));
					lay.Entities.Add (new DXFEnt(6, "Continuous", 0));
					lay.Entities.Add (new DXFEnt(370, "    -3", 0));
					lay.Entities.Add (new DXFEnt(390, "F", 0));
					lt.Entities.Add (lay);
				}
			}
		}
		public void AddGOBPolyLine (GOBPolyLine poly)
		{
		}
		#endregion

		public void GeometryToDXF (GOBFile gob)
		{
			// Only stores the drawing; the write methods read from it later, so this must run
			// before WriteTextStream or WriteToFile.
			_gobfile = gob;
		}
	}
}
