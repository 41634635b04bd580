using System;
using System.Runtime.InteropServices;

namespace Bratalin.Forms.Win32
{
	/// <summary>
	/// The gdi32 calls the renderers make, with the constants they pass. Under Mono,
	/// Bratalin.Forms.dll.config maps gdi32.dll to the stand-in built from stubs/gdi32.
	/// </summary>
	public class GDI
	{
		#region Constants

		/// <summary>GetDeviceCaps: pixels per inch across and down.</summary>
		public const int LOGPIXELSX = 88;
		public const int LOGPIXELSY = 90;

		/// <summary>GetStockObject: the brush that fills nothing.</summary>
		public const int NULL_BRUSH = 5;

		/// <summary>SetTextAlign: x is the text's left edge, centre or right edge.</summary>
		public const uint TA_LEFT = 0;
		public const uint TA_RIGHT = 2;
		public const uint TA_CENTER = 6;

		/// <summary>SetBkMode: text leaves the background as it is.</summary>
		public const int TRANSPARENT = 1;

		/// <summary>ExtTextOut: fill the rectangle with the background colour; clip to it.</summary>
		public const uint ETO_OPAQUE = 2;
		public const uint ETO_CLIPPED = 4;

		/// <summary>CreateFont weights.</summary>
		public const int FW_NORMAL = 400;
		public const int FW_BOLD = 700;

		#endregion

		#region Device

		[DllImport("gdi32.dll")]
		public static extern int GetDeviceCaps(IntPtr p_hDC, int p_iIndex);

		[DllImport("gdi32.dll")]
		public static extern int GetClipBox(IntPtr p_hDC, out RECT p_oRect);

		#endregion

		#region Objects

		[DllImport("gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr p_hDC, IntPtr p_hObject);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr p_hObject);

		[DllImport("gdi32.dll")]
		public static extern IntPtr GetStockObject(int p_iObject);

		/// <summary>
		/// The filled LOGPEN is passed in: a blittable struct is pinned, whichever way it is passed.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreatePenIndirect(out LOGPEN p_oLogPen);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateSolidBrush(int p_iColor);

		[DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr CreateFont(int p_iHeight, int p_iWidth, int p_iEscapement, int p_iOrientation, int p_iWeight,
			uint p_iItalic, uint p_iUnderline, uint p_iStrikeOut, uint p_iCharSet, uint p_iOutPrecision, uint p_iClipPrecision,
			uint p_iQuality, uint p_iPitchAndFamily, string p_sFaceName);

		#endregion

		#region Drawing

		[DllImport("gdi32.dll")]
		public static extern bool MoveToEx(IntPtr p_hDC, int p_iX, int p_iY, IntPtr p_pPoint);

		[DllImport("gdi32.dll")]
		public static extern bool LineTo(IntPtr p_hDC, int p_iX, int p_iY);

		[DllImport("gdi32.dll")]
		public static extern bool Rectangle(IntPtr p_hDC, int p_iLeft, int p_iTop, int p_iRight, int p_iBottom);

		[DllImport("gdi32.dll")]
		public static extern uint SetTextAlign(IntPtr p_hDC, uint p_iAlign);

		[DllImport("gdi32.dll")]
		public static extern int SetTextColor(IntPtr p_hDC, int p_iColor);

		[DllImport("gdi32.dll")]
		public static extern int SetBkColor(IntPtr p_hDC, int p_iColor);

		[DllImport("gdi32.dll")]
		public static extern int SetBkMode(IntPtr p_hDC, int p_iMode);

		[DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
		public static extern bool ExtTextOut(IntPtr p_hDC, int p_iX, int p_iY, uint p_iOptions, ref RECT p_oRect,
			string p_sText, uint p_iCount, IntPtr p_pDx);

		#endregion
	}
}
