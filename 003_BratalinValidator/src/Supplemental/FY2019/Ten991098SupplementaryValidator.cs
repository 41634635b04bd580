/*
 * Overrides Ten99SupplementaryValidator's properties with this form's type key, state column and
 * withholding column, an empty state-ID column name, the RecptAddress column for the recipient
 * address, and no second state box. IsCheckableState is limited to five state codes.
 */
using System;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;
using OutputBase = Bratalin.Validator.OutputProviders.OutputBase;

namespace Bratalin.Validator.Supplemental.FY2019
{
    public class Ten991098SupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get { return "1098"; }
        }

        public override string State
        {
            get { return "1098 State"; }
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
            get { return "RecptAddress"; }
        }

        public override string StateWithholding
        {
            get { return "10981 State Withheld"; }
        }

        protected override bool IsCheckableState(string state)
        {
            // The match is exact and case-sensitive, so "wi", null or any other code returns
            // false.
            if (state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT")
                return true;
            return false;
        }
    }
}
