/*
 * Gives the shared Ten99 checks the w2g column names and declares that there is no second state.
 * It limits checkable states to a single code through IsCheckableState.
 */
using System;

namespace Bratalin.Validator.Supplemental.FY2015
{
    public class Ten99W2gSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type { get { return "w2g"; } }
        public override string State { get { return "G State State"; } }
        public override string StateId { get { return "G StateID"; } }
        public override bool HasSecondState { get { return false; } }
        public override string StateWithholding { get { return "G State Withheld"; } }
        protected override bool IsCheckableState(string state)
        {
            // This is an exact, case-sensitive comparison, so "la" or " LA" is not checkable.
            return state == "LA";
        }
    }
}
