/*
 * Validates W-2 submissions: Run loads the transport, and _coolateW2s turns the rows of every
 * W-2_SSA form into W2 objects, one per SSN. Consecutive rows of the same employee are merged, and
 * their state, local and 12/14 column entries are collected. Company fields are checked once, on
 * the first W2, and each W2 then goes through the wage, required-field, conditional and Indiana
 * locality checks. Finally ValidateCrossFormRules sums amounts over all W2s and compares each
 * total with the first row of the W-3_SSA form. Every check appends errors to the one
 * ExecutionResult passed by ref.
 */
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Bratalin.Validator.Supplemental.FY2021
{
  public class W2SupplementaryValidator : SupplementaryValidator
  {
    /// <summary>
    /// The result starts with NoMapping and NoTransport false; the cross-form totals run after all
    /// per-W2 checks, so even an empty W2 list still reaches the W-3 comparison.
    /// </summary>
    public override ExecutionResult Run(
        TransportProvider trans,
        OutputBase output)
    {
      ExecutionResult ret = new ExecutionResult();
      ret.NoMapping = false;
      ret.NoTransport = false;
      Transport transport = trans.Load();
      Form[] forms = transport.Forms;
      List<W2> w2s = this._coolateW2s(forms, ref ret);
      bool companyValidated = false;
      bool hasEmployeeCount = transport.Header?.SelectSingleNode("//xd[@n='IN_EMPCOUNT']") != null || transport.Header?.SelectSingleNode("//ExtendedData[contains(ExtendedName,'IN_EMPCOUNT')]") != null;
      foreach (W2 w2 in w2s)
      {
        // Every W2 created after the company row holds the same companyValues dictionary, so the
        // first W2 stands for them; with no W2s, company data is not checked at all.
        if (!companyValidated)
        {
          this.ValidateCompanyDataRequiredFieldsNotEmpty(w2, ref ret);
          this.ValidateCompanyEinMatches(w2, transport.Ein, ref ret);
          companyValidated = true;
        }
        this.ValidateWagesGreaterThanWithheld(w2, ref ret);
        this.ValidateEmployeeDataRequiredFieldsNotEmpty(w2, ref ret);
        this.ValidateEmployeeConditionalRules(w2, ref ret);
        this.ValidateLocalForIndiana(w2, ref ret);
      }
      this.ValidateCrossFormRules(w2s, forms, ref ret);
      return ret;
    }

    /// <summary>
    /// Inside this class, these nested delegate types take precedence over System.Action and
    /// System.Func of the same arity, so the lambdas below are typed by them.
    /// </summary>
    public delegate void Action<T, T2>(T t, T2 t2);

    public delegate void Action<T, T2, T3>(T t, T2 t2, T3 t3);

    public delegate R Func<T, out R>(T t);

    private void ValidateCrossFormRules(
        List<W2> w2s,
        Form[] forms,
        ref ExecutionResult ret)
    {
      // A ref parameter cannot be captured by a lambda, so compareTotals reports through this
      // local copy.
      ExecutionResult whole = ret;
      // Null or whitespace-only text counts as no value, which GetValueOrDefault turns into 0.
      // Other text is parsed with the current culture and currency style, so under en-US
      // "$1,234.50" gives 1234.50, while unparsable text throws FormatException.
      Func<string, Decimal?> getNumber = str => str == null || string.IsNullOrEmpty(str.Trim()) ? new Decimal?() : new Decimal?(Decimal.Parse(str, NumberStyles.Currency));
      // summer names the W-2 field to add up, and compare names the W-3 column it is checked
      // against; every call below passes the same name for both.
      Action<string, string> compareTotals = (summer, compare) =>
      {
        Decimal total = Decimal.Zero;
        foreach (W2 w2 in w2s)
        {
          // These four names are not W-2 columns but sums over the parsed state or local boxes,
          // including boxes merged from continuation rows; any other name is read from the W2's
          // own values.
          if (summer == "State Wages")
          {
            Decimal subtotal = Decimal.Zero;
            foreach (StateBox state in w2.States)
              subtotal += getNumber(state.StateWages).GetValueOrDefault();
            total += subtotal;
          }
          else if (summer == "State Withheld")
          {
            Decimal subtotal = Decimal.Zero;
            foreach (StateBox state in w2.States)
              subtotal += getNumber(state.StateWithheld).GetValueOrDefault();
            total += subtotal;
          }
          else if (summer == "Local Wages")
          {
            Decimal subtotal = Decimal.Zero;
            foreach (LocalBox local in w2.Locals)
              subtotal += getNumber(local.LocalWages).GetValueOrDefault();
            total += subtotal;
          }
          else if (summer == "Local Withheld")
          {
            Decimal subtotal = Decimal.Zero;
            foreach (LocalBox local in w2.Locals)
              subtotal += getNumber(local.LocalWithheld).GetValueOrDefault();
            total += subtotal;
          }
          else
            total += getNumber(w2.Values[summer]).GetValueOrDefault();
        }
        // The W-3 form is looked up by name, ignoring case; a missing or empty one is reported once
        // before these comparisons run.
        Form form = null;
        foreach (Form candidate in forms)
        {
          if (candidate.Name.Equals("w-3_ssa", StringComparison.InvariantCultureIgnoreCase))
          {
            form = candidate;
            break;
          }
        }
        // Only the first row of the first matching W-3 form is compared, and an empty cell counts
        // as 0.
        Decimal reported = getNumber(form.Rows[0][compare].Value).GetValueOrDefault();
        // Equal totals pass. For example, Federal Wages of 1000 and 2500.50 total 3500.50, so a
        // W-3 value of 3500 adds the error "3500.50 != 3500".
        if (!(reported != total))
          return;
        ValidationHelper.AddError(ref whole, total.ToString() + " != " + reported, "ERRORMESSAGE", compare + " from W-3_SSA.xml must equal total of all " + summer + " on W-2_SSA.xml", "", -1, true);
      };
      // Without a W-3, none of the comparisons run.
      if (!ValidationHelper.VerifyW3IsPresent(ref ret, forms)) return;
      // Each call adds at most one error, in this order.
      compareTotals("Federal Wages", "Federal Wages");
      compareTotals("SS Wages", "SS Wages");
      compareTotals("Medi Wages", "Medi Wages");
      compareTotals("Federal Withheld", "Federal Withheld");
      compareTotals("SS Withheld", "SS Withheld");
      compareTotals("SS Tips", "SS Tips");
      compareTotals("Dependent Care Benefits", "Dependent Care Benefits");
      compareTotals("Nonqualified Plans", "Nonqualified Plans");
      compareTotals("State Wages", "State Wages");
      compareTotals("State Withheld", "State Withheld");
      compareTotals("Local Wages", "Local Wages");
      compareTotals("Local Withheld", "Local Withheld");
      compareTotals("Medi Withheld", "Medi Withheld");
    }

    private void ValidateCompanyDataRequiredFieldsNotEmpty(
        W2 w2,
        ref ExecutionResult exe)
    {
      // Same local copy for the lambda as in ValidateCrossFormRules.
      ExecutionResult retEx = exe;
      Action<string, string> validate = (field, properField) =>
      {
        if (!ValidationHelper.Empty(w2.CompanyValues, field))
          return;
        ValidationHelper.AddError(ref retEx, string.Empty, "Company " + properField + " cannot be blank.", field + " Required field", w2.Ssn, w2.EmpIndex, false);
      };
      // Field names are lower case; when a company row exists, its dictionary ignores key case, so
      // "ein" finds an "EIN" column. Errors carry the first W2's SSN and index.
      validate("ein", "EIN (Employer Identification Number)");
      validate("cname", "Name");
      validate("caddress1", "Address");
      validate("ccity", "City");
      validate("cstate", "State");
      validate("czip[xxxxx00000]", "Zip Code");
    }

    private void ValidateCompanyEinMatches(W2 w2, string rein, ref ExecutionResult exe)
    {
      // With no EIN on the transport, there is nothing to compare against.
      if (rein == null)
        return;
      // Dashes are stripped on both sides, so "12-3456789" and "123456789" match.
      string realEin = rein.Replace("-", "");
      // Without an EIN column the blank EIN is already reported, so there is nothing to compare.
      if (!w2.CompanyValues.ContainsKey("EIN"))
        return;
      string w2Ein = w2.CompanyValues["EIN"].Replace("-", "");
      if (!(w2Ein != realEin))
        return;
      // This error uses index 0 rather than w2.EmpIndex.
      ValidationHelper.AddError(ref exe, "RealEIN=" + realEin + " W2Ein=" + w2Ein, "Company EIN mismatch, please contact your payroll or accounting support team.", "Company EIN mismatch, please contact your payroll or accounting support team.", w2.Ssn, 0, false);
    }

    private void ValidateEmployeeDataRequiredFieldsNotEmpty(
        W2 w2,
        ref ExecutionResult exe)
    {
      ExecutionResult retEx = exe;
      Action<string, string, string> validate = (field, properField, badness) =>
      {
        if (!ValidationHelper.Empty(w2.Values, field))
          return;
        // The message names the employee by first name, plus the last name when present, then ": "
        // and the SSN when present.
        string name = w2.Values["ENameF"];
        if (!string.IsNullOrEmpty(w2.Values["ENameL"]))
          name = name + " " + w2.Values["ENameL"];
        string ssnSuffix = "";
        if (!string.IsNullOrEmpty(w2.Values["SSN"]))
          ssnSuffix = ": " + w2.Values["SSN"];
        ValidationHelper.AddError(ref retEx, string.Empty, "Employee " + name + ssnSuffix + " has " + badness + " " + properField, field + " Required field", w2.Ssn, w2.EmpIndex, false);
      };
      validate("ssn", "SSN", "a blank");
      validate("enamef", "First Name", "a blank");
      validate("enamel", "Last Name", "a blank");
      validate("eaddress1", "Address", "a blank");
      validate("ecity", "City", "a blank");
      // Separately, an SSN holding the literal mask "###-##-####" is reported as blank too.
      string str = w2.Values["ENameF"];
      if (!string.IsNullOrEmpty(w2.Values["ENameL"]))
        str = str + " " + w2.Values["ENameL"];
      if (!(w2.Values["SSN"] == "###-##-####"))
        return;
      ValidationHelper.AddError(ref retEx, w2.Values["SSN"], "Employee " + str + " has a blank SSN", "SSN Required field", w2.Ssn, w2.EmpIndex, false);
    }

    private void ValidateWagesGreaterThanWithheld(W2 w2, ref ExecutionResult exe)
    {
      // Pairs each federal, Social Security and Medicare wage column with its withholding column;
      // a pair is checked only when both sides have values.
      Dictionary<string, string> dictionary = new Dictionary<string, string>();
      dictionary.Add("federal wages", "federal withheld");
      dictionary.Add("ss wages", "ss withheld");
      dictionary.Add("medi wages", "medi withheld");
      foreach (KeyValuePair<string, string> keyValuePair in dictionary)
      {
        if (!ValidationHelper.Empty(w2.Values, keyValuePair.Key) && !ValidationHelper.Empty(w2.Values, keyValuePair.Value))
        {
          // These values are parsed with the current culture and currency style, as for the totals.
          Decimal wages = Decimal.Parse(w2.Values[keyValuePair.Key], NumberStyles.Currency);
          Decimal withheld = Decimal.Parse(w2.Values[keyValuePair.Value], NumberStyles.Currency);
          // A pair that is zero on both sides is skipped; otherwise withholding must be strictly
          // below wages. So wages 500 with withheld 500 reports "500>=500", and wages 0 with
          // withheld 10 is reported too.
          if (!(wages == Decimal.Zero) || !(withheld == Decimal.Zero))
          {
            if (wages <= withheld)
              ValidationHelper.AddError(ref exe, withheld.ToString() + ">=" + wages, "ERRORMESSAGE", keyValuePair.Value + " > " + keyValuePair.Key, w2.Ssn, w2.EmpIndex, true);
          }
        }
      }
      // State boxes follow the same rule; the detail text appends the state code with no
      // separator, e.g. "500 <= 600NY".
      foreach (StateBox state in w2.States)
      {
        if (!string.IsNullOrWhiteSpace(state.StateWages) && !string.IsNullOrWhiteSpace(state.StateWithheld))
        {
          Decimal wages = Decimal.Parse(state.StateWages, NumberStyles.Currency);
          Decimal withheld = Decimal.Parse(state.StateWithheld, NumberStyles.Currency);
          if (!(wages == Decimal.Zero) || !(withheld == Decimal.Zero))
          {
            if (wages <= withheld)
              ValidationHelper.AddError(ref exe, wages.ToString() + " <= " + withheld + state.State, "ERRORMESSAGE", "State wages > state withholding", w2.Ssn, w2.EmpIndex, true);
          }
        }
      }
    }

    private void ValidateEmployeeConditionalRules(W2 w2, ref ExecutionResult ret)
    {
      // Label for messages in the form "First Last: SSN".
      string str = w2.Values["ENameF"] + " " + w2.Values["ENameL"] + ": " + w2.Values["SSN"];
      // A state is required only when no country is given.
      if (ValidationHelper.Empty(w2.Values, "EState") && ValidationHelper.Empty(w2.Values, "ECountry"))
        ValidationHelper.AddError(ref ret, string.Empty, "Employee " + str + " address has invalid State.", "EState unless ECountry has a value", w2.Ssn, w2.EmpIndex, false);
      ValidationHelper.VerifyFieldIsValidZip(ref ret, w2.Values, "EZip*[xxxxx00000]", "EZip*[000000xxxx]", w2.Ssn, str, w2.EmpIndex);
      ValidationHelper.VerifyExtendedFieldsHaveBothNamesAndValues(ref ret, w2.ExtendedValues, w2.Ssn, w2.EmpIndex);
      foreach (StateBox state in w2.States)
      {
        // IN boxes are excluded here, since ValidateLocalForIndiana checks them for a county
        // locality; every other named state must be valid and have both a state ID and state
        // wages.
        if (!string.IsNullOrEmpty(state.State) && !state.State.Equals("in", StringComparison.InvariantCultureIgnoreCase))
        {
          ValidationHelper.VerifyFieldIsValidState(ref ret, "state", state.State, w2.Ssn, w2.EmpIndex);
          if (string.IsNullOrEmpty(state.StateId))
            ValidationHelper.AddError(ref ret, "State=" + state.State, "ERRORMESSAGE", "StateID must have a value if State has a value ", w2.Ssn, w2.EmpIndex, true);
          if (string.IsNullOrEmpty(state.StateWages))
            ValidationHelper.AddError(ref ret, "State=" + state.State, "ERRORMESSAGE", "StateWages must have a value if State has a value ", w2.Ssn, w2.EmpIndex, true);
        }
      }
      // A local name without local wages is an error; wages without a name are not checked here.
      foreach (LocalBox local in w2.Locals)
      {
        if (!string.IsNullOrEmpty(local.Local) && string.IsNullOrEmpty(local.LocalWages))
          ValidationHelper.AddError(ref ret, "Local=" + local.Local, "ERRORMESSAGE", "LocalWages must have a value if Local has a value ", w2.Ssn, w2.EmpIndex, true);
      }
    }

    /// <summary>
    /// Requires that a W2 with an IN state box also has at least one local box whose code is in
    /// this 93-entry list, compared ignoring case; W2s without an IN box pass.
    /// </summary>
    private void ValidateLocalForIndiana(W2 w2, ref ExecutionResult ret)
    {
      string[] countyCodes = new string[93] {
        "01ADMS",
        "02ALLE",
        "03BART",
        "04BENT",
        "05BLKF",
        "06BOON",
        "07BRWN",
        "08CARR",
        "09CASS",
        "10CLRK",
        "11CLAY",
        "12CLIN",
        "13CRWF",
        "14DAVI",
        "15DEAR",
        "16DECA",
        "17DEKA",
        "18DELA",
        "19DUBO",
        "20ELKH",
        "21FAYE",
        "22FLYD",
        "23FOUN",
        "24FRNK",
        "25FULT",
        "26GIBS",
        "27GRNT",
        "28GREE",
        "29HAMI",
        "30HANC",
        "31HARR",
        "32HEND",
        "33HENR",
        "34HOWR",
        "35HUNT",
        "36JACK",
        "37JASP",
        "38JAY",
        "39JEFF",
        "40JENN",
        "41JOHN",
        "42KNOX",
        "43KOSC",
        "44LAGR",
        "45LAKE",
        "46LAPO",
        "47LAWR",
        "48MADI",
        "49MARI",
        "50MARS",
        "51MART",
        "52MIAM",
        "53MONR",
        "54MONT",
        "55MORG",
        "56NEWT",
        "57NOBL",
        "58OHIO",
        "59ORAN",
        "60OWEN",
        "61PARK",
        "62PERR",
        "63PIKE",
        "64PORT",
        "65POSE",
        "66PULA",
        "67PUTN",
        "68RAND",
        "69RIPL",
        "70RUSH",
        "71STJO",
        "72SCOT",
        "73SHEL",
        "74SPEN",
        "75STAR",
        "76STEU",
        "77SULL",
        "78SWIT",
        "79TIPP",
        "80TIPT",
        "81UNIO",
        "82VAND",
        "83VERM",
        "84VIGO",
        "85WABA",
        "86WARR",
        "87WARR",
        "88WASH",
        "89WAYN",
        "90WELL",
        "91WHIT",
        "92WHTL",
        "02ALIC"
      };
      List<LocalBox> locals = w2.Locals;
      // No state boxes at all leaves nothing to check.
      if (w2.States.Count == 0)
        return;
      // A box holding only a state ID or amounts has a null State, which is not IN.
      if (!w2.States.Any(x => string.Equals(x.State, "IN", StringComparison.CurrentCultureIgnoreCase)) || locals.Any(x => countyCodes.Contains(x.Local, StringComparer.CurrentCultureIgnoreCase)))
        return;
      // Reached only when an IN box exists and no local code matches, including when there are no
      // local boxes or their Local is null.
      ValidationHelper.AddError(ref ret, "SSN=" + w2.Ssn, "Incorrect or missing locality for state with SSN " + w2.Ssn, "If E1State* = IN, E1Local* must have one of the IN County names (seelist)", w2.Ssn, w2.EmpIndex, false);
    }

    /// <summary>
    /// Uses only rows of forms named W-2_SSA in any case, sorted by SSN. Rows lacking an SSN cell
    /// sort first under an empty key, and because OrderBy is stable, rows with the same SSN keep
    /// their form order and become adjacent.
    /// </summary>
    private List<W2> _coolateW2s(Form[] forms, ref ExecutionResult exe)
    {
      List<KeyValuePair<string, W2>> collated = new List<KeyValuePair<string, W2>>();
      W2 w2Previous = null;
      Dictionary<string, string> companyValues = null;
      // previousId holds the Id of the last row accepted into a W2; a row whose Id is previousId +
      // 1 continues that W2.
      int previousId = 0;
      foreach (FormRow w2Current in forms.Where(x =>
      {
        if (x.Name != null)
          return x.Name.Equals("W-2_SSA", StringComparison.InvariantCultureIgnoreCase);
        return false;
      }).SelectMany(x => x.Rows).Where(x => x != null).OrderBy(x => !x.HasCell("SSN") ? "" : x["SSN"].Value))
      {
        if (w2Current != null)
        {
          // Row Id 0 is the company row. Only the first such row is copied, into a dictionary that
          // ignores key case, and Add throws if two columns share a name ignoring case.
          if (w2Current.Id == 0)
          {
            if (companyValues == null)
            {
              companyValues = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
              for (int index = 1; index <= w2Current.Length; ++index)
              {
                FormCell cell = w2Current[index];
                companyValues.Add(cell.ColumnName, cell.Value);
              }
            }
          }
          else if (!w2Current.HasCell("SSN"))
          {
            // Rows with no SSN cell or an empty SSN are reported and left out of the collation.
            ValidationHelper.AddError(ref exe, "", string.Format("{0} {1} has a blank Social Security Number", w2Current["ENameF"].Value, w2Current["ENameL"].Value), "Required SSN", "", w2Current.Id, false);
          }
          else
          {
            string ssn = w2Current["SSN"].Value;
            if (string.IsNullOrEmpty(ssn))
            {
              ValidationHelper.AddError(ref exe, "", string.Format("{0} {1} has a blank Social Security Number", w2Current["ENameF"].Value, w2Current["ENameL"].Value), "Required SSN", "", w2Current.Id, false);
            }
            else
            {
              W2 w2 = null;
              // Only the most recently created W2 is offered for continuation, which relies on the
              // sort above bringing equal SSNs together.
              if (w2Previous != null && w2Previous.Equals(ssn))
                w2 = w2Previous;
              bool isNew = false;
              // A matching W2 reached by a non-adjacent row (e.g. last accepted Id 3, this row Id
              // 7) counts as a duplicate, unless the SSN is one of the two literals here; rows
              // with those SSNs are merged instead.
              if (w2 != null && w2Current.Id != previousId + 1 && ssn != "000-00-0000" && ssn != "999-99-9999")
              {
                // Differing non-empty Employment Codes start a separate W2 for the same SSN;
                // otherwise the duplicate is reported and the row is skipped without updating
                // previousId.
                if (!string.IsNullOrEmpty(w2.Values["Employment Code"]) && !string.IsNullOrEmpty(w2Current["Employment Code"].Value) && w2.Values["Employment Code"] != w2Current["Employment Code"].Value)
                  w2 = null;
                else
                {
                  ValidationHelper.AddError(ref exe, "", string.Format("Duplicate SSN's found for {0} {1}: {2} Contact Support at (555) 555-0100.", w2.Values["ENameF"], w2.Values["ENameL"], ssn), "Noncontingent SSN", ssn, w2Current.Id, false, null);
                  continue;
                }
              }
              if (w2 == null)
              {
                // A new W2 holds the company dictionary by reference rather than a copy of it.
                w2 = new W2();
                // Without a company row the W2 keeps its own empty company values.
                if (companyValues != null)
                  w2.CompanyValues = companyValues;
                w2.Ssn = ssn;
                w2.EmpIndex = w2Current.Id;
                isNew = true;
              }
              // This is also set for merged rows, so a chain of Ids 3, 4, 5 stays one W2.
              previousId = w2Current.Id;
              // Each row gets fresh boxes, and each state is linked to the local of the same
              // number. Boxes are added below only if non-empty, so a W2 merged from several rows
              // can hold more than two of each.
              StateBox state1 = new StateBox();
              StateBox state2 = new StateBox();
              LocalBox local1 = new LocalBox();
              LocalBox local2 = new LocalBox();
              state1.AssociatedLocal = local1;
              state2.AssociatedLocal = local2;
              local1.AssociatedState = state1;
              local2.AssociatedState = state2;
              state1.W2Name = "E1State";
              state2.W2Name = "E2State";
              local1.W2Name = "E1Local";
              local2.W2Name = "E2Local";
              Dictionary<string, ExtendedBox> extended = new Dictionary<string, ExtendedBox>();
              for (int index = 1; index <= w2Current.Length; ++index)
              {
                FormCell cur = w2Current[index];
                // Columns starting 12 or 14 pair up: the one ending in 1 holds the name, and a
                // sibling with another last character holds the value under the same key. For
                // example, "12X1" and "12X2" both fill the box keyed "12X1". Empty cells are
                // ignored.
                if (cur.ColumnName.StartsWith("12") || cur.ColumnName.StartsWith("14"))
                {
                  if (!string.IsNullOrEmpty(cur.Value))
                  {
                    if (cur.ColumnName.EndsWith("1"))
                    {
                      if (!extended.ContainsKey(cur.ColumnName))
                        extended.Add(cur.ColumnName, new ExtendedBox());
                      extended[cur.ColumnName].Name = cur.Value;
                    }
                    else
                    {
                      string key = cur.ColumnName.Substring(0, cur.ColumnName.Length - 1) + "1";
                      if (!extended.ContainsKey(key))
                        extended.Add(key, new ExtendedBox());
                      extended[key].Value = cur.Value;
                    }
                  }
                }
                else
                {
                  // For E1/E2 columns, the digit picks box 1 or 2 and the lower-cased rest picks
                  // the field. The continue statements move to the next cell, so these columns
                  // never reach Values, including unknown suffixes.
                  if (cur.ColumnName.StartsWith("E1") || cur.ColumnName.StartsWith("E2"))
                  {
                    string columnName = cur.ColumnName.ToLower();
                    int boxNumber = Convert.ToInt32(columnName.Substring(1, 1));
                    StateBox stateBox = boxNumber == 1 ? state1 : state2;
                    LocalBox localBox = boxNumber == 1 ? local1 : local2;
                    switch (columnName.Substring(2))
                    {
                      case "state":
                        stateBox.State = cur.Value;
                        continue;
                      case "stateid":
                        stateBox.StateId = cur.Value;
                        continue;
                      case "statewages":
                        stateBox.StateWages = cur.Value;
                        continue;
                      case "statewithheld":
                        stateBox.StateWithheld = cur.Value;
                        continue;
                      case "local":
                        localBox.Local = cur.Value;
                        continue;
                      case "localwages":
                        localBox.LocalWages = cur.Value;
                        continue;
                      case "localwithheld":
                        localBox.LocalWithheld = cur.Value;
                        continue;
                      default:
                        continue;
                    }
                  }
                  // Other columns are stored only from a W2's first row; continuation rows add
                  // just boxes and extended entries.
                  if (isNew)
                    w2.Values.Add(cur.ColumnName, cur.Value);
                }
              }
              if (!state1.IsEmpty())
                w2.States.Add(state1);
              if (!state2.IsEmpty())
                w2.States.Add(state2);
              if (!local1.IsEmpty())
                w2.Locals.Add(local1);
              if (!local2.IsEmpty())
                w2.Locals.Add(local2);
              // Extended entries accumulate per key across merged rows.
              foreach (KeyValuePair<string, ExtendedBox> keyValuePair in extended)
              {
                if (!w2.ExtendedValues.ContainsKey(keyValuePair.Key))
                  w2.ExtendedValues.Add(keyValuePair.Key, new List<ExtendedBox>());
                w2.ExtendedValues[keyValuePair.Key].Add(keyValuePair.Value);
              }
              // Only new W2s are added, so the list keeps the SSN sort order.
              if (isNew)
              {
                collated.Add(new KeyValuePair<string, W2>(w2.Ssn, w2));
                w2Previous = w2;
              }
            }
          }
        }
      }
      return collated.Select(x => x.Value).ToList();
    }
    
    /// <summary>
    /// The validator applies only when HasForm finds a w-2_ssa form in the transport.
    /// </summary>
    protected override bool ShouldUseProvider(Transport trans)
    {
      return this.HasForm(trans, "w-2_ssa");
    }
  }
}
