/*
 * Gives the shared Ten99 checks the patr column names and declares that there is no second state.
 * Through IsCheckableState, it limits the states that get checked to seven two-letter codes.
 */
using System;

namespace Bratalin.Validator.Supplemental.FY2015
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
            // This is an exact, case-sensitive match, so lowercase codes such as "nc" are not
            // checkable.
            if (state == "NC" || state == "WI" || state == "MT" || state == "LA" || state == "VT" || state == "OR" || state == "PA") return true;
            return false;
        }
    }
}
