/*
 * Reads Excellon drill programs into op codes, and strips RTF down to plain text.
 * NCFile.ReadTextStream removes ';' comments, trims each line and skips blank ones, then hands
 * each remaining line to NCOpCode.ParseString. It records where the header starts and where the
 * program begins, stops at the program-end op code, and adds the rest to the file. The units, tool
 * definition, tool change and drill point classes each match one line form with a regular
 * expression and return null on no match. RTFParser walks a string once, keeping text at group
 * depth one and replacing control words through a table filled by AddXForm.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace gob {
	public class NCOpCodeUnits : NCOpCode {
		public enum UnitCode { Inches=1, Metric=2 };
		public bool TrailingZeros;

		private UnitCode Units;
		public NCOpCodeUnits(UnitCode unit, bool tz) {
			Units=unit;
			TrailingZeros=tz;
		}
		public NCOpCodeUnits() : this(UnitCode.Metric,false) {}
		/// <summary>
		/// Accepts only the whole line INCHES or METRIC, optionally followed by ,TZ; lower case,
		/// spaces or extra text yield null. It starts from the Metric, no-trailing-zeros default
		/// and changes only what the match shows, so INCHES,TZ gives Inches with TrailingZeros set.
		/// </summary>
		public static new NCOpCode ParseString(string s, StringBuilder errs, long linenum) {
			Regex expr=new Regex(@"^(INCHES|METRIC)(,TZ)?$");
			Match match=expr.Match(s);
			if (match.Success) {
				NCOpCodeUnits newOpCode=new NCOpCodeUnits();
				if(match.Groups[1].ToString() == "INCHES") {
					newOpCode.Units = UnitCode.Inches;
				}
				if(match.Groups[2].ToString() != "") {
					newOpCode.TrailingZeros = true;
				}
				return newOpCode;
			}
			return null;
		}
	}

	public class NCOpCodeToolDef : NCOpCode {
		public int    ToolNumber = 0;
		public float  Diameter = 0;
		public float  FeedRate = 0;
		public float  SpindleSpeed = 0;
		public float  HitCount = 0;
		public float  DepthOffset = 0;
		public NCOpCodeToolDef() {
		}
		public static new NCOpCode ParseString(string s, StringBuilder errs, long linenum) {
			// Group 1 needs at least two digits, and the lazy second run gives digits back so that
			// group 2 starts at the first non-digit. For T01C0.035F200 the groups are 01, which
			// gives ToolNumber 1, and C0.035F200.
			Regex expr=new Regex(@"^T(\.?[0-9]+\.?[0-9]+?)([^0-9].+)");
			Match match=expr.Match(s);
			if (match.Success) {
				NCOpCodeToolDef newOpCode=new NCOpCodeToolDef();
				newOpCode.ToolNumber=int.Parse(match.Groups[1].ToString());
				// The C value is the only required parameter; F, S, H and Z below keep their 0
				// defaults when absent.
				if(!ParseNumericParameter(match.Groups[2].ToString(), "C", ref newOpCode.Diameter)) {
					// Error, no tool diameter found
					return null;
				}
				ParseNumericParameter(match.Groups[2].ToString(), "F", ref newOpCode.FeedRate);
				ParseNumericParameter(match.Groups[2].ToString(), "S", ref newOpCode.SpindleSpeed);
				ParseNumericParameter(match.Groups[2].ToString(), "H", ref newOpCode.HitCount);
				ParseNumericParameter(match.Groups[2].ToString(), "Z", ref newOpCode.DepthOffset);
				return newOpCode;
			}
			return null;
		}

	}

	public class NCOpCodeToolChange : NCOpCode {
		public int    ToolNumber = 0;
		public NCOpCodeToolChange() {
		}
		public static new NCOpCode ParseString(string s, StringBuilder errs, long linenum) {
			// This is the same prefix as a tool definition with nothing required after the number,
			// so a definition line matches this pattern as well.
			Regex expr=new Regex(@"^T(\.?[0-9]+\.?[0-9]+?)");
			Match match=expr.Match(s);
			if (match.Success) {
				NCOpCodeToolChange newOpCode=new NCOpCodeToolChange();
				newOpCode.ToolNumber=int.Parse(match.Groups[1].ToString());
				return newOpCode;
			}
			return null;
		}

	}


	public class NCOpCodeDrillPoint : NCOpCode {
		public Geom.Point3F Point;
		public NCOpCodeDrillPoint() {
		}
		public static new NCOpCode ParseString(string s, StringBuilder errs, long linenum) {
			// X and Y are digit runs with an optional leading or inner point; any Z or other
			// trailing text is left unmatched and ignored.
			Regex expr=new Regex(@"^X(\.?[0-9]+(\.[0-9]+)?)Y(\.?[0-9]+(\.[0-9]+)?)");
			Match match=expr.Match(s);
			if (match.Success) {
				NCOpCodeDrillPoint newOpCode=new NCOpCodeDrillPoint();
				// Each coordinate is taken as ten-thousandths of an inch and converted to
				// millimetres, whatever units line came earlier: X012500 gives 12500 / 10000 =
				// 1.25 in, times 25.4 = 31.75 mm.
				newOpCode.Point.X=(float)(double.Parse(match.Groups[1].ToString(), System.Globalization.CultureInfo.InvariantCulture)/10000.0*25.4);
				newOpCode.Point.Y=(float)(double.Parse(match.Groups[3].ToString(), System.Globalization.CultureInfo.InvariantCulture)/10000.0*25.4);
				return newOpCode;
			}
			return null;
		}
		public override void Paint(GeometryView gv, Graphics g, Pen p) {
			// Dividing by the view's scale shrinks the cross's half-width in drawing units as
			// TransformScale grows; the two lines form an X centred on the transformed point.
			float len = 3.0f / gv.TransformScale;
			Geom.Point3F ip=Point*gv.XFormMatrix;
			g.DrawLine(p, ip.X-len, ip.Y-len, ip.X+len, ip.Y+len);
			g.DrawLine(p, ip.X-len, ip.Y+len, ip.X+len, ip.Y-len);
		}
		public override void GetExtents(ref PointF min, ref PointF max) {
			// A point has no size, so both corners become the point itself, replacing whatever the
			// caller passed in rather than widening it.
			min.X=Point.X;
			min.Y=Point.Y;
			max=min;
		}
	}


	/// <summary>
	/// NCFile objects are used to import Excellon drill files.
	/// </summary>
	public class NCFile : GOBFile {

		/// <summary>
		/// These hold 1-based line numbers of the header-start op code and of the line after the
		/// header end; 0 means not seen.
		/// </summary>
		protected long m_header_start;
		protected long m_program_start;

		public NCFile() : base() {
		}

		public override string OpenFileFilter {
			get {
				return "Drill Files (*.cnc)|*.cnc|All Files (*.*)|*.*";
			}
		}

		public override string DefaultExtension {
			get {
				return ".cnc";
			}
		}

		protected override bool ReadFile() {
			// Delegates to the base overload with the stored filename and reports success whatever
			// that call does.
			ReadFile(m_Filename);
			return true;
		}

		public override void ReadTextStream(TextReader tr, StringBuilder errs) {
			string ls;
			long linenum = 0;
			m_header_start = 0;
			m_program_start = 0;
			// Both markers are reset first so a second read does not keep old positions; nothing
			// is read when NewFile returns false.
			if(!NewFile()) return;

			while((ls = tr.ReadLine()) != null) {
				linenum++;
				// Removes the comments:
				int c=ls.IndexOf(";");
				if(c!=-1) {
					ls=ls.Substring(0,c);
				}
				ls=ls.Trim();
				if(ls.Length == 0) {
					// ignore blank lines
					continue;
				}
				NCOpCode opCode=NCOpCode.ParseString(ls, errs, linenum);
				if(opCode!=null) {
					if (opCode.GetType().Equals(typeof(NCOpCodeHeaderStart))) {
						m_header_start=linenum;
					} else if ((opCode.GetType().Equals(typeof(NCOpCodeHeaderEnd)))) {
						m_program_start=linenum+1;
					}
					// The program-end op code is not added, and any lines after it stay unread.
					if(opCode.GetType().Equals(typeof(NCOpCodeProgramEnd))) {
						return; // only single program supported.
					}
					Add(opCode);
				}
			}
		}
	}

	/// <summary>
	/// Converts an RTF string to plain text. For {\rtf1 Hello\par} with par mapped to a newline,
	/// rtf1 ends at the space, which is consumed, and Hello is kept. The closing brace ends par and
	/// appends its newline.
	/// </summary>
	public class RTFParser {

		private string m_source;
		private Hashtable m_xform;

		private string m_text;
		private string m_cmd;
		private bool m_incmd;

		public RTFParser(string s) {
			m_source=s;
			m_xform=new Hashtable();
		}

		public void AddXForm(string cmd, string val) {
			// Hashtable.Add throws on a duplicate key, so each control word can be mapped only
			// once.
			m_xform.Add(cmd, val);
		}

		/// <summary>
		/// Ends the control word being collected and appends its mapped text, if any. It runs
		/// before every structural character so that a word ends where the next token begins.
		/// </summary>
		private void OnCommand() {
			if(!m_incmd) {
				return;
			}
			m_cmd=m_cmd.Trim();
			if(m_cmd.Length == 0) {
				return;
			}

			if(m_xform.ContainsKey(m_cmd)) {
				m_text+=m_xform[m_cmd];
			}

			m_cmd="";
			m_incmd=false;
		}

		public string GetSimpleText() {
			int ingroup=0;
			bool inescape=false;
			bool incomment=false;

			m_incmd=false;
			m_text="";
			m_cmd="";
			foreach( char c in m_source ) {
				if(inescape) {
					if(c=='\\') {
						// An escaped backslash or brace is literal text: it ends any pending word
						// and is kept only at depth one.
						if(ingroup>0) {
							OnCommand();
							if(ingroup==1) {
								m_text+=c;
							}
						}
					} else if (c=='{') {
						if(ingroup>0) {
							OnCommand();
							if(ingroup==1) {
								m_text+=c;
							}
						}
					} else if (c=='}') {
						if(ingroup>0) {
							OnCommand();
							if(ingroup==1) {
								m_text+=c;
							}
						}
					} else if (char.IsLetter(c) || c=='|') {
						// A letter after a backslash starts a control word; any other escaped
						// character, such as a digit or quote, is dropped.
						m_incmd=true;
						m_cmd+=c;
					}
					inescape=false;
				} else if (incomment && c!='}') {
					// the closing brace ends the comment and its group in the switch below
					if(ingroup==1) {
						m_text+=c;
					}
				} else {
					switch(c) {
						// A semicolon ends the word and switches to comment mode until the next
						// closing brace.
						case ';':
							OnCommand();
							incomment=true;
							continue;
						case '{':
							OnCommand();
							ingroup++;
							continue;
						case '}':
							if(incomment) {
								incomment=false;
							}
							// A closing brace with no open group means the braces are unbalanced.
							if(ingroup==0) {
								throw new Exception("Invalid RTF");
							}
							OnCommand();
							ingroup--;
							continue;
						case '\\':
							OnCommand();
							inescape=true;
							continue;
						case '\r':
							OnCommand();
							continue;
						case '\n':
							OnCommand();
							continue;
						default:
							// Letters and digits extend a control word; the first other character,
							// typically the delimiting space, ends it and is itself discarded.
							if (m_incmd) {
								if(char.IsLetter(c) || char.IsNumber(c) || c=='|') {
									m_cmd+=c;
								} else {
									OnCommand();
								}
							} else if(ingroup==1) {
								m_text+=c;
							}
							continue;
					}
				}
			} // foreach
			return m_text;
		}
	}
}
