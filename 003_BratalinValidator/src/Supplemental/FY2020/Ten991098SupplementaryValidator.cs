/*
 * Configures the shared Ten99SupplementaryValidator for form 1098 by overriding its lookup
 * strings: type key "1098", the state and withholding column names, a blank state ID, no second
 * state, and "RecptAddress" as the recipient address column.
 */
using System;

namespace Bratalin.Validator.Supplemental.FY2020
{
  public class Ten991098SupplementaryValidator : Ten99SupplementaryValidator
  {
    public override string Type
    {
      get
      {
        return "1098";
      }
    }

    public override string State
    {
      get
      {
        return "1098 State";
      }
    }

    public override string StateId
    {
      get
      {
        return "";
      }
    }

    public override bool HasSecondState
    {
      get
      {
        return false;
      }
    }

    public override string RecptAddressString
    {
      get
      {
        return "RecptAddress";
      }
    }

    public override string StateWithholding
    {
      get
      {
        return "10981 State Withheld";
      }
    }

    /// <summary>
    /// True only for these five codes; the comparison is ordinal and case-sensitive, so "wi" or
    /// null gives false.
    /// </summary>
    protected override bool IsCheckableState(string state)
    {
      return state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT";
    }
  }
}
