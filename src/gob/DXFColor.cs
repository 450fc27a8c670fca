using System;
using System.Drawing;

namespace gob
{
	/// <summary>
	/// The AutoCAD Color Index (group code 62) and its RGB colours
	/// </summary>
	public class DXFColor
	{
		private static Color[] _palette;

		/// <summary>
		/// Index 1-9 are the named colours, 10-249 are 24 hues in steps of 15 degrees, each at five
		/// brightnesses in full and half saturation, and 250-255 are greys
		/// </summary>
		private static Color[] Palette
		{
			get
			{
				if (_palette != null) return _palette;
				Color[] p = new Color[256];
				p[0] = Color.Black;
				p[1] = Color.FromArgb(255, 0, 0);
				p[2] = Color.FromArgb(255, 255, 0);
				p[3] = Color.FromArgb(0, 255, 0);
				p[4] = Color.FromArgb(0, 255, 255);
				p[5] = Color.FromArgb(0, 0, 255);
				p[6] = Color.FromArgb(255, 0, 255);
				p[7] = Color.FromArgb(255, 255, 255);
				p[8] = Color.FromArgb(128, 128, 128);
				p[9] = Color.FromArgb(192, 192, 192);
				int[] values = { 255, 165, 127, 76, 38 };
				for (int i = 10; i < 250; i++)
				{
					double hue = ((i - 10) / 10) * 15.0;
					double v = values[((i - 10) % 10) / 2];
					double s = (i % 2 == 0) ? 1.0 : 0.5;
					p[i] = FromHsv(hue, s, v);
				}
				int[] greys = { 51, 91, 132, 173, 214, 255 };
				for (int i = 0; i < 6; i++)
					p[250 + i] = Color.FromArgb(greys[i], greys[i], greys[i]);
				_palette = p;
				return p;
			}
		}

		private static Color FromHsv(double hue, double s, double v)
		{
			double min = v * (1 - s);
			int sector = (int)(hue / 60.0);
			double f = (hue - sector * 60.0) / 60.0;
			int up = (int)(min + (v - min) * f), down = (int)(v - (v - min) * f), hi = (int)v, lo = (int)min;
			switch (sector)
			{
				case 0: return Color.FromArgb(hi, up, lo);
				case 1: return Color.FromArgb(down, hi, lo);
				case 2: return Color.FromArgb(lo, hi, up);
				case 3: return Color.FromArgb(lo, down, hi);
				case 4: return Color.FromArgb(up, lo, hi);
				default: return Color.FromArgb(hi, lo, down);
			}
		}

		/// <summary>
		/// The colour of an index; a negative index (a layer switched off) gives the same colour,
		/// and BYBLOCK (0), BYLAYER (256) or an unknown index give white
		/// </summary>
		public static Color GetColor(int index)
		{
			index = Math.Abs(index);
			if (index < 1 || index > 255) return Palette[7];
			return Palette[index];
		}

		/// <summary>
		/// The index whose colour is nearest to c
		/// </summary>
		public static int FindColor(Color c)
		{
			int best = 7;
			int bestdist = int.MaxValue;
			for (int i = 1; i < 256; i++)
			{
				Color p = Palette[i];
				int dr = p.R - c.R, dg = p.G - c.G, db = p.B - c.B;
				int dist = dr * dr + dg * dg + db * db;
				if (dist < bestdist)
				{
					bestdist = dist;
					best = i;
				}
			}
			return best;
		}
	}
}
