/*
 * Maps the Ten99SupplementaryValidator checks onto this form's columns: the misc type key, the
 * Misc1 state, state-ID and withholding names, and a second state box. IsCheckableState accepts
 * only five state codes.
 */
using System;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

using OutputBase = Bratalin.Validator.OutputProviders.OutputBase;

namespace Bratalin.Validator.Supplemental.FY2020
{
    public class Ten99MiscSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get { return "misc"; }
        }
        public override string State
        {
            get { return "Misc1 State"; }
        }
        public override string StateId
        {
            get { return "Misc1 State ID"; }
        }
        public override bool HasSecondState
        {
            get { return true; }
        }
        public override string StateWithholding
        {
            get { return "Misc1 State WH"; }
        }

        protected override bool IsCheckableState(string state)
        {
            // Codes must match exactly in upper case; "mt", an unlisted code or null returns
            // false.
            if (state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT")
                return true;
            return false;
        }
    }
}
