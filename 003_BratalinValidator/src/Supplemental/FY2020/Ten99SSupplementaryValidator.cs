/*
 * Points Ten99SupplementaryValidator at this form's columns: the s type key, the 1099S State
 * column, an empty state-ID name, RecptAddress1 as the recipient address column and S1 State
 * Withheld for withholding. There is no second state box, and IsCheckableState accepts five state
 * codes.
 */
using System;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

using OutputBase = Bratalin.Validator.OutputProviders.OutputBase;

namespace Bratalin.Validator.Supplemental.FY2020
{
    public class Ten99SSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get { return "s"; }
        }
        public override string State
        {
            get { return "1099S State"; }
        }
        public override string StateId
        {
            get { return ""; }
        }
        public override bool HasSecondState
        {
            get { return false; }
        }
        public override string RecptAddressString
        {
            get { return "RecptAddress1"; }
        }
        public override string StateWithholding
        {
            get { return "S1 State Withheld"; }
        }

        protected override bool IsCheckableState(string state)
        {
            // Matching is exact and case-sensitive; any other value, null included, returns false.
            if (state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT")
                return true;
            return false;
        }

    }
}
