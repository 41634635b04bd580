/*
 * Sets the 1099 base validator up for PATR rows with a single state entry. It also narrows the
 * states treated as checkable to a fixed list of seven codes.
 */
using System;

using Bratalin.Forms;
using Bratalin.Forms.History;
using Bratalin.Validator.Chaining;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Filing;
using Bratalin.Validator.Supplemental;

using Bratalin.Validator.TransportProviders;


namespace Bratalin.Validator.Supplemental.FY2014
{
    public class Ten99PATRSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get { return "patr"; }
        }

        public override string State
        {
            get { return "PATR D State"; }
        }

        public override string StateId
        {
            get { return "PATR StateID"; }
        }

        public override bool HasSecondState
        {
            get { return false; }
        }

        public override string StateWithholding
        {
            get { return "PATR State Withheld"; }
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, so "OR" is checkable but "or" and null are
        /// not.
        /// </summary>
        protected override bool IsCheckableState(string state)
        {
            if (state == "NC" || state == "WI" || state == "MT" || state == "LA" || state == "VT" || state == "OR" || state == "PA")
                return true;

            return false;
        }
    }
}
