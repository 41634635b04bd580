/*
 * Sets up the shared Ten99SupplementaryValidator for type "nec": NEC1 state, State ID and
 * withholding column names, a second state, and state checks only for WI and VT.
 */
namespace Bratalin.Validator.Supplemental.FY2024
{
    public class Ten99NecSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type { get { return "nec"; } }
        public override string State { get { return "NEC1 State"; } }
        public override string StateId { get { return "NEC1 State ID"; } }
        public override bool HasSecondState { get { return true; } }
        public override string StateWithholding { get { return "NEC1 State WH"; } }

        protected override bool IsCheckableState(string state)
        {
            return state == "WI" || state == "VT";
        }
    }
}
