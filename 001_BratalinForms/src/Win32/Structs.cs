using System.Runtime.InteropServices;

namespace Bratalin.Forms.Win32
{
	/// <summary>
	/// A rectangle by its edges, in device units.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
	}

	/// <summary>
	/// A point; in LOGPEN only x, the pen width, counts.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct POINT
	{
		public int x;
		public int y;
	}

	/// <summary>
	/// Style, width and colour (a COLORREF, 0x00BBGGRR) of a pen for CreatePenIndirect.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct LOGPEN
	{
		public int lopnStyle;
		public POINT lopnWidth;
		public int lopnColor;
	}

	/// <summary>
	/// Pen styles.
	/// </summary>
	public enum PENSTYLE
	{
		PS_SOLID = 0,
		PS_DASH = 1,
		PS_DOT = 2
	}
}
