/*
 * Specializes Ten99SupplementaryValidator for real-estate rows with fixed values for the type key,
 * the state and withholding column names and a false second-state flag. It also overrides the
 * recipient address column with "RecptAddress1".
 */
namespace Bratalin.Validator.Supplemental.FY2019
{
    
    public class Ten99SSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get
            {
                return "s";
            }
        }
        public override string State
        {
            get
            {
                return "1099S State";
            }
        }
        public override string StateId
        {
            get
            {
                return "";
            }
        }
        public override bool HasSecondState
        {
            get
            {
                return false;
            }
        }
        public override string RecptAddressString
        {
            get
            {
                return "RecptAddress1";
            }
        }
        public override string StateWithholding
        {
            get
            {
                return "S1 State Withheld";
            }
        }
        /// <summary>
        /// Uses exact, case-sensitive equality against five codes. A null or lowercase code returns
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
