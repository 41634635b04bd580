/*
 * Supplies the "misc" column names for state, state ID and state withholding, and adds no checks
 * beyond those inherited.
 */
namespace Bratalin.Validator.Supplemental.FY2016;

public class Ten99MiscSupplementaryValidator : Ten99SupplementaryValidator
{
    public override string Type => "misc";
    public override string State => "Misc1 State";
    public override string StateId => "Misc1 State ID";
    public override bool HasSecondState => true;
    public override string StateWithholding => "Misc1 State WH";
}
