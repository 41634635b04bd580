using System.Drawing;

namespace Bratalin.Forms.Rendering
{
	/// <summary>
	/// Base of the renderers whose items convert their rectangle plainly between form and device
	/// units (rectangles, text and fields; lines shift their top).
	/// </summary>
	public abstract class FormItemRendererRectBase : FormItemRendererBase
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
	}
}
