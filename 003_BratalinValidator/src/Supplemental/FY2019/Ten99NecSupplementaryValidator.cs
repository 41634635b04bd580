/*
 * Specializes Ten99SupplementaryValidator for nonemployee-compensation rows. Only fixed values
 * change: the type key, the state, state ID and withholding column names, and a true second-state
 * flag.
 */
namespace Bratalin.Validator.Supplemental.FY2019
{
    
    public class Ten99NecSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get
            {
                return "nec";
            }
        }
        public override string State
        {
            get
            {
                return "Nec1 State";
            }
        }
        public override string StateId
        {
            get
            {
                return "Nec1 State ID";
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
                return "Nec1 State WH";
            }
        }

        /// <summary>
        /// Only the five listed codes return true, compared with ordinal, case-sensitive equality,
        /// so "la" or null returns false.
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
