/*
 * Supplies the miscellaneous form's column names to the shared supplemental validator, declares a
 * second state, and limits checkable states to five codes.
 */
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2017 {
    public class Ten99MiscSupplementaryValidator : Ten99SupplementaryValidator {
        public override string Type => "misc";

        public override string State => "Misc1 State";

        public override string StateId => "Misc1 State ID";

        public override bool HasSecondState => true;

        public override string StateWithholding => "Misc1 State WH";

        protected override bool IsCheckableState(string state) {
            // Unlike the dividend, interest, R and W2g lists, CT is absent here, so a CT state
            // returns false.
            if (state == "LA" || state == "PA" || state == "VT" || state == "WI" || state == "MT") {
                return true;
            }
            return false;
        }
    }
}
