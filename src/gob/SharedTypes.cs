/*
 * Declares shared enums and small structs; FIXED nests inside POINTFX, which nests inside
 * TTPOLYGONHEADER, and MAT2 holds four FIXED values, all with sequential field layout so they can
 * be marshaled to and from native memory as one block.
 */
namespace gob {

	public enum TextAlignmentH : byte { left, center, right };
	public enum TextAlignmentV : byte { top, center, bottom };

	public enum RotationModes {ALT_Left, Left_Middle };
	/// <summary>
	/// Field order is part of the layout: fract comes before value, so swapping them would change
	/// which marshaled bytes land in each field.
	/// </summary>
	internal struct FIXED {
		public short fract;
		public short value;
	}

	internal struct POINTFX {
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
		public FIXED x;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
		public FIXED y;
	}

	internal struct TTPOLYGONHEADER {
		public int cb;
		public int  dwType;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
		public POINTFX pfxStart;
	}

	internal struct TTPOLYCURVEHEADER {
		public short wType;
		public short cpfx;
	}

	internal struct MAT2 { 
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
		public FIXED eM11; 
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
		public FIXED eM12; 
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
		public FIXED eM21; 
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
		public FIXED eM22; 
	} 

	
	public enum ScriptLanguages {
	   Unspecified,
	   Javascript,
	   VBScript ,GCode, Geometry, Excellon
	}

	/// <summary>
	/// Sequential layout makes the byte order blue, green, red, so reordering these fields changes
	/// which byte each colour reads.
	/// </summary>
	public struct PixelData {
		public byte blue;
		public byte green;
		public byte red;
	}
}
