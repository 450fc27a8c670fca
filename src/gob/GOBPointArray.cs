using System;

namespace gob
{
	/// <summary>
	/// Helpers for the point lists of the text-geometry format
	/// </summary>
	public class GOBPointArray
	{
		/// <summary>
		/// Reads "a,b,c" into three numbers; false when the text is not three numbers
		/// </summary>
		public static bool ParsePoint3(string s, ref float a, ref float b, ref float c)
		{
			string[] parts = s.Split(',');
			float x, y, z;
			System.Globalization.NumberStyles n = System.Globalization.NumberStyles.Float;
			System.Globalization.CultureInfo ic = System.Globalization.CultureInfo.InvariantCulture;
			if (parts.Length != 3 || !float.TryParse(parts[0], n, ic, out x) || !float.TryParse(parts[1], n, ic, out y)
				|| !float.TryParse(parts[2], n, ic, out z))
				return false;
			a = x;
			b = y;
			c = z;
			return true;
		}
	}
}
