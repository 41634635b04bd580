/*
 * Adapts the shared supplemental validator to dividend forms by supplying column names and a
 * six-code checkable state list, then adds one box comparison to each row. The comparison runs
 * after the base row validation and reuses the string it returns.
 */
using System.Xml;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2017 {
    public class Ten99DivSupplementaryValidator : Ten99SupplementaryValidator {
        public override string Type => "div";

        public override string State => "DIV1 State";

        public override string StateId => "DIV1 StateID";

        public override bool HasSecondState => true;

        public override string StateWithholding => "DIV1 State Withheld";

        protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret) {
            // Calling the base first runs its checks into the same ret and yields the string used
            // in the message and as this method's return value.
            string rin = base.ValidateRow(row, header, ref ret);

            // A missing RecptName1 cell gives null, which concatenates as empty text, so name
            // "Ann" with base result "123" produces "Ann: 123".
            string errorMessage = row["RecptName1"]?.Value + ": " + rin;

            // Passes Total then Qualified Dividends with ">=", paired with a message for the case
            // where the total is below the qualified amount.
            CompareDecimals(row, "Div Total Dividends", "Div Qualified Dividends", ">=", rin, false, ref ret, errorMessage + " has Total Dividends that are less than the Qualified Dividends. Box 1a must be equal to or greater than Box 1b.");
            return rin;
        }

        protected override bool IsCheckableState(string state) {
            // Exact, case-sensitive matching, so "la" or a null state returns false.
            if (state == "LA" || state == "PA" || state == "VT" || state == "WI" || state == "MT" || state == "CT") {
                return true;
            }
            return false;
        }
    }
}
