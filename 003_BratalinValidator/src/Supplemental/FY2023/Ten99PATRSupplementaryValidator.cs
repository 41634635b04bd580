/*
 * Configures the shared Ten99SupplementaryValidator for the patr form: its Type, PATR state column
 * names and a single state slot. State checks are limited to WI, LA, VT and MT by exact,
 * case-sensitive match.
 */
namespace Bratalin.Validator.Supplemental.FY2023
{
    public class Ten99PATRSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type => "patr";
        public override string State => "PATR D State";
        public override string StateId => "PATR StateID";
        public override string StateWithholding => "PATR State Withheld";
        public override bool HasSecondState => false;

        protected override bool IsCheckableState(string state)
        {
            if (state == "WI" || state == "LA" || state == "VT" || state == "MT") // Checkable States
                return true;
            return false;
        }
    }
}
