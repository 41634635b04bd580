/*
 * Sets up the shared Ten99SupplementaryValidator for type "patr": PATR state, StateID and
 * withholding column names, no second state, and state checks only for WI and VT.
 */
namespace Bratalin.Validator.Supplemental.FY2024
{
    public class Ten99PATRSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type { get { return "patr"; } }
        public override string State { get { return "PATR D State"; } }
        public override string StateId { get { return "PATR StateID"; } }
        public override bool HasSecondState { get { return false; } }
        public override string StateWithholding { get { return "PATR State Withheld"; } }

        protected override bool IsCheckableState(string state)
        {
            return state == "WI" || state == "VT";
        }
    }
}
