using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Geom;
	
namespace gob
{
	/// <summary>
	/// Represents a line of text, in world coordinate space
	/// Since this is used to display point information on the screen,
	/// we define a special draw routine which will ignore the zoom setting 
	/// but perform a custom rotation.
	/// </summary>
	public class GOBText : GOBPrimitive
	{
		/// <summary>
		/// P1 and P2 are serialized through the Location and Location2 strings, so they are skipped
		/// here.
		/// </summary>
		[XmlIgnore] public Point3F P1, P2;
		protected string _Text;
		protected float _Height;
		protected string _Family;
		protected float _Rotate = 0.0f;
		protected float _LineSpace = 1.0f;
		protected float _CharSpace = 1.0f;
		/// <summary>
		/// Low byte holds the horizontal alignment, and the next byte holds the vertical one
		/// shifted left by 8. For example, vertical 1 and horizontal 2 pack to 0x0102.
		/// </summary>
		protected uint _TextAlignment;
		protected uint _Style = 0;
		private ArrayList _points = null;

		/// <summary>
		/// Where the reference point is
		/// </summary>
		[Category("Location"), DefaultValue("0,0,0"), Description("This point text is aligned to"), XmlAttribute("p1")]
		public string Location { get { return P1.ToString(); } set { P1 = Point3F.Parse(value); } }
	
		/// <summary>
		/// A secondary point - currently used for nothing
		/// </summary>
		[Category("Location"), DefaultValue("0,0,0"), Description("This point is not currently used"), XmlAttribute("p2")]
		public string Location2 { get { return P2.ToString(); } set { P2 = Point3F.Parse(value); } }
	
		/// <summary>
		/// Text to display
		/// </summary>
		[Editor( typeof(GOBTextPropertyEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DefaultValue(""), XmlText]
		public string Text  { get { return _Text;  } set { _Text  = value;} }

		/// <summary>
		/// The height of the font in unrotated world space (final size for Rotate = 0)
		/// </summary>
		[XmlAttribute("Height")]
		public float Height { get { return _Height; } set { _Height = value;} }
	
		/// <summary>
		/// The font family to use such as "Tahoma" or "Arial"
		/// </summary>
		[TypeConverter(typeof(System.Drawing.FontConverter.FontNameConverter))]
		[XmlAttribute("Family")]
		public string Family{ get { return _Family; } set { _Family = value;} }
	
		/// <summary>
		/// The rotation to apply to the text in degrees, with respect to P1
		/// </summary>
		[XmlAttribute("rotate"), DefaultValue(0.0f)]
		public float Rotate { get { return _Rotate; } set { _Rotate = value;} }
	
		/// <summary>
		/// The ratio of actual linespace used to character height
		/// </summary>
		[XmlAttribute("linespace"), DefaultValue(1.0f)]
		public float LineSpace { get { return _LineSpace; } set { _LineSpace = value;} }
	
		/// <summary>
		/// The ratio of actual character spacing to the default character width
		/// </summary>
		[XmlAttribute("charspace"), DefaultValue(1.0f)]
		public float CharSpace { get { return _CharSpace; } set { _CharSpace = value;} }
	
		/// <summary>
		/// The alignment of the text.  This is a string representing the vertical and horizontal alignment.
		/// </summary>
		[XmlAttribute("align"), DefaultValue("top,left"), Browsable( false )]
		public string TextAlignment { get { return((TextAlignmentV).ToString()+","+((TextAlignmentH).ToString()));} set { string[] aParms = value.Split(new Char[]{','});
												// The value needs at least two comma-separated
												// parts, vertical first. Parsing ignores case, and
												// an unknown name or a missing second part throws.
												TextAlignmentV = (TextAlignmentV)Enum.Parse(typeof(TextAlignmentV),aParms[0],true);
												TextAlignmentH = (TextAlignmentH)Enum.Parse(typeof(TextAlignmentH),aParms[1],true);} }
	
		/// <summary>
		/// The horizontal alignment of the text: left, right, or center
		/// </summary>
		[XmlIgnore, DefaultValue("left")]
		public TextAlignmentH TextAlignmentH {
			// Each setter clears only its own byte, so setting one alignment leaves the other
			// unchanged.
			get { return (TextAlignmentH)(_TextAlignment &  0x00ff);} 
			set { _TextAlignment &= 0xff00; _TextAlignment |= (uint)value;} }
	
		/// <summary>
		/// The vertical alignment of the text: top, bottom or center
		/// </summary>
		[XmlIgnore, DefaultValue("top")]
		public TextAlignmentV TextAlignmentV { 
			get { return (TextAlignmentV)(_TextAlignment >> 8);} 
			set { _TextAlignment &= 0x00ff; _TextAlignment |= (uint)value << 8;} }
	
		[DefaultValue(""), XmlAttribute("style"), Browsable( false )]
		public string Style {
			get
			{
				if(_Style == 0)
					return string.Empty;
				// Names always come out in the order bold, italic, strikeout, underline. For
				// example, Bold|Underline gives "bold+underline".
				ArrayList strings = new ArrayList();
				if((_Style & (uint)FontStyle.Bold) != 0) strings.Add("bold");
				if((_Style & (uint)FontStyle.Italic) != 0) strings.Add("italic");
				if((_Style & (uint)FontStyle.Strikeout) != 0) strings.Add("strikeout");
				if((_Style & (uint)FontStyle.Underline) != 0) strings.Add("underline");
				return string.Join("+",(string[])strings.ToArray(typeof(string)));
			}
			set
			{
				uint temp = 0;
				// The string is lowercased before splitting, so case is ignored. Unknown tokens
				// are ignored, and an empty string yields 0 (regular).
				string[] style = value.ToLower().Split(new Char[]{'+'});
				foreach(string s in style)
				{
					switch(s)
					{
						case "bold":
							temp |= (uint)FontStyle.Bold;
							break;
						case "italic":
							temp |= (uint)FontStyle.Italic;
							break;
						case "strikeout":
							temp |= (uint)FontStyle.Strikeout;
							break;
						case "underline":
							temp |= (uint)FontStyle.Underline;
							break;
					}
				}
				_Style = temp;
			}
		}

		/// <summary>
		/// Setting Regular to false does nothing, because there is no single style to restore.
		/// </summary>
		[Category("Style"), DefaultValue("true"), XmlIgnore]
		public bool Regular { get{ return _Style == 0;} set { if(value) _Style = 0;} }
		[Category("Style"), DefaultValue("false"), XmlIgnore]
		public bool Bold { get{ return (_Style & (uint)FontStyle.Bold) != 0;} set{ if(value) _Style |= (uint)FontStyle.Bold; else _Style &= ~(uint)FontStyle.Bold;} }
		[Category("Style"), DefaultValue("false"), XmlIgnore]
		public bool Italic { get{ return (_Style & (uint)FontStyle.Italic) != 0;} set{ if(value) _Style |= (uint)FontStyle.Italic; else _Style &= ~(uint)FontStyle.Italic;} }
		[Category("Style"), DefaultValue("false"), XmlIgnore]
		public bool Strikeout { get{ return (_Style & (uint)FontStyle.Strikeout) != 0;} set{ if(value) _Style |= (uint)FontStyle.Strikeout; else _Style &= ~(uint)FontStyle.Strikeout;} }
		[Category("Style"), DefaultValue("false"), XmlIgnore]
		public bool Underline { get{ return (_Style & (uint)FontStyle.Underline) != 0;} set{ if(value) _Style |= (uint)FontStyle.Underline; else _Style &= ~(uint)FontStyle.Underline;} }

		/// <summary>
		/// Format of insides text
		/// </summary>
		[XmlIgnore] public StringFormat Format;

		/// <summary>
		/// GOBText constructor
		/// </summary>
		public GOBText(){}
		/// <summary>
		/// GOBText constructor
		/// </summary>
		/// <param name="p">Location</param>
		/// <param name="ttext">Text</param>
		/// <param name="height">Texh height</param>
		public GOBText(Point2F p, string ttext, float height) 
		{
			// Only this constructor creates Format; the parameterless one leaves it null.
			Format = new StringFormat(StringFormat.GenericDefault);
			Format.LineAlignment = StringAlignment.Far;
			P1 = p;Text = ttext ;Height = height;
		}
		/// <summary>
		/// GOBText constructor
		/// </summary>
		/// <param name="p">Location</param>
		/// <param name="ttext">Text</param>
		/// <param name="height">Texh height</param>
		public GOBText(Point3F p, string ttext, float height) : this((Point2F)p,ttext,height){}

		/// <summary>
		/// Builds one closed point list per glyph contour, in world space, so a letter like "o"
		/// gives two. Returns null when Text is null or any step throws; the exception message is
		/// logged. Empty text gives an empty list.
		/// </summary>
		private ArrayList _RenderToPoints(int CurveSteps)
		{
			if (Text == null)
				return null;
			try
			{
				string Family = this.Family;
				ArrayList set = new ArrayList();
				if(Family == null)
					Family = GOBConfig.Defaults.DefaultFontFamily;
				FontFamily ff = new FontFamily(Family);
				// _Style holds FontStyle bits, so the cast maps straight across.
				System.Drawing.FontStyle fstyle = (System.Drawing.FontStyle)_Style;
				// If the family lacks the requested style, fall back to the first available one in
				// the fixed order regular, bold, italic, strikeout, underline.
				if(!ff.IsStyleAvailable(fstyle))
				{
					if(ff.IsStyleAvailable(FontStyle.Regular))
						fstyle = FontStyle.Regular;
					else if(ff.IsStyleAvailable(FontStyle.Bold))
						fstyle = FontStyle.Bold;
					else if(ff.IsStyleAvailable(FontStyle.Italic))
						fstyle = FontStyle.Italic;
					else if(ff.IsStyleAvailable(FontStyle.Strikeout))
						fstyle = FontStyle.Strikeout;
					else if(ff.IsStyleAvailable(FontStyle.Underline))
						fstyle = FontStyle.Underline;
					else
						throw new Exception("No recognised styles supported");
				}
				float CellAscent = ff.GetCellAscent(fstyle);
				float emheight = ff.GetEmHeight(fstyle);
				float LineSpacing = ff.GetLineSpacing(fstyle);
				ff.Dispose();
				// Build a font with the appropriate style. 
				float ScreenHeight = Height;
				// Height is scaled down to the ascent part of the em. For example, Height 10 with
				// ascent 1854 of an em of 2048 gives about 9.05.
				ScreenHeight *= CellAscent / emheight;
				// Baseline-to-baseline distance. For example, Height 10, line spacing 2355 of 2048
				// and LineSpace 1 give 11.5.
				float adv = Height * (LineSpacing / emheight) * LineSpace; 
				// Glyphs are read at 2048 pixels and later scaled by ScreenHeight/2048 back to
				// world size.
				using(System.Drawing.Font font = new System.Drawing.Font(Family,2048,fstyle,GraphicsUnit.Pixel))
				{
					float xpos = P1.X;
					ArrayList lineContours = new ArrayList();
					// Lines are split on '\n' only; a trailing '\r' is skipped below, so "\r\n"
					// text works too.
					string[] lines = Text.Split(new Char[] {'\n'});
					float cpos;
					// cpos is the first baseline, and later lines step downward by adv. With top,
					// the first line's ascent ends at P1.Y. With bottom, the last baseline lands
					// on P1.Y. With center, for 3 lines, adv 12 and ScreenHeight 10, cpos = P1.Y +
					// 7, so the block spans P1.Y + 17 to P1.Y - 17.
					if (TextAlignmentV == TextAlignmentV.top)
						cpos = P1.Y  - ScreenHeight;
					else if (TextAlignmentV == TextAlignmentV.bottom)
						cpos = P1.Y + (lines.Length - 1) * adv;
					else
						cpos = P1.Y + ((lines.Length - 1) * adv + ScreenHeight)/2 - ScreenHeight;
					for(int i = 0; i < lines.Length; i++, cpos -= adv)
					{
						ArrayList o = new ArrayList();
						lineContours.Add(o);		// inner arraylist o is temporary, will be added to set later
						xpos=P1.X;						// set alignment to left first
						for (int l = 0; l < lines[i].Length; l++) 
						{
							if(lines[i][l]!='\r')
							{
								// A CurveSteps value of 0 is replaced by 5, because GetGlyphShape
								// divides by it.
								float advanceX = GetGlyphShape(font,lines[i][l],o,xpos,cpos,ScreenHeight/2048,CurveSteps == 0 ? 5 : CurveSteps);
								xpos += advanceX * CharSpace;
							}
						}
						if (TextAlignmentH == TextAlignmentH.right)
						{
							foreach(Point3FArray pa in o)
								for(int k = 0; k < pa.Count; k++)
									pa[k] -= new Point3F(xpos - P1.X,0,0);
						}
						else if (TextAlignmentH == TextAlignmentH.center)
						{
							foreach(Point3FArray pa in o)
								for(int k = 0; k < pa.Count; k++)
									pa[k] -= new Point3F((xpos - P1.X)/2,0,0);
						}
					}		
					// Contours are flattened in line order into one list.
					foreach(ArrayList o in lineContours)
						foreach(Point3FArray pa in o)
							set.Add(pa);
				}
				// Rotation runs after alignment and turns everything about P1. Degrees are
				// converted to radians.
				if (Rotate != 0.0f)	// rotated characters
				{
					Geom.Matrix3x3F RotationMatrix = Geom.Matrix3x3F.RotationZ((float)(Rotate/180f*Math.PI));
					foreach(Point3FArray pa in set)
						for(int k = 0; k < pa.Count; k++)
							pa[k] = P1 + (pa[k] - P1) * RotationMatrix;
				}
				return set;
			}
			catch(Exception ex)
			{
				ThisApplication.AddLogMessage(ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Gets the text extents in world coordinate units and places them into the supplied PointF structures
		/// </summary>
		/// <param name="min">PointF to store minimum position</param>
		/// <param name="max">PointF to store maximum position</param>
		public override void GetExtents(ref System.Drawing.PointF min, ref System.Drawing.PointF max)
		{
			// _points is a cache that the property setters don't clear. Update must re-render it
			// after changes.
			if (_points == null)
				_points = _RenderToPoints(5);
			if(_points == null)
				return;
			Point2F min1 = Point2F.Undefined;
			Point2F max1 = Point2F.Undefined;
			foreach(Point3FArray pa in _points)
			{
				pa.Extrema(ref min1,ref max1);
				if(!min1.IsUndefined)
				{
					// A NaN min.X tells this method that min and max hold no box yet. Otherwise
					// the box is widened from the values passed in.
					if(float.IsNaN(min.X))
					{
						min.X = min1.X; min.Y = min1.Y;
						max.X = max1.X; max.Y = max1.Y;
					}
					else
					{
						min.X = Math.Min(min.X,min1.X);
						min.Y = Math.Min(min.Y,min1.Y);
						max.X = Math.Max(max.X,max1.X);
						max.Y = Math.Max(max.Y,max1.Y);
					}
				}
			}
		}

		/// <summary>
		/// Gets the text extents in world coordinate units and places them into the supplied PointF structures
		/// </summary>
		/// <param name="min">PointF to store minimum position</param>
		/// <param name="max">PointF to store maximum position</param>
		public override void GetExtrema(ref Point3F min, ref Point3F max)
		{
			// Seeding with NaN makes GetExtents start a fresh box. If nothing renders, the results
			// stay NaN. Z is always taken from P1.
			System.Drawing.PointF _min = new System.Drawing.PointF(float.NaN,float.NaN);
			System.Drawing.PointF _max = new System.Drawing.PointF(float.NaN,float.NaN);
			this.GetExtents(ref _min,ref _max);
			min.X = _min.X;min.Y = _min.Y;min.Z = P1.Z;
			max.X = _max.X;max.Y = _max.Y;max.Z = P1.Z;
		}

		/// <summary>
		/// Finds the extents of this text on the screen
		/// </summary>
		/// <param name="min"></param>
		/// <param name="max"></param>
		public override void GetScreenExtents(ref System.Drawing.PointF min, ref System.Drawing.PointF max,GeometryView gv)
		{
			// Unlike the other methods, this does not render, so min and max are left untouched
			// until something has filled _points.
			if (_points == null)
				return;
			// Two slots per contour hold that contour's screen minimum and maximum.
			System.Drawing.PointF [] temp = new System.Drawing.PointF[_points.Count * 2];
			int cnt =0;
			foreach(Point3FArray pa in _points)
			{
				// translate each character into PointFArrays for the current view and get extents
				PointF[] spa = pa.ToPointFArrayXY(gv.XFormMatrix);
				// C# evaluates arguments left to right, so the minimum goes into the even slot and
				// the maximum into the odd one.
				_GetPointFExtrema(spa,ref temp[cnt++],ref temp[cnt++]);
			}
			// array with extrema (Bounding box of closed polylines) of all glyphs, find those of it
			_GetPointFExtrema(temp,ref min, ref max);
		}

		/// <summary>
		/// Draws the outlines of the characters of this text
		/// </summary>
		/// <param name="gv"></param>
		/// <param name="g"></param>
		/// <param name="p"></param>
		public override void Paint(GeometryView gv, Graphics g, Pen p)
		{
			if (_points == null)
				_points = _RenderToPoints(5);
			if(_points == null)
				return;
			foreach(Point3FArray pa in _points)
				g.DrawLines(p,pa.ToPointFArrayXY(gv.XFormMatrix));
		}
	
		[DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
			static extern uint GetGlyphOutline(
				IntPtr hdc,
				uint uChar,
				uint uFormat,
				out GLYPHMETRICS lpgm,
				uint cbBuffer,
				IntPtr lpvBuffer,
				ref MAT2 lpmat2
				);
		[DllImport("gdi32.dll")]
			static extern IntPtr SelectObject(IntPtr hdc,IntPtr hgdiobj);
		[DllImport("gdi32.dll")]
			static extern bool DeleteObject(IntPtr hgdiobj);

			/// <summary>
			/// Generates the GOBPolyLine path necessary to draw the specified character
			/// </summary>
			/// <param name="font"></param>
			/// <param name="c"></param>
			/// <param name="plist"></param>
			/// <param name="xoffset"></param>
			/// <param name="yoffset"></param>
			/// <param name="scale"></param>
			/// <param name="CurveSteps"></param>
			/// <returns></returns>
			private static float GetGlyphShape(System.Drawing.Font font,char c,ArrayList plist,float xoffset,float yoffset,float scale, int CurveSteps)
			{
				GLYPHMETRICS gm = new GLYPHMETRICS();
				MAT2 mat2 = new MAT2();
				// Identity transform, so the outline comes back unscaled and unrotated.
				mat2.eM11.value = 1; mat2.eM12.value = 0; mat2.eM21.value =0; mat2.eM22.value = 1;
				Point3FArray pa;
				float CharWidth = 0;
				// The 1x1 bitmap exists only to get a Graphics and a device context to measure in
				// and select the font into.
				Bitmap im = new System.Drawing.Bitmap(1,1);
				try
				{
					Graphics g = Graphics.FromImage(im);	// Get font from font - GDI methods need font in another way then Drawing.Font
					try
					{
						SizeF sf = g.MeasureString(c.ToString(),font);
						// Measured width is converted from line-height units to em units, then
						// scaled to world units. It is used only for whitespace and control
						// characters.
						CharWidth = sf.Width * font.Size / font.GetHeight(g.DpiY) * scale;
						if(Char.IsWhiteSpace(c) || Char.IsControl(c))
							return CharWidth;
						IntPtr hdc = g.GetHdc();
						IntPtr hfont = font.ToHfont();
						SelectObject(hdc,hfont);	// Connect g and font! (Associates font with graphics context - select font into DC)
						// With a zero buffer, the call returns the byte size the outline needs.
						int ret = (int)GetGlyphOutline(hdc,c,GGO_NATIVE,out gm,0,IntPtr.Zero,ref mat2);
						// Advance is the cell increment minus the left bearing, in font pixels
						// times scale.
						CharWidth = (gm.gmCellIncX - gm.gmptGlyphOrigin.x.value) * scale;		// advance x
						// A size of 0 means the glyph has no outline; only its advance is
						// returned.
						if(ret == 0)	// whitespace?
						{
							g.ReleaseHdc(hdc);
							DeleteObject(hfont);
							return CharWidth;
						}
						// The buffer must be freed with FreeHGlobal, which the finally below does.
						IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(ret);
						try
						{
							uint ret2 = GetGlyphOutline(hdc,c,GGO_NATIVE,out gm,(uint)ret,ptr,ref mat2);
						
							#region Convert Polygon Path into PolyLine Path

							int res = (int)ret2;

							if(res > 0)
							{
								int polygonheadersize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(TTPOLYGONHEADER));
								int polygoncurvesize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(TTPOLYCURVEHEADER));
								int pointfxsize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(POINTFX));
								// The buffer is a sequence of contours. Each starts with a
								// TTPOLYGONHEADER whose cb counts the header and all its curve
								// records.
								for(int o = 0; o < ret; )
								{
									// this should always be a TTPOLYGONHEADER
									TTPOLYGONHEADER polygonheader = (TTPOLYGONHEADER)System.Runtime.InteropServices.Marshal.PtrToStructure(new IntPtr(ptr.ToInt64() + o),typeof(TTPOLYGONHEADER));
									int cx = polygonheader.pfxStart.x.value;
									int cy = polygonheader.pfxStart.y.value;
									pa = new Point3FArray();			// new polyline in arbitrary network color
									plist.Add(pa);
									pa.Add(new Point3F(cx * scale + xoffset,cy * scale + yoffset,0.0f));
									int lastx = cx;
									int lasty = cy;
									int outer = o + polygonheader.cb;	// size of header -> reach end of segment
									o+=polygonheadersize;		// skip header
									// Each curve record is a TTPOLYCURVEHEADER followed by cpfx
									// POINTFX values. o advances past both.
									while(o < outer)			// for all vectors in polygon
									{
										// this should always be a TTPOLYCURVEHEADER
										// The curve header is followed within the memory block by (header.cpfx * POINTFX) 
										TTPOLYCURVEHEADER header = (TTPOLYCURVEHEADER)System.Runtime.InteropServices.Marshal.PtrToStructure(new IntPtr(ptr.ToInt64() + o),typeof(TTPOLYCURVEHEADER));
										o += polygoncurvesize;
										POINTFX[] apoints = new POINTFX[header.cpfx];		// holds vectors in memory block
										for(int i = 0; i < header.cpfx; i++)
										{
											apoints[i] = (POINTFX)System.Runtime.InteropServices.Marshal.PtrToStructure(new IntPtr(ptr.ToInt64() + o),typeof(POINTFX));
											o += pointfxsize;
										}
										if(header.wType == TT_PRIM_LINE)	// PolyLine is basically a series of lines
										{
											for(int pc = 0; pc < header.cpfx; pc++)
											{
												short x = apoints[pc].x.value;
												short y = apoints[pc].y.value;
												pa.Add(new Point3F(x * scale + xoffset, y * scale + yoffset,0.0f));
												lastx = x;
												lasty = y;
											}
										}
										else	// QSPline is series of quadratic B-splines
										{
											// Only the integer part of each FIXED coordinate is
											// used.
											for(int pc = 0; pc < header.cpfx-1; pc++)	// don't iterate through last one, we need it to adjust last position
											{
												POINTFX point = apoints[pc];
												POINTFX point2 = apoints[pc+1];
												int x = point.x.value;
												int y = point.y.value;
												int cx2,cy2;

												// Per the True Type spec, each pair of points are inherantly connected with
												// an implied knot point, offset from the two actual points, unless it is the
												// start or end of the spline 
												if(pc < header.cpfx - 2)
												{
													cx2 = (short)((x + point2.x.value) / 2);
													cy2 = (short)((y + point2.y.value) / 2);
												}
												else
												{
													cx2 = point2.x.value;
													cy2 = point2.y.value;
												}
												float u = 0.0f;
												// Quadratic Bezier in power form: (P0 - 2P1 + P2)u²
												// + 2(P1 - P0)u + P0. CurveSteps 5 adds 6 points at
												// u = 0, 0.2, … 1; the one at u = 0 repeats the
												// previous end point.
												for(int it = 0; it <= CurveSteps; it++)	// tesselation steps
												{
													u = (float)it/CurveSteps ;
													pa.Add(new Point3F(xoffset + (((lastx - 2.0f*x + cx2) * u * u) + ((2.0f*x - 2*lastx) * u) + lastx)*scale,
														yoffset + (((lasty - 2*y + cy2) * u * u) + ((2.0f*y - 2*lasty) * u) + lasty)*scale,0.0f));
												}
												// The segment's end point becomes the start of the
												// next segment.
												lastx = cx2;
												lasty = cy2;
											}
										}
									}
									// Repeating the start point closes the contour for DrawLines
									// and hit testing.
									pa.Add(pa[0]);
								}
							}
							else
								throw new Exception("Could not retrieve glyph (GDI Error: 0x" + res.ToString("X") + ")");
							#endregion
						}
						finally
						{
							System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);	// free pointer to memoryblock
							// The device context must be released before the Graphics is disposed,
							// and the HFONT from ToHfont must be deleted by hand.
							g.ReleaseHdc(hdc);
							DeleteObject(hfont);
						}
					}
					finally
					{
						g.Dispose();
					}

					return CharWidth;
				}
				finally
				{
					im.Dispose();
				}
			}

			const uint GGO_NATIVE = 2;
			const uint TT_PRIM_LINE = 1;

			/// <summary>
			/// Returns the result of a user hit test on this object
			/// The tolerance is given in logical pixels (1 pixel is one unit along the x-axis of the viewing window, in device coordinates.
			/// </summary>
			/// <param name="p">A point in world coordinate space</param>
			/// <returns>True if the pointing device is within "tolerance" of some part of the object</returns>
			public override bool PointIntersect(Point2F p, GeometryView gv, float tolerance)
			{
				if (_points == null)
					_points = _RenderToPoints(5);
				if(_points == null)
					return false;
				foreach(Point3FArray pa in _points)
				{
					PointF[] pfa = pa.ToPointFArrayXY(gv.XFormMatrix);
					// p is compared against view-transformed segments, so tolerance is in device
					// units. The closing segment is included because each list ends with its first
					// point.
					for(int i=0; i < pfa.Length -1; i++)
					{
						Line2F l = new Line2F(pfa[i].X,pfa[i].Y,pfa[i+1].X,pfa[i+1].Y);
						if(l.DistanceToLine(p) <= tolerance)
							return true;
					}
				}
				return false;
			}

		/// <summary>
		/// Updates internal representation
		/// </summary>		
		public override void Update()
		{
			// Re-renders the cache so drawing, extents and hit tests reflect property changes.
			_points = this._RenderToPoints(5);
		}	

			/// <summary>
			/// Convert this primitive into an array of polylines (one for each letter of text)
			/// </summary>
			/// <returns></returns>
			public GOBPolyLine[] ToPolyLineArray(int CurveSteps)
			{
				ArrayList plist = this._RenderToPoints(CurveSteps);
				if (plist == null)
					return null;
				GOBPolyLine[] ret = new GOBPolyLine[plist.Count];
				int i = 0;
				foreach(Point3FArray pa in plist)
				{
					// The repeated closing point is dropped, because Closed = true closes the
					// polyline instead. This output is not cached in _points.
					GOBPolyLine pl = new GOBPolyLine(pa.Count-1);
					for(int j=0; j < pa.Count-1; j++)
						pl.Points[j] = new PolyLineItem(pa[j],0.0f);
					pl.Closed = true;
					ret[i++] = pl;
				}
				return ret;
			}

		}
	}
