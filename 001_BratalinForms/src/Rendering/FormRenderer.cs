using System;

namespace Bratalin.Forms.Rendering
{
	/// <summary>
	/// Renders a whole form to the supplied DC.
	/// </summary>
	public class FormRenderer
	{
		#region Public Methods

		/// <summary>
		/// Draws every item of the form that is not hidden in the given visibility mode, at the
		/// origin and zoom (percent) given, each field with its static text.
		/// </summary>
		public static void Render(Form p_oForm, IntPtr p_hDC, int p_iOrigX, int p_iOrigY, int p_iZoom, EnumVisibilityMode p_iVisibility)
		{
			int iPPIX = p_oForm.PhysicalCharacteristics.PPIX;
			int iPPIY = p_oForm.PhysicalCharacteristics.PPIY;

			foreach (FormItemBase oItem in p_oForm.FormItems)
			{
				if (_isHidden(oItem, p_iVisibility)) continue;

				FormItem_Field oField = oItem as FormItem_Field;
				FormItemRenderer.Render(oItem, p_hDC, p_iOrigX, p_iOrigY, p_iZoom, iPPIX, iPPIY, oField != null ? oField.StaticText : "");
			}
		}

		#endregion

		#region Private Methods

		private static bool _isHidden(FormItemBase p_oItem, EnumVisibilityMode p_iVisibility)
		{
			switch (p_iVisibility)
			{
				case EnumVisibilityMode.EntryScreen:
					return p_oItem.HideOnEntryScreen;
				case EnumVisibilityMode.ClientPrintout:
					return p_oItem.HideOnClientPrintout;
				case EnumVisibilityMode.ServerPrintout:
					return p_oItem.HideOnServerPrintout;
			}
			return false;
		}

		#endregion
	}
}
