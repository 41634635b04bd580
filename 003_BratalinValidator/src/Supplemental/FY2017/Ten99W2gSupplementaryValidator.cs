/*
 * Supplies the W2G form's column names to the shared supplemental validator without a second
 * state, and accepts six state codes as checkable.
 */
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2017 {
    public class Ten99W2gSupplementaryValidator : Ten99SupplementaryValidator {
        public override string Type => "w2g";

        public override string State => "G State State";

        public override string StateId => "G StateID";

        public override bool HasSecondState => false;

        public override string StateWithholding => "G State Withheld";

        protected override bool IsCheckableState(string state) {
            // The same six codes as the dividend, interest and R lists, compared exactly and
            // case-sensitively.
            if (state == "LA" || state == "PA" || state == "VT" || state == "WI" || state == "MT" || state == "CT") {
                return true;
            }
            return false;
        }
    }
}
