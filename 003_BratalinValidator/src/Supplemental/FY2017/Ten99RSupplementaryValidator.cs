/*
 * Adapts the shared supplemental validator to R forms with column names and six checkable states,
 * and extends row validation with two box comparisons. Both comparisons run after the base row
 * validation and use the string it returns.
 */
using System.Xml;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2017 {
    public class Ten99RSupplementaryValidator : Ten99SupplementaryValidator {
        public override string Type => "r";

        public override string State => "R1 State";

        public override string StateId => "R StateID1";

        public override bool HasSecondState => true;

        public override string StateWithholding => "R State Withheld1";

        protected override bool IsCheckableState(string state) {
            if (state == "LA" || state == "PA" || state == "VT" || state == "WI" || state == "MT" || state == "CT") {
                return true;
            }
            return false;
        }

        protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret) {
            // The base runs first, so its results land in ret before the comparisons below add
            // theirs.
            string rin = base.ValidateRow(row, header, ref ret);

            // A null RecptName1 cell concatenates as empty, so the message still starts with ": "
            // and the base result.
            string errorMessage = row["RecptName1"]?.Value + ": " + rin;
            
            // Compares Gross Distribution against Taxable Amount with ">=", paired with a message
            // for a gross amount below the taxable amount.
            CompareDecimals(row, "R Gross Distribution", "R Taxable Amount", ">=", rin, false, ref ret, errorMessage + " has Gross Distribution that is less than the Taxable Amount. Box 1 must be equal to or greater than Box 2a.");
            // Uses a strict ">" between Taxable Amount and Federal Withheld and passes true with
            // an empty message, unlike the call above.
            CompareDecimals(row, "R Taxable Amount", "R Federal Withheld", ">", rin, true, ref ret, "");
            return rin;
        }
    }
}
