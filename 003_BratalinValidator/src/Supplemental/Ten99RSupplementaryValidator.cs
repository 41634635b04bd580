/*
 * Gives the shared 1099 supplementary checks the R field names and a second state. After the base
 * row validation it adds two comparisons: Gross Distribution against Taxable Amount, and Taxable
 * Amount against Federal Withheld.
 */
using System.Xml;
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.Supplemental
{
	public class Ten99RSupplementaryValidator : Ten99SupplementaryValidator
	{
		public override string Type
		{
			get { return "r"; }
		}

		public override string State
		{
			get { return "R1 State"; }
		}

		public override string StateId
		{
			get { return "R StateID1"; }
		}

		public override bool HasSecondState
		{
			get { return true; }
		}

		public override string StateWithholding
		{
			get { return "R State Withheld1"; }
		}

		protected override string ValidateRow(TransportProviders.FormRow row, XmlDocument header,
		                                      ref ExecutionResult ret)
		{
			// The base validation must run first, because its returned rin is used to build
			// checkId.
			string rin = base.ValidateRow(row, header, ref ret);
			string name = row["RecptName1"].Value;
			string checkId = name + ": " + rin;

			// For example, Gross 500 with Taxable 600 fails ">=" and reports that Box 1 is below
			// Box 2a.
			CompareDecimals(row, "R Gross Distribution", "R Taxable Amount", ">=", rin, false,
			                ref ret, checkId +
			                         " has Gross Distribution that is less than the Taxable Amount. Box 1 must be equal to or greater than Box 2a.");
			// This check uses strict ">" with true and an empty message, unlike the first check's
			// false and checkId text.
			CompareDecimals(row, "R Taxable Amount", "R Federal Withheld", ">", rin, true,
			                ref ret, "");

			return rin;
		}
	}
}
