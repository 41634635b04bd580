/*
 * Sets up the shared Ten99SupplementaryValidator for type "int": INT1 state, StateID and
 * withholding column names, a second state, and state checks only for WI and VT.
 */
using System;

namespace Bratalin.Validator.Supplemental.FY2024
{
    public class Ten99IntSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type { get { return "int"; } }
        public override string State { get { return "INT1 State"; } }
        public override string StateId { get { return "INT1 StateID"; } }
        public override bool HasSecondState { get { return true; } }
        public override string StateWithholding { get { return "INT1 State Withheld"; } }
        protected override bool IsCheckableState(string state)
        {
            return state == "WI" || state == "VT";
        }
    }
}
