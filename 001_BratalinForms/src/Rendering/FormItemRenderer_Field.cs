using System;
using System.Drawing;

namespace Bratalin.Forms.Rendering
{
	/// <summary>
	/// Draws a field item: the text it is handed, within its rectangle, in its font and
	/// justification.
	/// </summary>
	public class FormItemRenderer_Field : FormItemRendererBase
	{
		#region Conversion

		public override Rectangle FormUnitsToDCUnits(Rectangle p_oFormRect,
													int p_iOrigX,
													int p_iOrigY,
													int p_iZoom,
													int p_iFormPPIX,
													int p_iFormPPIY)
		{
			var oDCRect = p_oFormRect;
			oDCRect.X = p_iOrigX + Scaling.FormUnitsToDCUnitsX(p_oFormRect.Left, p_iZoom, p_iFormPPIX);
			oDCRect.Y = p_iOrigY + Scaling.FormUnitsToDCUnitsY(p_oFormRect.Top, p_iZoom, p_iFormPPIY);
			oDCRect.Width = Scaling.FormUnitsToDCUnitsX(p_oFormRect.Width, p_iZoom, p_iFormPPIX);
			oDCRect.Height = Scaling.FormUnitsToDCUnitsY(p_oFormRect.Height, p_iZoom, p_iFormPPIY);
			return oDCRect;
		}

		public override Rectangle DCUnitsToFormUnits(Rectangle p_oDCRect,
													int p_iOrigX,
													int p_iOrigY,
													int p_iZoom,
													int p_iFormPPIX,
													int p_iFormPPIY)
		{
			var oRect = p_oDCRect;
			oRect.Y -= p_iOrigY;
			oRect.X -= p_iOrigX;
			Scaling.DCUnitsToFormUnits(ref oRect, p_iZoom, p_iFormPPIX, p_iFormPPIY);
			return oRect;
		}

		#endregion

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
			if (String.IsNullOrEmpty(p_sText)) return;

			var oField = (FormItem_Field)p_oItem;
			var oDCRect = FormUnitsToDCUnits(oField.Rectangle,
											p_iOrigX,
											p_iOrigY,
											p_iZoom,
											p_iFormPPIX,
											p_iFormPPIY);
			FormItemRenderer_Text.DrawText(p_hDC, oDCRect, p_sText, oField.FontName, oField.FontSize, oField.FontBold,
										oField.FontItalic, oField.FontUnderline, oField.Justification, false, p_iZoom);
		}

		#endregion
	}
}
