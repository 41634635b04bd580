/*
 * Configures the shared supplemental checks for the S form with its own column names, an empty
 * state ID, no second state and no checkable states.
 */
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2017 {
    public class Ten99SSupplementaryValidator : Ten99SupplementaryValidator {
        public override string Type => "s";

        public override string State => "1099S State";

        public override string StateId => "";
        
        public override bool HasSecondState => false;

        /// <summary>
        /// Unlike the 1098 override, this column name carries a trailing 1.
        /// </summary>
        public override string RecptAddressString => "RecptAddress1";

        public override string StateWithholding => "S1 State Withheld";

        protected override bool IsCheckableState(string state) {
            // Returns false for all inputs.
            return false;
        }
    }
}
