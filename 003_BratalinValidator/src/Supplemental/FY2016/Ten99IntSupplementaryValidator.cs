/*
 * Supplies the "int" column names for state, state ID and state withholding, and adds no checks
 * beyond those inherited.
 */
namespace Bratalin.Validator.Supplemental.FY2016;

public class Ten99IntSupplementaryValidator : Ten99SupplementaryValidator
{
    public override string Type => "int";
    public override string State => "INT1 State";
    public override string StateId => "INT1 StateID";
    public override bool HasSecondState => true;
    public override string StateWithholding => "INT1 State Withheld";
}
