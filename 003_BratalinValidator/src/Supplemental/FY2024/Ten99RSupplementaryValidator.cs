/*
 * Sets up the shared Ten99SupplementaryValidator for type "r" with a second state and state checks
 * only for WI and VT. Its ValidateRow runs the base row checks first, reuses the SSN they return
 * for error messages, then adds two amount comparisons.
 */
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;
using System;
using System.Xml;

namespace Bratalin.Validator.Supplemental.FY2024
{
    public class Ten99RSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type { get { return "r"; } }
        public override string State { get { return "R1 State"; } }
        public override string StateId { get { return "R StateID1"; } }
        public override bool HasSecondState { get { return true; } }
        public override string StateWithholding { get { return "R State Withheld1"; } }

        protected override bool IsCheckableState(string state)
        {
            return state == "WI" || state == "VT";
        }

        protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
        {
            var ssn = base.ValidateRow(row, header, ref ret);
			var name = row["RecptName1"]?.Value + ": " + ssn;
            // Gross Distribution must be at least Taxable Amount; the message names RecptName1 and
            // the SSN.
            CompareDecimals(row, "R Gross Distribution", "R Taxable Amount", ">=", ssn, false, ref ret, name + " has Gross Distribution that is less than the Taxable Amount. Box 1 must be equal to or greater than Box 2a.");
            // Taxable Amount must exceed Federal Withheld; unlike the check above, this one passes
            // true and no custom message.
            CompareDecimals(row, "R Taxable Amount", "R Federal Withheld", ">", ssn, true, ref ret, "");

            return ssn;
        }

    }
}
