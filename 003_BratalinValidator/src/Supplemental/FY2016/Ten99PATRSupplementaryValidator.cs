/*
 * Supplies the "patr" column names with no second state, and narrows the states treated as
 * checkable to a fixed set.
 */
namespace Bratalin.Validator.Supplemental.FY2016;

public class Ten99PATRSupplementaryValidator : Ten99SupplementaryValidator
{
    public override string Type => "patr";
    public override string State => "PATR D State";
    public override string StateId => "PATR StateID";
    public override bool HasSecondState => false;
    public override string StateWithholding => "PATR State Withheld";

    /// <summary>
    /// Only NC, WI, MT, LA, VT, OR and PA return true; any other code, including a null one, falls
    /// to false.
    /// </summary>
    protected override bool IsCheckableState(string state)
    {
        return state switch
        {
            "NC" or "WI" or "MT" or "LA" or "VT" or "OR" or "PA" => true,
            _ => false
        };
    }
}
