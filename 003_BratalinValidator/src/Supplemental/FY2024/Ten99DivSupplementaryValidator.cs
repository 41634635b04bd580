/*
 * Sets up the shared Ten99SupplementaryValidator for type "div" with DIV1 column names and a
 * second state, limits state checks to WI and VT, and adds one dividend rule after the base row
 * checks.
 */
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;
using System;
using System.Xml;

namespace Bratalin.Validator.Supplemental.FY2024
{	public class Ten99DivSupplementaryValidator : Ten99SupplementaryValidator
	{
		public override string Type { get { return "div"; } }
		public override string State { get { return "DIV1 State"; } }
		public override string StateId { get { return "DIV1 StateID"; } }
		public override bool HasSecondState { get { return true; } }
		public override string StateWithholding { get { return "DIV1 State Withheld"; } }

		protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
		{
			var ssn = base.ValidateRow(row, header, ref ret);
			var name = row["RecptName1"]?.Value + ": " + ssn;
			// Requires Div Total Dividends to be at least Div Qualified Dividends; the message
			// names RecptName1 and the SSN returned by the base check.
			CompareDecimals(row, "Div Total Dividends", "Div Qualified Dividends", ">=", ssn, false, ref ret, name + " has Total Dividends that are less than the Qualified Dividends. Box 1a must be equal to or greater than Box 1b.");
			
			return ssn;
		}

		protected override bool IsCheckableState(string state)
		{
			return state == "WI" || state == "VT";
		}
	}
}
