/*
 * Specializes Ten99SupplementaryValidator for interest rows with fixed column names for state,
 * state ID and state withholding and a true second-state flag. It adds no row checks of its own.
 */
namespace Bratalin.Validator.Supplemental.FY2019
{
    
    public class Ten99IntSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get
            {
                return "int";
            }
        }
        public override string State
        {
            get
            {
                return "INT1 State";
            }
        }
        public override string StateId
        {
            get
            {
                return "INT1 StateID";
            }
        }
        public override bool HasSecondState
        {
            get
            {
                return true;
            }
        }
        public override string StateWithholding
        {
            get
            {
                return "INT1 State Withheld";
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on five codes, so "MT" passes while "mt" or null returns
        /// false.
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
