/*
 * Gives the shared Ten99 supplementary checks the nec column names for state, state ID and state
 * withholding, and declares a second state present.
 */
using System;

namespace Bratalin.Validator.Supplemental.FY2015
{
    public class Ten99NecSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type { get { return "nec"; } }
        public override string State { get { return "Nec1 State"; } }
        public override string StateId { get { return "Nec1 State ID"; } }
        public override bool HasSecondState { get { return true; } }
        public override string StateWithholding { get { return "Nec1 State WH"; } }
    }
}
