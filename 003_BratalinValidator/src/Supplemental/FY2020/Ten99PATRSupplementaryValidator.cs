/*
 * Configures Ten99SupplementaryValidator for the patr type: its state, state-ID and withholding
 * column names, and a single state box because HasSecondState is false. IsCheckableState accepts
 * five state codes, matched exactly.
 */
using System;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

using OutputBase = Bratalin.Validator.OutputProviders.OutputBase;

namespace Bratalin.Validator.Supplemental.FY2020
{
    public class Ten99PATRSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get { return "patr"; }
        }
        public override string State
        {
            get {return "PATR D State";}
        }
        public override string StateId
        {
            get {return "PATR StateID";}
        }
        public override bool HasSecondState
        {
            get {return false;}
        }
        public override string StateWithholding
        {
            get { return "PATR State Withheld"; }
        }

        protected override bool IsCheckableState(string state)
        {
            // A code in lower case or with spaces, such as "wi" or "WI ", returns false.
            if (state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT")
                return true;
            return false;
        }


    }
}
