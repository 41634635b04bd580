using System;
using System.Drawing;
using Bratalin.Forms.Win32;

namespace Bratalin.Forms.Rendering
{
	/// <summary>
	/// Draws a text item: its text in its font, size and style, justified within its rectangle
	/// (cut at its maximum width), white on black when inverted.
	/// </summary>
	public class FormItemRenderer_Text : FormItemRendererRectBase
	{
		#region Render

		public override void Render(FormItemBase p_oItem,
									IntPtr p_hDC,
									int p_iOrigX,
									int p_iOrigY,
									int p_iZoom,
									int p_iFormPPIX,
									int p_iFormPPIY,
									string p_sText)
		{
			var oText = (FormItem_Text)p_oItem;
			var oDCRect = FormUnitsToDCUnits(oText.Rectangle,
											p_iOrigX,
											p_iOrigY,
											p_iZoom,
											p_iFormPPIX,
											p_iFormPPIY);
			if (oText.MaxWidth > 0)
				oDCRect.Width = Math.Min(oDCRect.Width, Scaling.FormUnitsToDCUnitsX(oText.MaxWidth, p_iZoom, p_iFormPPIX));

			DrawText(p_hDC, oDCRect, oText.Text, oText.FontName, oText.FontSize, oText.FontBold, oText.FontItalic,
					oText.FontUnderline, oText.Justification, oText.Inverted, p_iZoom);
		}

		/// <summary>
		/// Draws one line of text from the top of the given device rectangle, cut at its edges: at
		/// its left edge, centre or right edge by the justification, in the named font with its
		/// size in points, black on the page or, inverted, white on a black rectangle.
		/// </summary>
		internal static void DrawText(IntPtr p_hDC, Rectangle p_oDCRect, string p_sText, string p_sFontName, int p_iFontSize,
									bool p_bBold, bool p_bItalic, bool p_bUnderline, EnumJustification p_iJustification,
									bool p_bInverted, int p_iZoom)
		{
			// A point is a form unit at 72 PPI.
			var hFont = GDI.CreateFont(-Scaling.FormUnitsToDCUnitsY(p_iFontSize, p_iZoom, 72), 0, 0, 0,
									p_bBold ? GDI.FW_BOLD : GDI.FW_NORMAL, p_bItalic ? 1u : 0u, p_bUnderline ? 1u : 0u,
									0, 1, 0, 0, 0, 0, p_sFontName);
			var hOldFont = GDI.SelectObject(p_hDC, hFont);

			uint iAlign;
			int iX;
			switch (p_iJustification)
			{
				case EnumJustification.Center:
					iAlign = GDI.TA_CENTER;
					iX = (p_oDCRect.Left + p_oDCRect.Right) / 2;
					break;
				case EnumJustification.Right:
					iAlign = GDI.TA_RIGHT;
					iX = p_oDCRect.Right;
					break;
				default:
					iAlign = GDI.TA_LEFT;
					iX = p_oDCRect.Left;
					break;
			}

			var iOldAlign = GDI.SetTextAlign(p_hDC, iAlign);
			var iOldMode = GDI.SetBkMode(p_hDC, GDI.TRANSPARENT);
			var iOldColor = GDI.SetTextColor(p_hDC, p_bInverted ? 0xFFFFFF : 0);
			var iOldBkColor = GDI.SetBkColor(p_hDC, 0);
			var oRect = new RECT { Left = p_oDCRect.Left, Top = p_oDCRect.Top, Right = p_oDCRect.Right, Bottom = p_oDCRect.Bottom };
			GDI.ExtTextOut(p_hDC, iX, p_oDCRect.Top, GDI.ETO_CLIPPED | (p_bInverted ? GDI.ETO_OPAQUE : 0), ref oRect,
						p_sText, (uint)p_sText.Length, IntPtr.Zero);

			GDI.SetBkColor(p_hDC, iOldBkColor);
			GDI.SetTextColor(p_hDC, iOldColor);
			GDI.SetBkMode(p_hDC, iOldMode);
			GDI.SetTextAlign(p_hDC, iOldAlign);
			GDI.SelectObject(p_hDC, hOldFont);
			GDI.DeleteObject(hFont);
		}

		#endregion
	}
}
