/*
 * Supplies the 1098 column names to the shared 1099 supplementary validation, with no state ID
 * column and no second state, and counts five state codes as checkable; any other code, null
 * included, is not.
 */
namespace Bratalin.Validator.Supplemental.FY2021
{
  public class Ten991098SupplementaryValidator : Ten99SupplementaryValidator
  {
    public override string Type => "1098";

    public override string State => "1098 State";

    public override string StateId => "";

    public override bool HasSecondState => false;

    public override string RecptAddressString => "RecptAddress";

    public override string StateWithholding => "10981 State Withheld";

    protected override bool IsCheckableState(string state)
    {
      switch (state)
      {
        case "WI":
        case "LA":
        case "NC":
        case "VT":
        case "MT":
          return true;
      }
      return false;
    }
  }
}
