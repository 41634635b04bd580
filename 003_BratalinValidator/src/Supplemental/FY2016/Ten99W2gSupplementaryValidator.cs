/*
 * Supplies the "w2g" column names with no second state, and treats only one state as checkable.
 */
namespace Bratalin.Validator.Supplemental.FY2016;

public class Ten99W2gSupplementaryValidator : Ten99SupplementaryValidator
{
    public override string Type => "w2g";
    public override string State => "G State State";
    public override string StateId => "G StateID";
    public override bool HasSecondState => false;
    public override string StateWithholding => "G State Withheld";

    /// <summary>
    /// The comparison is exact and case-sensitive, so "la", an empty string or null all return
    /// false.
    /// </summary>
    protected override bool IsCheckableState(string state) => state == "LA";
}
