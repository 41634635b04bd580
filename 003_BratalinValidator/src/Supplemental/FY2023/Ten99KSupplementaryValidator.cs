/*
 * Configures the shared Ten99SupplementaryValidator for the k form: its Type, K1 state column
 * names and two state slots. State checks are limited to WI, LA, VT and MT by exact,
 * case-sensitive match.
 */
namespace Bratalin.Validator.Supplemental.FY2023
{
    public class Ten99KSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type => "k";
        public override string State => "K1 State";
        public override string StateId => "K1 State ID";
        public override string StateWithholding => "K1 State WH";
        public override bool HasSecondState => true;

        protected override bool IsCheckableState(string state)
        {
            if (state == "WI" || state == "LA" || state == "VT" || state == "MT") // Checkable States
                return true;
            return false;
        }
    }
}
