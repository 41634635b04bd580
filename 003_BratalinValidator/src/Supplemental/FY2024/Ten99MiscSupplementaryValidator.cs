/*
 * Sets up the shared Ten99SupplementaryValidator for type "misc": Misc1 state, State ID and
 * withholding column names, a second state, and state checks only for WI and VT.
 */
namespace Bratalin.Validator.Supplemental.FY2024
{
    public class Ten99MiscSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type { get { return "misc"; } }
        public override string State { get { return "Misc1 State"; } }
        public override string StateId { get { return "Misc1 State ID"; } }
        public override bool HasSecondState { get { return true; } }
        public override string StateWithholding { get { return "Misc1 State WH"; } }

        protected override bool IsCheckableState(string state)
        {
            return state == "WI" || state == "VT";
        }
    }
}
