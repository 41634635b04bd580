/*
 * Configures the shared supplemental checks for the 1098 form by naming its columns, with an empty
 * state ID, no second state and no checkable states.
 */
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2017 {
    public class Ten991098SupplementaryValidator : Ten99SupplementaryValidator {
        public override string Type => "1098";

        public override string State => "1098 State";

        public override string StateId => "";

        public override bool HasSecondState => false;

        /// <summary>
        /// Overrides the recipient address column name; among these validators only this one and
        /// the S validator do so.
        /// </summary>
        public override string RecptAddressString => "RecptAddress";

        public override string StateWithholding => "10981 State Withheld";

        /// <summary>
        /// Returns false for every input, so no state value counts as checkable for this form.
        /// </summary>
        protected override bool IsCheckableState(string state) {
            return false;
        }
    }
}
