/*
 * Configures the shared Ten99SupplementaryValidator for the s form with a single state slot, its
 * state and withholding column names, and RecptAddressString set to RecptAddress1. State checks
 * are limited to WI, LA, VT and MT by exact, case-sensitive match.
 */
using System;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2023
{
    public class Ten99SSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type => "s";
        public override string State => "1099S State";
        public override string StateId => "";
        public override bool HasSecondState => false;
        public override string RecptAddressString => "RecptAddress1";
        public override string StateWithholding => "S1 State Withheld";

        protected override bool IsCheckableState(string state)
        {
            if (state == "WI" || state == "LA" || state == "VT" || state == "MT") // Checkable States
                return true;
            return false;
        }
    }
}
