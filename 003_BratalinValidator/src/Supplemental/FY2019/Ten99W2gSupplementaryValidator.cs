/*
 * Specializes Ten99SupplementaryValidator for gambling-winnings rows by overriding the type key
 * and the state, state ID and state withholding column names. It uses a false second-state flag
 * and adds no row checks.
 */
namespace Bratalin.Validator.Supplemental.FY2019
{
    
    public class Ten99W2gSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get
            {
                return "w2g";
            }
        }
        public override string State
        {
            get
            {
                return "G State State";
            }
        }
        public override string StateId
        {
            get
            {
                return "G StateID";
            }
        }
        public override bool HasSecondState
        {
            get
            {
                return false;
            }
        }
        public override string StateWithholding
        {
            get
            {
                return "G State Withheld";
            }
        }
        /// <summary>
        /// Only these five exact, case-sensitive codes are checkable; everything else, null
        /// included, returns false.
        /// </summary>
        protected override bool IsCheckableState(string state)
        {
            if (state == "WI") return true;
            if (state == "LA") return true;
            if (state == "NC") return true;
            if (state == "VT") return true;
            if (state == "MT") return true;
            return false;
        }
    }
}
