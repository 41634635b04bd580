/*
 * Supplies the 1098 form's Type, state and withholding column names, a single state slot,
 * RecptAddressString set to RecptAddress, and the list of checkable states to the shared
 * Ten99SupplementaryValidator.
 */
namespace Bratalin.Validator.Supplemental.FY2022
{
    public class Ten991098SupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type => "1098";
        public override string State => "1098 State";
        public override string StateId => "";
        public override string StateWithholding => "10981 State Withheld";
        public override bool HasSecondState => false;
        public override string RecptAddressString => "RecptAddress";

        protected override bool IsCheckableState(string state)
        {
            // This is an exact, case-sensitive match, so "wi" is not checkable.
            if (state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT") // Checkable States
                return true;
            return false;
        }
    }
}
