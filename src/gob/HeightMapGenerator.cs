using System;
using System.Drawing;
using Geom;

namespace gob
{
	/// <summary>
	/// Given an image this class automatically generates the vectors 
	/// for creating a 3D toolpath that produces a 3D version image
	/// </summary>
	public class HeightMapGenerator
	{
		protected bool _Invert = false;
		[System.ComponentModel.Description("If true then darker colours are higher, otherwise lighter colours are higher.")]
		public bool Invert { get { return _Invert; } set { _Invert = value; } }

		protected int _PreviousId = -1;
		protected bool _ClearPrevious = true;
		[System.ComponentModel.Description("Removes previously generated heightmap before next generation.")]
		public bool ClearPrevious { get { return _ClearPrevious; } set { _ClearPrevious = value; } }

		// lowest Z value to be generated
		protected float _Zmin = 0.0F;
		[System.ComponentModel.Description("This is the deepest Z depth.")]
		public float Zmin { get { return _Zmin; } set { _Zmin = value; } }

		// higest Z value to be generated
		protected float _Zmax = 20.0F;
		[System.ComponentModel.Description("This is the highest Z depth.")]
		public float Zmax { get { return _Zmax; } set { _Zmax = value; } }

		// the width in drawing units for the output, if 0 then use bitmap width
		protected float _XSize = 200.0F;
		[System.ComponentModel.Description("Width of the heightmap in drawing units.  If 0 then uses bitmap pixel width.")]
		public float XSize { get { return _XSize; } set { _XSize = value; } }

		// the height in drawing units for the output, if 0 then use bitmap height
		protected float _YSize = 0.0F;
		[System.ComponentModel.Description("(Y) Height of the heightmap in drawing units.  If 0 then uses bitmap pixel height.")]
		public float YSize { get { return _YSize; } set { _YSize = value; } }

		// How much to jump in the X direction for each sample
		protected float _XStep = 0.0F;
		[System.ComponentModel.Description("Sample point X increment (in drawing units)")]
		public float XStep { get { return _XStep; } set { _XStep = value; } }

		// How much to jump in the Y direction for each sample
		protected float _YStep = 0.0F;
		[System.ComponentModel.Description("Sample point Y increment (in drawing units)")]
		public float YStep { get { return _YStep; } set { _YStep = value; } }

		// The GOBFile that toolpaths are being generated for
		protected GOBFile _gobfile;
		[System.ComponentModel.Browsable(false)]
		[System.Xml.Serialization.XmlIgnore]
		public GOBFile GOBFile { get { return _gobfile; } set { _gobfile = value;} }

		// heightmap bitmap
		protected Bitmap _bmp;
		[System.ComponentModel.Browsable(false)]
		[System.Xml.Serialization.XmlIgnore]
		public Bitmap Bitmap { get { return _bmp; } set { _bmp = value;} }

		public HeightMapGenerator()
		{
		}

		/// <summary>
		/// _PreviousId is only reset when the primitive is still found. Values of 0 or less mean
		/// there is nothing to remove.
		/// </summary>
		protected void _RemovePrevious()
		{
			if( _PreviousId > 0 )
			{
				GOBPrimitive prim = GOBFile.FindPrimitive( _PreviousId );
				if( prim != null )
				{
					GOBFile.RemovePrimitive( prim );
					_PreviousId = -1;
				}
			}
		}

		// Generate a heightmap polyline and add it to the currently selected layer
		public void Generate()
		{
			float MaxBrightness = 0.0F;
			float MinBrightness = 0.0F;
			float Brightness = 0.0F;
			float XSz = XSize;
			float YSz = YSize;
			float XStp = XStep;
			float YStp = YStep;

			if( ClearPrevious )
				_RemovePrevious();

			// When both sizes are zero, pixel sizes are used. When one is zero, the aspect ratio
			// is kept: a 400x200 bitmap with XSize 200 gives YSize 100.
			if( YSz == 0 && XSz == 0 )
			{
				YSz = _bmp.Height;
				XSz = _bmp.Width;
			}
			else if( YSz == 0 )
			{
				YSz = ((float)_bmp.Height / (float)_bmp.Width) * XSz;
			}
			else if( XSz == 0 )
			{
				XSz = ((float)_bmp.Width / (float)_bmp.Height) * YSz;
			}

			int xstep;
			// The default step samples about 200 points along the shorter side, with a minimum of
			// 1 pixel. For a 1000x600 bitmap this is min(3, 5) = 3.
			if( XStp == 0 )
				xstep = Math.Max( Math.Min( _bmp.Height/200, _bmp.Width/200 ), 1 );
			else
				xstep = Math.Max( (int)((float)_bmp.Width * XStp / XSz), 1 );

			int ystep;
			if( YStp == 0 )
				ystep = Math.Max( Math.Min( _bmp.Height/200, _bmp.Width/200 ), 1 );
			else
				ystep = Math.Max( (int)((float)_bmp.Height * YStp / YSz), 1 );

			int i = 0;
			Color c;
			// The first pass scans the same sample grid as the output to find the brightness range
			// used to scale Z.
			for (int y = 0; y < _bmp.Height; y += ystep)
			{
				i = 0;
				while (i < _bmp.Width)
				{
					c = _bmp.GetPixel(i, y);
					Brightness = c.GetBrightness();
					MaxBrightness = Math.Max(Brightness, MaxBrightness);
					MinBrightness = Math.Min(Brightness, MinBrightness);
					i += xstep;
				}
			}

			MaxBrightness = MaxBrightness - MinBrightness;
			// an all-black image has no range: every point lies at Zmin
			if (MaxBrightness == 0)
				MaxBrightness = 1;

			float imgX, imgY, imgZ;
			// Even rows run left to right and odd rows right to left, so the whole map is one
			// continuous polyline with no return moves.
			int row = 0;
			i = _bmp.Width;

			Point3FArray Points = new Point3FArray();

			for (int y = 0; y < _bmp.Height; y += ystep)
			{
				imgY = ((float)y / (float)_bmp.Height) * YSz;

				if( row % 2 == 0 )
				{
					i = 0; // jump back backup to first point in row
					while (i < _bmp.Width)
					{
						imgX = ((float)i / (float)_bmp.Width) * XSz;

						c = _bmp.GetPixel(i, y);
						Brightness = c.GetBrightness();
						// Example: Zmin 0, Zmax 20 and brightness 0.25 of the maximum give Z 5, or
						// 15 when Invert is set.
						imgZ = Zmin +((Brightness / MaxBrightness) * (Zmax-Zmin));

						if( Invert )
						{
							imgZ = Zmax + Zmin - imgZ;
						}
						
						// Y is flipped because bitmap row 0 is the top, so it lands at YSz.
						Points.Add( new Point3F(imgX, YSz-imgY, imgZ) );
						
						i += xstep;
					}
				}
				else
				{
					// After a forward row, i is past the last sample. For width 10 and step 3,
					// samples are 0,3,6,9, i ends at 12 and steps back to 9.
					i -= xstep; // jump back one step so we don't lose last point of previous row
					while (i >= 0)
					{
						imgX = ((float)i / (float)_bmp.Width) * XSz;

						c = _bmp.GetPixel(i, y);
						Brightness = c.GetBrightness();
						imgZ = Zmin +((Brightness / MaxBrightness) * (Zmax-Zmin));

						if( Invert )
						{
							imgZ = Zmax + Zmin - imgZ;
						}
						
						Points.Add( new Point3F(imgX, YSz-imgY, imgZ ) );
						
						i -= xstep;
					}
				}

				row++;
			}
			GOBPrimitive prim = new GOBLine( Points );
			// Storing the ID lets the next run with ClearPrevious remove this line.
			GOBFile.ActiveLayer.Primitives.Add( prim );
			_PreviousId = prim.ID;
		}
	}
}
