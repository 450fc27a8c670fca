/*
 * Declares a glyph measurement record laid out for interop, with its origin point marshalled as an
 * embedded struct.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace gob
{
	internal struct GLYPHMETRICS
	{
		public Int32 gmBlackBoxX;
		public Int32 gmBlackBoxY;
		[MarshalAs(UnmanagedType.Struct)]
		public POINTFX gmptGlyphOrigin;
		public Int16 gmCellIncX;
		public Int16 gmCellIncY;
	}
}
