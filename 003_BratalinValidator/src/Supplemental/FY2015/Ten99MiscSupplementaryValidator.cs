/*
 * Gives the shared Ten99 supplementary checks the misc column names for state, state ID and state
 * withholding, and declares that a second state is present.
 */
using System;

namespace Bratalin.Validator.Supplemental.FY2015
{
    public class Ten99MiscSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type { get { return "misc"; } }
        public override string State { get { return "Misc1 State"; } }
        public override string StateId { get { return "Misc1 State ID"; } }
        public override bool HasSecondState { get { return true; } }
        public override string StateWithholding { get { return "Misc1 State WH"; } }
    }
}
