/*
 * Configures the shared Ten99SupplementaryValidator for the w2g form: its Type, G state column
 * names and a single state slot. State checks are limited to WI, LA, VT and MT by exact,
 * case-sensitive match.
 */
namespace Bratalin.Validator.Supplemental.FY2023
{
    public class Ten99W2gSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type => "w2g";
        public override string State => "G State State";
        public override string StateId => "G StateID";
        public override string StateWithholding => "G State Withheld";
        public override bool HasSecondState => false;

        protected override bool IsCheckableState(string state)
        {
            if (state == "WI" || state == "LA" || state == "VT" || state == "MT") // Checkable States
                return true;
            return false;
        }
    }
}
