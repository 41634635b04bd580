using System;
using System.Drawing;
using Bratalin.Forms.Win32;

namespace Bratalin.Forms.Rendering
{
	/// <summary>
	/// Converts form units (pixels at the form's PPI) to device units and back, by the zoom in
	/// percent and the device's pixels per inch, which SetPPI takes from the last DC it was given.
	/// </summary>
	public class Scaling
	{
		#region Members

		private static int m_iPPIX = 96;
		private static int m_iPPIY = 96;

		#endregion

		#region Public Methods

		/// <summary>
		/// Keeps the pixels per inch of the given device for the conversions that follow.
		/// </summary>
		public static void SetPPI(IntPtr p_hDC)
		{
			m_iPPIX = GDI.GetDeviceCaps(p_hDC, GDI.LOGPIXELSX);
			m_iPPIY = GDI.GetDeviceCaps(p_hDC, GDI.LOGPIXELSY);
		}

		/// <summary>
		/// Converts a horizontal distance in form units to device units.
		/// </summary>
		public static int FormUnitsToDCUnitsX(int p_iFormUnits, int p_iZoom, int p_iFormPPIX)
		{
			return _scale(p_iFormUnits, m_iPPIX * p_iZoom, p_iFormPPIX * 100);
		}

		/// <summary>
		/// Converts a vertical distance in form units to device units.
		/// </summary>
		public static int FormUnitsToDCUnitsY(int p_iFormUnits, int p_iZoom, int p_iFormPPIY)
		{
			return _scale(p_iFormUnits, m_iPPIY * p_iZoom, p_iFormPPIY * 100);
		}

		/// <summary>
		/// Converts a rectangle in device units to form units, in place.
		/// </summary>
		public static void DCUnitsToFormUnits(ref Rectangle p_oRect, int p_iZoom, int p_iFormPPIX, int p_iFormPPIY)
		{
			p_oRect.X = _scale(p_oRect.X, p_iFormPPIX * 100, m_iPPIX * p_iZoom);
			p_oRect.Y = _scale(p_oRect.Y, p_iFormPPIY * 100, m_iPPIY * p_iZoom);
			p_oRect.Width = _scale(p_oRect.Width, p_iFormPPIX * 100, m_iPPIX * p_iZoom);
			p_oRect.Height = _scale(p_oRect.Height, p_iFormPPIY * 100, m_iPPIY * p_iZoom);
		}

		#endregion

		#region Private Methods

		private static int _scale(int p_iValue, int p_iMultiplier, int p_iDivisor)
		{
			return (int)Math.Round((double)p_iValue * p_iMultiplier / p_iDivisor, MidpointRounding.AwayFromZero);
		}

		#endregion
	}
}
