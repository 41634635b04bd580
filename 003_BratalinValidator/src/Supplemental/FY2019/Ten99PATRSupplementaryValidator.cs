/*
 * Specializes Ten99SupplementaryValidator for patronage rows by overriding the type key and the
 * state, state ID and state withholding column names. The second-state flag is false, so this form
 * is set up with one state only.
 */
namespace Bratalin.Validator.Supplemental.FY2019
{
    
    public class Ten99PATRSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get
            {
                return "patr";
            }
        }
        public override string State
        {
            get
            {
                return "PATR D State";
            }
        }
        public override string StateId
        {
            get
            {
                return "PATR StateID";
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
                return "PATR State Withheld";
            }
        }
        /// <summary>
        /// Exact, case-sensitive comparison with five codes. Anything else, including lowercase or
        /// null, gives false.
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
