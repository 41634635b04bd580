/*
 * Supplies the NEC form's column names to the shared supplemental validator and declares a second
 * state, but treats no state as checkable.
 */
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2017 {
    public class Ten99NecSupplementaryValidator : Ten99SupplementaryValidator {
        public override string Type => "nec";

        public override string State => "Nec1 State";

        public override string StateId => "Nec1 State ID";

        public override bool HasSecondState => true;

        public override string StateWithholding => "Nec1 State WH";

        /// <summary>
        /// Returns false for any input, including states listed by other validators.
        /// </summary>
        protected override bool IsCheckableState(string state) {
            return false;
        }
    }
}
