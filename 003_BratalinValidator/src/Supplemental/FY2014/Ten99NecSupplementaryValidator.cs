/*
 * Holds only settings for NEC rows: the type key and the state, state ID and state withholding
 * column names, with a second state enabled. RecptAddressString is not overridden, so the base
 * class value applies.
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
    }
}
