/*
 * Holds only settings for INT rows: the type key and the state, state ID, address and state
 * withholding column names that the 1099 base validator reads, with a second state enabled. All
 * row checks are inherited unchanged.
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

        public override string RecptAddressString
        {
            get { return "RecptAddress"; }
        }

        public override string StateWithholding
        {
            get { return "INT1 State Withheld"; }
        }
    }
}
