/*
 * A validation error that also carries a taxpayer number, its type, an employee index and a
 * client-visibility flag. Its location and help URL are not taken from the base constructor, and
 * the URL is set afterwards.
 */
using System.Linq;

namespace Bratalin.Validator.Execution
{
	public class SupplementaryValidationError : ValidationError
	{
		public string Error { get; set; }
		public string ErrorData { get; set; }
		public string Tin { get; set; }
		public TinType TinType { get; set; }
		public int EmpIndex { get; set; }
		public bool HiddenInClient { get; set; }

		public SupplementaryValidationError(string error, string errordata, string message, string tin, int empIndex, bool hiddenFromClient, ErrorModeEnum mode, string url)
			: base(null, null, message, mode)
		{
			ErrorData = errordata;
			HiddenInClient = hiddenFromClient;
			EmpIndex = empIndex;
			Error = error;
			Tin = tin;

			// A number with exactly two hyphens, as in nnn-nn-nnnn, is classed as SSN. One hyphen
			// or none gives EIN.
			if (Tin.Count(x => x.Equals('-')) == 2)
			{
				TinType = TinType.SSN;
			}
			else
			{
				TinType = TinType.EIN;
			}

			HelpUrl = url;
		}
	}
}
