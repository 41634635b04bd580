/*
 * Holds per-form settings for 1099-family and W-2G supplementary validation, plus a full W-2
 * validator. The 1099 classes give column names and a list of checkable states to a shared base,
 * and two of them add box comparisons after the base row check. W2SupplementaryValidator loads a
 * transport and groups W-2_SSA rows into one W2 per employee. It runs the company checks once and
 * the employee checks on each W2, then compares column totals with the first W-3_SSA row. Its
 * lambdas are typed by the nested Action and Func delegates declared at the end of the class.
 */
using System;
using System.Collections.Generic;
using Bratalin.Validator.TransportProviders;
using System.Linq;
using System.Xml;
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.Supplemental.FY2022
{
  /// <summary>
  /// Gives the DIV column names to the base validator, and ValidateRow adds a Box 1a versus Box 1b
  /// comparison after the base row check.
  /// </summary>
  public class Ten99DivSupplementaryValidator : Ten99SupplementaryValidator
  {
    public override string Type => "div";
    public override string State => "DIV1 State";
    public override string StateId => "DIV1 StateID";
    public override bool HasSecondState => true;
    public override string StateWithholding => "DIV1 State Withheld";
    protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
    {
      // The base checks run first; the string they return is reused as the CompareDecimals
      // argument and inside the error text.
      var rin = base.ValidateRow(row, header, ref ret);
      // If the cell lookup yields null, ?. and string concatenation leave the name empty, so the
      // prefix becomes ": " followed by rin.
      var locationOfError = row["RecptName1"]?.Value + ": " + rin;

      CompareDecimals(row, "Div Total Dividends", "Div Qualified Dividends", ">=", rin, false,
          ref ret, locationOfError + " has Total Dividends that are less than the Qualified Dividends. Box 1a must be equal to or greater than Box 1b.");
      return rin;
    }

    /// <summary>
    /// Only these five codes return true; every other value returns false, and a null state falls
    /// through the switch to false rather than throwing.
    /// </summary>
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

  /// <summary>
  /// INT settings with a second state; the checkable codes are the same five as the DIV class.
  /// </summary>
  public class Ten99IntSupplementaryValidator : Ten99SupplementaryValidator
  {
    public override string Type => "int";
    public override string State => "INT1 State";
    public override string StateId => "INT1 StateID";
    public override bool HasSecondState => true;
    public override string StateWithholding => "INT1 State Withheld";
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

  /// <summary>
  /// 1099-K settings; its state ID and withholding column names differ in spacing and wording from
  /// the other forms, so they must match the form's columns as written.
  /// </summary>
  public class Ten99KSupplementaryValidator : Ten99SupplementaryValidator
  {
    public override string Type => "k";
    public override string State => "K1 State";
    public override string StateId => "K1 State ID";
    public override bool HasSecondState => true;
    public override string StateWithholding => "K1 State WH";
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

  /// <summary>
  /// MISC settings, same checkable states and second-state setting as NEC.
  /// </summary>
  public class Ten99MiscSupplementaryValidator : Ten99SupplementaryValidator
  {
    public override string Type => "misc";
    public override string State => "Misc1 State";
    public override string StateId => "Misc1 State ID";
    public override bool HasSecondState => true;
    public override string StateWithholding => "Misc1 State WH";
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

  /// <summary>
  /// NEC settings; only the column-name prefix differs from MISC.
  /// </summary>
  public class Ten99NecSupplementaryValidator : Ten99SupplementaryValidator
  {
    public override string Type => "nec";
    public override string State => "Nec1 State";
    public override string StateId => "Nec1 State ID";
    public override bool HasSecondState => true;
    public override string StateWithholding => "Nec1 State WH";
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

  /// <summary>
  /// PATR settings with no second state; its state column is "PATR D State" while the ID column has
  /// no "D".
  /// </summary>
  public class Ten99PATRSupplementaryValidator : Ten99SupplementaryValidator
  {
    public override string Type => "patr";
    public override string State => "PATR D State";
    public override string StateId => "PATR StateID";
    public override bool HasSecondState => false;
    public override string StateWithholding => "PATR State Withheld";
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

  /// <summary>
  /// 1099-R settings; the ID and withholding column names carry the number at the end ("R
  /// StateID1") rather than after the prefix.
  /// </summary>
  public class Ten99RSupplementaryValidator : Ten99SupplementaryValidator
  {
    public override string Type => "r";
    public override string State => "R1 State";
    public override string StateId => "R StateID1";
    public override bool HasSecondState => true;
    public override string StateWithholding => "R State Withheld1";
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
    /// <summary>
    /// Base validation runs first, then two box comparisons are made on the same row.
    /// </summary>
    protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
    {
      var rin = base.ValidateRow(row, header, ref ret);
      var locationOfError = row["RecptName1"]?.Value + ": " + rin;

      CompareDecimals(row, "R Gross Distribution", "R Taxable Amount", ">=", rin, false,
          ref ret, locationOfError + " has Gross Distribution that is less than the Taxable Amount. Box 1 must be equal to or greater than Box 2a.");

      // The second comparison uses ">" with an empty message and the flag set to true, whereas the
      // gross versus taxable check uses ">=" with the flag false.
      CompareDecimals(row, "R Taxable Amount", "R Federal Withheld", ">", rin, true, ref ret, "");

      return rin;
    }
  }

  /// <summary>
  /// 1099-S settings: no state ID column, no second state, and the recipient address read from
  /// "RecptAddress1".
  /// </summary>
  public class Ten99SSupplementaryValidator : Ten99SupplementaryValidator
  {
    public override string Type => "s";
    public override string State => "1099S State";
    public override string StateId => "";
    public override bool HasSecondState => false;
    public override string RecptAddressString => "RecptAddress1";
    public override string StateWithholding => "S1 State Withheld";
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

  /// <summary>
  /// W-2G settings with a single state; the state column name repeats "State" as written.
  /// </summary>
  public class Ten99W2gSupplementaryValidator : Ten99SupplementaryValidator
  {
    public override string Type => "w2g";

    public override string State => "G State State";

    public override string StateId => "G StateID";

    public override bool HasSecondState => false;
    public override string StateWithholding => "G State Withheld";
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

  /// <summary>
  /// Validates W-2 transports: employee grouping, company fields, per-employee rules, then totals
  /// checked against the W-3.
  /// </summary>
  public class W2SupplementaryValidator : SupplementaryValidator
  {

    public override ExecutionResult Run(TransportProvider trans, OutputBase output)
    {
      // Errors accumulate in this one result, which every helper receives by ref.
      ExecutionResult ret = new ExecutionResult();
      ret.NoMapping = false;
      ret.NoTransport = false;

      Transport transport = trans.Load();
      Form[] forms = transport.Forms;

      // Grouping can already add errors for blank or duplicate SSNs before any rule runs.
      var w2s = _coolateW2s(forms, ref ret);
      var companyReq = false;

      foreach (var w2 in w2s)
      {
        // Every W2 shares the company dictionary from the first Id-0 row, so company rules run on
        // the first W2 only; with no W2s, none run.
        if (!companyReq)
        {
          ValidateCompanyDataRequiredFieldsNotEmpty(w2, ref ret);
          ValidateCompanyEinMatches(w2, transport.Ein, ref ret);
          companyReq = true;
        }
        ValidateWagesGreaterThanWithheld(w2, ref ret);
        ValidateEmployeeDataRequiredFieldsNotEmpty(w2, ref ret);
        ValidateEmployeeConditionalRules(w2, ref ret);
      }

      // Runs once, over all grouped W2s, after the per-employee loop.
      ValidateCrossFormRules(w2s, forms, ref ret);

      return ret;
    }

    #region cross form rules
    private void ValidateCrossFormRules(List<W2> w2s, Form[] forms, ref ExecutionResult ret)
    {
      ExecutionResult e = ret;
      // Null or whitespace gives null, which callers turn into 0; other text is parsed in currency
      // style under the current culture, so with comma grouping "1,234.50" yields 1234.50, and
      // non-numeric text makes decimal.Parse throw.
      Func<string, decimal?> _getNum = str => {
        if ((str == null))
          return null;

        if (string.IsNullOrEmpty((str ?? "").Trim()))
          return null;

        return decimal.Parse(str, System.Globalization.NumberStyles.Currency);
      };

      // summer names the W-2 total and compare names the W-3 column; the four state and local
      // names sum every StateBox or LocalBox on each W2, and any other name reads that key from
      // the W2's own values.
      Action<string, string> doValidation = (summer, compare) => {
        decimal sum = new decimal();

        foreach (W2 w2 in w2s)
        {
          if (summer == "State Wages")
          {
            var states = new decimal();
            foreach (var state in w2.States)
              states += _getNum(state.StateWages) ?? 0;
            sum += states;
          }
          else if (summer == "State Withheld")
          {
            var states = new decimal();
            foreach (var state in w2.States)
              states += _getNum(state.StateWithheld) ?? 0;
            sum += states;
          }
          else if (summer == "Local Wages")
          {
            var locals = new decimal();
            foreach (var local in w2.Locals)
              locals += _getNum(local.LocalWages) ?? 0;
            sum += locals;
          }
          else if (summer == "Local Withheld")
          {
            var locals = new decimal();
            foreach (var local in w2.Locals)
              locals += _getNum(local.LocalWithheld) ?? 0;
            sum += locals;
          }
          else
          {
            sum += _getNum(w2.Values[summer]) ?? 0;
          }
        }

        Form w3Form = null;

        foreach (Form f in forms)
        {
          if (f.Name.Equals("w-3_ssa", StringComparison.InvariantCultureIgnoreCase))
          {
            w3Form = f;
            break;
          }
        }

        // Reads only the first row of the first W-3 form found. The name match ignores case; a
        // missing or empty one is reported once before these comparisons run.
        var val = _getNum(w3Form.Rows[0][compare].Value) ?? 0;

        // E.g. two W-2s with Federal Wages 1000.00 and 2500.50 sum to 3500.50; a W-3 value of
        // 3500.50 passes, while 3500.00 adds the error "3500.50 != 3500.00".
        if (val != sum)
        {
          ValidationHelper.AddError(ref e, sum.ToString() + " != " + val.ToString(), "ERRORMESSAGE", compare + " from W-3_SSA.xml must equal total of all " + summer + " on W-2_SSA.xml", "", -1, true);
        }
      };

      if (!ValidationHelper.VerifyW3IsPresent(ref ret, forms)) return;
      // Each W-2 total is compared with the W-3 column of the same name, and each mismatch adds
      // its own error, so up to thirteen can be reported.
      doValidation("Federal Wages", "Federal Wages");
      doValidation("SS Wages", "SS Wages");
      doValidation("Medi Wages", "Medi Wages");
      doValidation("Federal Withheld", "Federal Withheld");
      doValidation("SS Withheld", "SS Withheld");
      doValidation("SS Tips", "SS Tips");
      doValidation("Dependent Care Benefits", "Dependent Care Benefits");
      doValidation("Nonqualified Plans", "Nonqualified Plans");
      doValidation("State Wages", "State Wages");
      doValidation("State Withheld", "State Withheld");
      doValidation("Local Wages", "Local Wages");
      doValidation("Local Withheld", "Local Withheld");
      doValidation("Medi Withheld", "Medi Withheld");
    }
    #endregion
    #region company rules
    /// <summary>
    /// Reads CompanyValues, the dictionary built from the first Id-0 row; each empty field adds one
    /// error tied to this W2's SSN and employee index.
    /// </summary>
    private void ValidateCompanyDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
    {
      ExecutionResult e = exe;
      Action<string, string> doValidation = (field, properField) => {
        if (ValidationHelper.Empty(w2.CompanyValues, field))
        {
          ValidationHelper.AddError(ref e, string.Empty, "Company " + properField + " cannot be blank.", field + " Required field", w2.Ssn, w2.EmpIndex, false);
        }
      };

      doValidation("ein", "EIN (Employer Identification Number)");
      doValidation("cname", "Name");
      doValidation("caddress1", "Address");
      doValidation("ccity", "City");
      doValidation("cstate", "State");
      doValidation("czip[xxxxx00000]", "Zip Code");
    }

    /// <summary>
    /// A null transport EIN skips the check. Dashes are removed from both sides first, so
    /// "12-3456789" and "123456789" match; any other difference adds one error with index 0.
    /// </summary>
    private void ValidateCompanyEinMatches(W2 w2, string rein, ref ExecutionResult exe)
    {
      if (rein == null)
      {
        return;
      }

      var reins = rein.Replace("-", "");
      // The "EIN" lookup finds the key in any letter case because the company dictionary is built
      // with CurrentCultureIgnoreCase.
      var w2ein = w2.CompanyValues["EIN"].Replace("-", "");

      if (w2ein == reins)
        return;

      //only make one error per transport
      ValidationHelper.AddError(ref exe, "RealEIN=" + reins + " W2Ein=" + w2ein, "Company EIN mismatch, please contact your payroll or accounting support team.", "Company EIN mismatch, please contact your payroll or accounting support team.", w2.Ssn, 0, false);
    }
    #endregion

    #region w2 rules
    /// <summary>
    /// Each empty required field adds an error labelled with the first name, plus the last name and
    /// ": SSN" when those are present.
    /// </summary>
    private void ValidateEmployeeDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
    {
      ExecutionResult e = exe;
      Action<string, string, string> doValidation = (field, properField, badness) => {
        if (!ValidationHelper.Empty(w2.Values, field))
          return;

        var name = w2.Values["ENameF"];
        if (!string.IsNullOrEmpty(w2.Values["ENameL"]))
          name += " " + w2.Values["ENameL"];
        var ssnSuffix = "";
        if (!string.IsNullOrEmpty(w2.Values["SSN"]))
          ssnSuffix = ": " + w2.Values["SSN"];

        ValidationHelper.AddError(ref e, string.Empty, "Employee " + name + ssnSuffix + " has " + badness + " " + properField, field + " Required field", w2.Ssn, w2.EmpIndex, false);
      };

      doValidation("ssn", "SSN", "a blank");
      doValidation("enamef", "First Name", "a blank");
      doValidation("enamel", "Last Name", "a blank");
      doValidation("eaddress1", "Address", "a blank");
      doValidation("ecity", "City", "a blank");


      var nam = w2.Values["ENameF"];
      if (!string.IsNullOrEmpty(w2.Values["ENameL"]))
        nam += " " + w2.Values["ENameL"];

      // A literal "###-##-####" SSN passes the emptiness check above but is still reported as a
      // blank SSN.
      if (w2.Values["SSN"] == "###-##-####")
        ValidationHelper.AddError(ref e, w2.Values["SSN"], "Employee " + nam + " has a blank SSN", "SSN Required field", w2.Ssn, w2.EmpIndex, false);
    }

    /// <summary>
    /// A wage/withheld pair is checked only when both values are non-empty, and both zero is
    /// skipped; otherwise wages must exceed withholding, so 500 and 500 is an error while 500 and
    /// 40 is not.
    /// </summary>
    private void ValidateWagesGreaterThanWithheld(W2 w2, ref ExecutionResult exe)
    {
      Dictionary<string, string> dict = new Dictionary<string, string>();
      dict.Add("federal wages", "federal withheld");
      dict.Add("ss wages", "ss withheld");
      dict.Add("medi wages", "medi withheld");

      decimal wages = new decimal();
      decimal tax = new decimal();

      foreach (var a in dict)
      {
        if (!(ValidationHelper.Empty(w2.Values, a.Key) || ValidationHelper.Empty(w2.Values, a.Value)))
        {
          wages = new decimal();
          tax = new decimal();

          // Currency-style parsing accepts grouping and currency symbols under the current
          // culture; non-numeric text throws.
          wages = decimal.Parse(w2.Values[a.Key], System.Globalization.NumberStyles.Currency);
          tax = decimal.Parse(w2.Values[a.Value], System.Globalization.NumberStyles.Currency);

          if (wages == new decimal() && tax == new decimal())
            continue;

          if (wages <= tax)
          {
            ValidationHelper.AddError(ref exe, tax.ToString() + ">=" + wages.ToString(), "ERRORMESSAGE", a.Value + " > " + a.Key, w2.Ssn, w2.EmpIndex, true);
          }
        }
      }

      foreach (var b in w2.States)
      {
        wages = new decimal();
        tax = new decimal();

        // As with the federal pairs above, blank or whitespace values are not checked, and amounts
        // are read as the cross-form totals read them.
        if (!string.IsNullOrWhiteSpace(b.StateWages) && !string.IsNullOrWhiteSpace(b.StateWithheld))
        {
          wages = decimal.Parse(b.StateWages, System.Globalization.NumberStyles.Currency);
          tax = decimal.Parse(b.StateWithheld, System.Globalization.NumberStyles.Currency);

          if (wages == new decimal() && tax == new decimal())
            continue;

          if (wages <= tax)
          {
            // The error detail puts the state code right after the withheld amount, with no
            // separator.
            ValidationHelper.AddError(ref exe, wages.ToString() + " <= " + tax.ToString() + b.State, "ERRORMESSAGE", "State wages > state withholding", w2.Ssn, w2.EmpIndex, true);
          }
        }
      }
    }
    /// <summary>
    /// A missing state is an error only when ECountry is also empty, so a country alone is
    /// accepted.
    /// </summary>
    private void ValidateEmployeeConditionalRules(W2 w2, ref ExecutionResult ret)
    {
      var name = w2.Values["ENameF"] + " " + w2.Values["ENameL"] + ": " + w2.Values["SSN"];
      if (ValidationHelper.Empty(w2.Values, "EState") && ValidationHelper.Empty(w2.Values, "ECountry"))
      {
        ValidationHelper.AddError(ref ret, string.Empty, "Employee " + name + " address has invalid State.", "EState unless ECountry has a value", w2.Ssn, w2.EmpIndex, false);
      }

      // Zip and extended-box checks are delegated to ValidationHelper with the column patterns as
      // given.
      ValidationHelper.VerifyFieldIsValidZip(ref ret, w2.Values, "EZip*[xxxxx00000]", "EZip*[000000xxxx]", w2.Ssn, name, w2.EmpIndex);
      ValidationHelper.VerifyExtendedFieldsHaveBothNamesAndValues(ref ret, w2.ExtendedValues, w2.Ssn, w2.EmpIndex);

      foreach (var state in w2.States)
      {
        // State boxes with an empty code or "in" in any case are skipped; each other box needs a
        // valid state, a StateID and StateWages, and each missing item adds a separate error.
        if (!string.IsNullOrEmpty(state.State) && !state.State.Equals("in", StringComparison.InvariantCultureIgnoreCase))
        {
          ValidationHelper.VerifyFieldIsValidState(ref ret, "state", state.State, w2.Ssn, w2.EmpIndex);

          if (string.IsNullOrEmpty(state.StateId))
          {
            ValidationHelper.AddError(ref ret, "State=" + state.State, "ERRORMESSAGE", "StateID must have a value if State has a value ", w2.Ssn, w2.EmpIndex, true);
          }

          if (string.IsNullOrEmpty(state.StateWages))
          {
            ValidationHelper.AddError(ref ret, "State=" + state.State, "ERRORMESSAGE", "StateWages must have a value if State has a value ", w2.Ssn, w2.EmpIndex, true);
          }
        }
      }

      foreach (var local in w2.Locals)
      {
        // A local with a name but no wages is an error; wages with no local name are not checked
        // here.
        if (!string.IsNullOrEmpty(local.Local) && string.IsNullOrEmpty(local.LocalWages))
        {
          ValidationHelper.AddError(ref ret, "Local=" + local.Local, "ERRORMESSAGE", "LocalWages must have a value if Local has a value ", w2.Ssn, w2.EmpIndex, true);
        }
      }
    }
    #endregion

    #region Coolations
    /// <summary>
    /// Builds one W2 per employee from the rows of every W-2_SSA form, sorted by SSN text so that
    /// rows with the same SSN sit together; rows without an SSN cell sort as an empty string. The
    /// result keeps that sorted order.
    /// </summary>
    private List<W2> _coolateW2s(Form[] forms, ref ExecutionResult exe)
    {
      List<KeyValuePair<string, W2>> ret = new List<KeyValuePair<string, W2>>();
      W2 currentW2 = null;
      var acc = forms.Where(x => x.Name != null && x.Name.Equals("W-2_SSA", StringComparison.InvariantCultureIgnoreCase))
          .SelectMany(x => x.Rows)
          .Where(x => x != null)
          .OrderBy(x => x.HasCell("SSN") ? x["SSN"].Value : "");

      Dictionary<string, string> companyValues = null;
      int currentEmp = 0;
      foreach (var row in acc)
      {
        if (row == null)
          continue;

        // Id 0 marks the company row; only the first one fills companyValues and later Id-0 rows
        // are ignored, while W2s created before it keep a null CompanyValues.
        if (row.Id == 0)
        {
          if (companyValues == null)
          {
            companyValues = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
            // Cells are indexed 1 through row.Length inclusive; a repeated column name in this row
            // would make Add throw.
            for (int i = 1; i <= row.Length; i++)
            {
              var cell = row[i];
              companyValues.Add(cell.ColumnName, cell.Value);
            }
          }
        }
        else
        {
          // Rows with no SSN cell or an empty SSN are reported by name and skipped, so they
          // produce no W2.
          if (!row.HasCell("SSN"))
          {
            ValidationHelper.AddError(ref exe, "", string.Format("{0} {1} has a blank Social Security Number", row["ENameF"].Value, row["ENameL"].Value), "Required SSN", "", row.Id, false);
            continue;
          }

          var ssn = row["SSN"].Value;

          if (string.IsNullOrEmpty(ssn))
          {
            ValidationHelper.AddError(ref exe, "", string.Format("{0} {1} has a blank Social Security Number", row["ENameF"].Value, row["ENameL"].Value), "Required SSN", "", row.Id, false);
            continue;
          }

          W2 w2 = null;
          // A row joins currentW2 only when currentW2.Equals(ssn) holds; otherwise a new W2 is
          // started.
          if ((currentW2 != null) && (currentW2.Equals(ssn)))
          {
            w2 = currentW2;
          }

          var newW2 = false;
          // A match whose Id is not the previous row's Id plus one is a repeated SSN unless the
          // SSN is 000-00-0000 or 999-99-9999. Then a blank or equal Employment Code makes it a
          // duplicate that is reported and skipped, while differing codes start a separate W2 for
          // the same SSN.
          if ((w2 != null) && (row.Id != (currentEmp + 1)) && ssn != "000-00-0000" && ssn != "999-99-9999")
          {
            //duplicate contingency check
            if (string.IsNullOrEmpty(w2.Values["Employment Code"]) || string.IsNullOrEmpty(row["Employment Code"].Value) || (w2.Values["Employment Code"] == row["Employment Code"].Value))
            {
              ValidationHelper.AddError(ref exe, "", string.Format("Duplicate SSN's found for {0} {1}: {2} Contact Support at (555) 555-0100.", w2.Values["ENameF"], w2.Values["ENameL"], ssn), "Noncontingent SSN", ssn, row.Id, false);
              continue;
            }

            //have contingency, must re-do
            w2 = null;
          }

          // New W2s share the single companyValues reference and record this row's Id as EmpIndex.
          if (w2 == null)
          {
            w2 = new W2();
            w2.CompanyValues = companyValues;
            w2.Ssn = ssn;
            w2.EmpIndex = row.Id;
            newW2 = true;
          }
          // Updated for every accepted row, including rows that start a new W2 for the same SSN,
          // so the next row is judged consecutive against it.
          currentEmp = row.Id;

          //state and local data
          var state1 = new StateBox();
          var state2 = new StateBox();

          var local1 = new LocalBox();
          var local2 = new LocalBox();

          // Each row gets fresh boxes, with state 1 and local 1 linked both ways, and state 2 and
          // local 2 the same.
          state1.AssociatedLocal = local1;
          state2.AssociatedLocal = local2;
          local1.AssociatedState = state1;
          local2.AssociatedState = state2;

          state1.W2Name = "E1State";
          state2.W2Name = "E2State";
          local1.W2Name = "E1Local";
          local2.W2Name = "E2Local";

          var relevantExtendedFields = new Dictionary<string, ExtendedBox>();

          for (int i = 1; i <= row.Length; i++)
          {
            var cell = row[i];

            // Box 12 and 14 columns ending in "1" carry the name, and other endings carry the
            // value; e.g. "12a1" sets Name and "12a2" sets Value under key "12a1". Empty cells are
            // skipped.
            if (cell.ColumnName.StartsWith("12") || cell.ColumnName.StartsWith("14"))
            {
              if (string.IsNullOrEmpty(cell.Value))
                continue;

              if (cell.ColumnName.EndsWith("1"))
              {
                if (!relevantExtendedFields.ContainsKey(cell.ColumnName))
                  relevantExtendedFields.Add(cell.ColumnName, new ExtendedBox());

                relevantExtendedFields[cell.ColumnName].Name = cell.Value;
              }
              else
              {
                // Replaces the last character with "1", so "14b2" maps to key "14b1" whichever of
                // the pair is read first.
                var fieldName = cell.ColumnName.Substring(0, cell.ColumnName.Length - 1) + "1";

                if (!relevantExtendedFields.ContainsKey(fieldName))
                  relevantExtendedFields.Add(fieldName, new ExtendedBox());

                relevantExtendedFields[fieldName].Value = cell.Value;
              }
              continue;
            }

            if (cell.ColumnName.StartsWith("E1") || cell.ColumnName.StartsWith("E2"))
            {
              // E.g. "E2StateWages" lowercases to "e2statewages", the index is 2, so state2 is
              // used with suffix "statewages"; suffixes not in the switch are ignored.
              var loc = cell.ColumnName.ToLower();
              var stateindex = int.Parse(loc.Substring(1, 1));

              var caresAbout = stateindex == 1 ? state1 : state2;
              var locatesAbout = stateindex == 1 ? local1 : local2;

              loc = loc.Substring(2);

              switch (loc)
              {
                case "state":
                  caresAbout.State = cell.Value;
                  break;
                case "stateid":
                  caresAbout.StateId = cell.Value;
                  break;
                case "statewages":
                  caresAbout.StateWages = cell.Value;
                  break;
                case "statewithheld":
                  caresAbout.StateWithheld = cell.Value;
                  break;
                case "local":
                  locatesAbout.Local = cell.Value;
                  break;
                case "localwages":
                  locatesAbout.LocalWages = cell.Value;
                  break;
                case "localwithheld":
                  locatesAbout.LocalWithheld = cell.Value;
                  break;

              }
              continue;
            }

            // Plain columns are stored only for a new W2; a merged row adds just its state, local
            // and extended data.
            if (newW2)
            {
              w2.Values.Add(cell.ColumnName, cell.Value);
            }
          }

          // Only non-empty boxes are kept, so a W2 holds zero to two of each per row, and more
          // after merged rows.
          if (!state1.IsEmpty())
            w2.States.Add(state1);
          if (!state2.IsEmpty())
            w2.States.Add(state2);
          if (!local1.IsEmpty())
            w2.Locals.Add(local1);
          if (!local2.IsEmpty())
            w2.Locals.Add(local2);

          // Extended boxes accumulate per key across merged rows, so one key can hold several
          // name/value pairs.
          foreach (var pr in relevantExtendedFields)
          {
            if (!w2.ExtendedValues.ContainsKey(pr.Key))
              w2.ExtendedValues.Add(pr.Key, new List<ExtendedBox>());

            w2.ExtendedValues[pr.Key].Add(pr.Value);
          }

          if (newW2)
          {
            ret.Add(new KeyValuePair<string, W2>(w2.Ssn, w2));
            currentW2 = w2;
          }
        }
      }

      // The SSN keys are dropped; only the W2s are returned, in sorted order.
      return ret.Select(x => x.Value).ToList();
    }
    #endregion

    /// <summary>
    /// Runs this validator only when HasForm finds a w-2_ssa form in the transport.
    /// </summary>
    protected override bool ShouldUseProvider(Transport trans)
    {
      return HasForm(trans, "w-2_ssa");
    }
    /// <summary>
    /// These nested delegates hide System.Action and System.Func inside this class, so the lambdas
    /// above are typed by them.
    /// </summary>
    public delegate void Action<T, T2>(T t, T2 t2);
    public delegate void Action<T, T2, T3>(T t, T2 t2, T3 t3);
    public delegate R Func<T, out R>(T t);
  }
}
