/*
 * Configures the shared Ten99SupplementaryValidator for the int form: its Type, INT1 state column
 * names and two state slots. State checks are limited to WI, LA, VT and MT by exact,
 * case-sensitive match.
 */
namespace Bratalin.Validator.Supplemental.FY2023
{
    public class Ten99IntSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type => "int";
        public override string State => "INT1 State";
        public override string StateId => "INT1 StateID";
        public override string StateWithholding => "INT1 State Withheld";
        public override bool HasSecondState => true;

        protected override bool IsCheckableState(string state)
        {
            if (state == "WI" || state == "LA" || state == "VT" || state == "MT") // Checkable States
                return true;
            return false;
        }
    }
}
