/*
 * Sets the 1099 base validator up for 1098 rows with a single state entry and the RecptAddress
 * column. It also limits the checkable states to WI and VT.
 */
using System;

using Bratalin.Forms;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Filing;
using Bratalin.Validator.Supplemental;

using Bratalin.Validator.TransportProviders;


namespace Bratalin.Validator.Supplemental.FY2025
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

        /// <summary>
        /// Both comparisons are exact and case-sensitive, so "wi" and null are not checkable.
        /// </summary>
        protected override bool IsCheckableState(string state)
        {
            if (state == "WI" || state == "VT")
                return true;

            return false;
        }
    }
}
