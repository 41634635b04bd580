/*
 * Gives Ten99SupplementaryValidator the column names this form uses for state, state ID and state
 * withholding, reports a second state box, and restricts IsCheckableState to five state codes;
 * every other check comes from the base class.
 */
using System;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;
using OutputBase = Bratalin.Validator.OutputProviders.OutputBase;

namespace Bratalin.Validator.Supplemental.FY2020
{
    public class Ten99IntSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get { return "int"; }
        }
        public override string State
        {
            get { return "INT1 State"; }
        }
        public override string StateId
        {
            get { return "INT1 StateID"; }
        }
        public override bool HasSecondState
        {
            get { return true; }
        }
        public override string StateWithholding
        {
            get { return "INT1 State Withheld"; }
        }

        protected override bool IsCheckableState(string state)
        {
            // Comparison is exact and case-sensitive; lower-case or null input returns false.
            if (state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT")
                return true;
            return false;
        }
    }
}
