/*
 * Supplies Ten99SupplementaryValidator with the nec type key and the Nec1 column names for state,
 * state ID and state withholding, and turns on the second state box; no row rule of its own is
 * added.
 */
using System;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

using OutputBase = Bratalin.Validator.OutputProviders.OutputBase;

namespace Bratalin.Validator.Supplemental.FY2020
{
    public class Ten99NecSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get { return "nec"; }
        }
        public override string State
        {
            get { return "Nec1 State"; }
        }
        public override string StateId
        {
            get { return "Nec1 State ID"; }
        }
        public override bool HasSecondState
        {
            get { return true; }
        }
        public override string StateWithholding
        {
            get { return "Nec1 State WH"; }
        }

        protected override bool IsCheckableState(string state)
        {
            // Only these five upper-case codes return true; any other string, including the same
            // code in lower case, returns false.
            if (state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT")
                return true;
            return false;
        }
    }
}
