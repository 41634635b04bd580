using System;
using System.Drawing;
using Bratalin.Forms.Win32;

namespace Bratalin.Forms.Rendering
{
	/// <summary>
	/// Draws a rectangle item: its outline with its line type and width, filled by its fill
	/// pattern.
	/// </summary>
	public class FormItemRenderer_Rectangle : FormItemRendererRectBase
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
			var oRectangle = (FormItem_Rectangle)p_oItem;
			var hPen = _createRectanglePen(oRectangle, p_iZoom, p_iFormPPIX);
			// No fill leaves the inside as it is; any other pattern shades it grey.
			var hBrush = (oRectangle.FillPattern == EnumRectFillPattern.None)
				? GDI.GetStockObject(GDI.NULL_BRUSH)
				: GDI.CreateSolidBrush(0xC0C0C0);
			var hOldPen = GDI.SelectObject(p_hDC, hPen);
			var hOldBrush = GDI.SelectObject(p_hDC, hBrush);
			var oDCRect = FormUnitsToDCUnits(oRectangle.Rectangle,
											p_iOrigX,
											p_iOrigY,
											p_iZoom,
											p_iFormPPIX,
											p_iFormPPIY);
			GDI.Rectangle(p_hDC, oDCRect.Left, oDCRect.Top, oDCRect.Right, oDCRect.Bottom);
			GDI.SelectObject(p_hDC, hOldBrush);
			GDI.SelectObject(p_hDC, hOldPen);
			GDI.DeleteObject(hBrush);
			GDI.DeleteObject(hPen);
		}

		private static IntPtr _createRectanglePen(FormItem_Rectangle p_oRectangle, int p_iZoom, int p_iFormPPIX)
		{
			// Any other line type keeps the zeroed pen: solid and one pixel wide.
			LOGPEN oPen = default;
			switch (p_oRectangle.LineType)
			{
				case EnumRectLineType.Normal:
					oPen.lopnStyle = (int)PENSTYLE.PS_SOLID;
					oPen.lopnWidth.x = Scaling.FormUnitsToDCUnitsX(p_oRectangle.LineWidth, p_iZoom, p_iFormPPIX);
					break;
			}

			oPen.lopnColor = 0;
			return GDI.CreatePenIndirect(out oPen);
		}

		#endregion
	}
}
