/*
 * Sets up the shared Ten99SupplementaryValidator for type "w2g": G state, StateID and withholding
 * column names, no second state, and state checks only for WI and VT.
 */
namespace Bratalin.Validator.Supplemental.FY2024
{
    public class Ten99W2gSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type { get { return "w2g"; } }
        public override string State { get { return "G State"; } }
        public override string StateId { get { return "G StateID"; } }
        public override bool HasSecondState { get { return false; } }
        public override string StateWithholding { get { return "G State Withheld"; } }
        protected override bool IsCheckableState(string state)
        {
            return state == "WI" || state == "VT";
        }
    }
}
