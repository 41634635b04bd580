/*
 * Supplies the patronage form's column names to the shared supplemental validator with no second
 * state, and accepts seven state codes as checkable.
 */
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2017 {
    public class Ten99PATRSupplementaryValidator : Ten99SupplementaryValidator {
        public override string Type => "patr";

        public override string State => "PATR D State";

        public override string StateId => "PATR StateID";

        public override bool HasSecondState => false;

        public override string StateWithholding => "PATR State Withheld";

        protected override bool IsCheckableState(string state) {
            // This list adds NC and OR to the usual set and leaves out CT; matching is exact and
            // case-sensitive.
            if (state == "NC" || state == "WI" || state == "MT" || state == "LA" || state == "VT" || state == "OR" || state == "PA") {
                return true;
            }
            return false;
        }
    }
}
