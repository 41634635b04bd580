/*
 * Supplies the interest form's column names to the shared supplemental validator and limits
 * checkable states to six codes, leaving row validation to the base class.
 */
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2017 {
    public class Ten99IntSupplementaryValidator : Ten99SupplementaryValidator {
        public override string Type => "int";

        public override string State => "INT1 State";

        public override string StateId => "INT1 StateID";

        public override bool HasSecondState => true;

        public override string StateWithholding => "INT1 State Withheld";

        protected override bool IsCheckableState(string state) {
            // The same six codes as the dividend validator; matching is exact and case-sensitive,
            // so null or lowercase input returns false.
            if (state == "LA" || state == "PA" || state == "VT" || state == "WI" || state == "MT" || state == "CT") {
                return true;
            }
            return false;
        }
    }
}
