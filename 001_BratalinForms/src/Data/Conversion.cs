using System.Globalization;

namespace Bratalin.Data
{
	/// <summary>
	/// Turns the text columns of the form and history files into numbers. Numbers are read with
	/// the invariant culture (a dot for decimals, no group separators: "8,5" gives 0); empty or
	/// unreadable text gives 0.
	/// </summary>
	public static class Conversion
	{
		#region Public Methods

		public static int ToInt(string p_sValue)
		{
			int iValue;

			if(int.TryParse(p_sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue))
				return iValue;

			return 0;
		}

		public static double ToDouble(string p_sValue)
		{
			double nValue;

			if(double.TryParse(p_sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out nValue))
				return nValue;

			return 0;
		}

		#endregion
	}
}
