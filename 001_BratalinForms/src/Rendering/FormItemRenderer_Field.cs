using System;
using System.Drawing;

namespace Bratalin.Forms.Rendering
{
	/// <summary>
	/// Draws a field item: the text it is handed, within its rectangle, in its font and
	/// justification.
	/// </summary>
	public class FormItemRenderer_Field : FormItemRendererRectBase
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
