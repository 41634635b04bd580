/*
 * Supplies the "nec" column names for state, state ID and state withholding, and adds no checks
 * beyond those inherited.
 */
namespace Bratalin.Validator.Supplemental.FY2016;

public class Ten99NecSupplementaryValidator : Ten99SupplementaryValidator
{
    public override string Type => "nec";
    public override string State => "Nec1 State";
    public override string StateId => "Nec1 State ID";
    public override bool HasSecondState => true;
    public override string StateWithholding => "Nec1 State WH";
}
