/*
 * Sets up the shared Ten99SupplementaryValidator for type "1098": the State, withholding and
 * RecptAddress column names, an empty StateId, no second state, and state checks only for WI, LA,
 * VT and MT.
 */
using System;

namespace Bratalin.Validator.Supplemental.FY2023
{
	/// <summary>
	/// State Validation
	/// </summary>
	public class Ten991098SupplementaryValidator : Ten99SupplementaryValidator
	{
		public override string Type { get { return "1098"; } }
		public override string State { get { return "1098 State"; } }
		public override string StateId { get { return ""; } }		
		public override bool HasSecondState { get { return false; } }
		public override string RecptAddressString { get { return "RecptAddress"; } }
		public override string StateWithholding { get { return "10981 State Withheld"; } }
		protected override bool IsCheckableState(string state)
		{
			return state == "WI" || state == "LA" || state == "VT" || state == "MT";
		}
	}
}
