/*
 * Sets up the shared Ten99SupplementaryValidator for type "s": an empty StateId, no second state,
 * RecptAddress1 as the address column, and state checks only for WI and VT.
 */
using System;

namespace Bratalin.Validator.Supplemental.FY2024
{
    public class Ten99SSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type { get { return "s"; } }
        public override string State { get { return "1099S State"; } }
        public override string StateId { get { return ""; } }
        public override bool HasSecondState { get { return false; } }
        public override string RecptAddressString { get { return "RecptAddress1"; } }
        public override string StateWithholding { get { return "S1 State Withheld"; } }
        protected override bool IsCheckableState(string state)
        {
            return state == "WI" || state == "VT";
        }
    }
}
