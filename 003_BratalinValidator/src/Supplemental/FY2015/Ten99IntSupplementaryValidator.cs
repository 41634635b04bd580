/*
 * Gives the shared Ten99 supplementary checks the int column names for state, state ID and state
 * withholding, and declares that a second state is present.
 */
using System;

namespace Bratalin.Validator.Supplemental.FY2015
{
    public class Ten99IntSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type { get { return "int"; } }
        public override string State { get { return "INT1 State"; } }
        public override string StateId { get { return "INT1 StateID"; } }
        public override bool HasSecondState { get { return true; } }
        public override string StateWithholding { get { return "INT1 State Withheld"; } }
    }
}
