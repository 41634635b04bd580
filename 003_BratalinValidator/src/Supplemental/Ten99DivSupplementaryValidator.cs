/*
 * Gives the shared 1099 supplementary checks the DIV field names, including a second state. It
 * adds one rule after the base row validation: Total Dividends must not be less than Qualified
 * Dividends.
 */
using System.Xml;
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.Supplemental
{
	public class Ten99DivSupplementaryValidator : Ten99SupplementaryValidator
	{
		public override string Type
		{
			get { return "div"; }
		}

		public override string State
		{
			get { return "DIV1 State"; }
		}

		public override string StateId
		{
			get { return "DIV1 StateID"; }
		}

		public override bool HasSecondState
		{
			get { return true; }
		}

		public override string StateWithholding
		{
			get { return "DIV1 State Withheld"; }
		}

		public override string RecptAddressString
		{
			get { return "RecptAddress"; }
		}

		protected override string ValidateRow(TransportProviders.FormRow row, XmlDocument header,
		                                      ref ExecutionResult ret)
		{
			// The base checks run first, and the rin they return labels this row's messages.
			string rin = base.ValidateRow(row, header, ref ret);
			string name = row["RecptName1"].Value;
			string checkId = name + ": " + rin;

			// For example, Total 100 against Qualified 120 fails ">=", and the message names Box
			// 1a and Box 1b.
			CompareDecimals(row, "Div Total Dividends", "Div Qualified Dividends", ">=", rin, false,
			                ref ret, checkId +
			                         " has Total Dividends that are less than the Qualified Dividends. Box 1a must be equal to or greater than Box 1b.");

			return rin;
		}
	}
}
