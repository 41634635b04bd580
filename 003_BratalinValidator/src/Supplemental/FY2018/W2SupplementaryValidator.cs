/*
 * Validates a transport's W-2_SSA rows and checks them against a W-3_SSA summary. Run loads the
 * transport and groups the W-2 rows into W2 objects with _coolateW2s: the row with Id 0 supplies
 * company values, and the other rows are grouped by SSN into employees with state, local and
 * extended boxes. Run then checks company data once on the first W2, runs the per-employee checks
 * on every W2, and finally compares summed W-2 amounts with the W-3 totals. Every check appends to
 * the one ExecutionResult passed down by ref, which Run returns.
 */
namespace Bratalin.Validator.Supplemental.FY2018
{
    using Bratalin.Validator.Execution;
    using Bratalin.Validator.TransportProviders;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public class W2SupplementaryValidator : SupplementaryValidator
    {
        public override ExecutionResult Run(TransportProvider trans, OutputBase output)
        {
            var ret = new ExecutionResult();
            ret.NoMapping = false;
            ret.NoTransport = false;

            var transport = trans.Load();
            var forms = transport.Forms;

            // Grouping runs before any check and may already add SSN errors to ret.
            var w2List = _coolateW2s(forms, ref ret);
            var hasCheckedCompanyData = false;

            foreach (var w2 in w2List)
            {
                // Company checks run once, on the first W2. Every W2 built after a company row
                // holds that same companyValues dictionary, so one check covers them, and an empty
                // list skips the company checks entirely.
                if (!hasCheckedCompanyData)
                {
                    ValidateCompanyDataRequiredFieldsNotEmpty(w2, ref ret);
                    ValidateCompanyEinMatches(w2, transport.Ein, ref ret);

                    hasCheckedCompanyData = true;
                }

                ValidateLocalForIndiana(w2, ref ret);
                ValidateWagesGreaterThanWithheld(w2, ref ret);
                ValidateEmployeeDataRequiredFieldsNotEmpty(w2, ref ret);
                ValidateEmployeeConditionalRules(w2, ref ret);
            }

            // Runs even when w2List is empty; the W-3 totals are then compared against sums of
            // zero.
            ValidateCrossFormRules(w2List, forms, ref ret);

            return ret;
        }

        private void ValidateCrossFormRules(List<W2> w2s, Form[] forms, ref ExecutionResult ret)
        {
            // A ref parameter cannot be captured by a lambda, so verifySumTotal works through this
            // local and passes it by ref to AddError instead of ret.
            var _ret = ret;
            // Null, empty or whitespace text gives null, which the sums treat as 0. Other text is
            // parsed with the currency style, so "1,500.00" gives 1500 and "(20)" gives -20; text
            // decimal.Parse cannot read throws.
            Func<string, decimal?> _getNum = str => str == null ? default(decimal?) : string.IsNullOrEmpty((str ?? "").Trim()) ? default(decimal?) : decimal.Parse(str, NumberStyles.Currency);
            // summer names the W-2 amount to total and compare names the W-3 column. The four
            // state and local names sum over every state or local box of each W2, and any other
            // name reads that key from W2.Values.
            Action<string, string> verifySumTotal = (summer, compare) =>
            {
                var w2Total = 0m;
                foreach (var x in w2s)
                {
                    if (summer == "State Wages")
                    {
                        var temp = 0m;
                        foreach (var i in x.States)
                            temp += _getNum(i.StateWages) ?? 0;
                        w2Total += temp;
                    }
                    else if (summer == "State Withheld")
                    {
                        var temp = 0m;
                        foreach (var i in x.States)
                            temp += _getNum(i.StateWithheld) ?? 0;
                        w2Total += temp;
                    }
                    else if (summer == "Local Wages")
                    {
                        var temp = 0m;
                        foreach (var i in x.Locals)
                            temp += _getNum(i.LocalWages) ?? 0;
                        w2Total += temp;
                    }
                    else if (summer == "Local Withheld")
                    {
                        var temp = 0m;
                        foreach (var i in x.Locals)
                            temp += _getNum(i.LocalWithheld) ?? 0;
                        w2Total += temp;
                    }
                    else
                        w2Total += _getNum(x.Values[summer]) ?? 0;
                }

                // Takes the first form named w-3_ssa, ignoring case. A missing or empty one is
                // reported once before these comparisons run.
                Form w3 = null;
                foreach (var f in forms)
                    if (f.Name.Equals("w-3_ssa", StringComparison.InvariantCultureIgnoreCase))
                    {
                        w3 = f;
                        break;
                    }

                // Only the first W-3 row is read, and the comparison is exact. W-2 Federal Wages
                // of 1000 and 500 sum to 1500, so a W-3 value of "1,500.00" matches while 1499.99
                // does not.
                var w3Num = _getNum(w3.Rows[0][compare].Value) ?? 0;
                // The details show the W-2 total first, for example "1500 != 1499.99", and the
                // message names both the W-3 column and the W-2 field.
                if (w3Num != w2Total)
                    ValidationHelper.AddError(ref _ret, w2Total + " != " + w3Num, "ERRORMESSAGE", compare + " from W-3_SSA.xml must equal total of all " + summer + " on W-2_SSA.xml", "", -1, true);
            };

            // Skips all thirteen comparisons below when the W-3 presence check fails.
            if (!ValidationHelper.VerifyW3IsPresent(ref ret, forms)) return;

            // Every call passes the same name for both sides, so the W-2 values and the W-3 column
            // must share the spelling.
            verifySumTotal("Federal Wages", "Federal Wages");
            verifySumTotal("SS Wages", "SS Wages");
            verifySumTotal("Medi Wages", "Medi Wages");
            verifySumTotal("Federal Withheld", "Federal Withheld");
            verifySumTotal("SS Withheld", "SS Withheld");
            verifySumTotal("SS Tips", "SS Tips");
            verifySumTotal("Dependent Care Benefits", "Dependent Care Benefits");
            verifySumTotal("Nonqualified Plans", "Nonqualified Plans");
            verifySumTotal("State Wages", "State Wages");
            verifySumTotal("State Withheld", "State Withheld");
            verifySumTotal("Local Wages", "Local Wages");
            verifySumTotal("Local Withheld", "Local Withheld");
            verifySumTotal("Medi Withheld", "Medi Withheld");
        }

        private void ValidateCompanyDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
        {
            // Same ref-capture workaround as in ValidateCrossFormRules.
            var _exe = exe;
            Action<string, string> validateNotEmpty = (field, properField) =>
            {
                if (ValidationHelper.Empty(w2.CompanyValues, field))
                    ValidationHelper.AddError(ref _exe, string.Empty, "Company " + properField + " cannot be blank.", field + " Required field", w2.Ssn, w2.EmpIndex, false);
            };

            // When these values come from a company row, CompanyValues ignores case, so "ein"
            // finds an "EIN" column. Each blank field adds its own error carrying the W2's SSN and
            // EmpIndex.
            validateNotEmpty("ein", "EIN (Employer Identification Number)");
            validateNotEmpty("cname", "Name");
            validateNotEmpty("caddress1", "Address");
            validateNotEmpty("ccity", "City");
            validateNotEmpty("cstate", "State");
            // The key "czip[xxxxx00000]" is looked up as written, brackets included.
            validateNotEmpty("czip[xxxxx00000]", "Zip Code");
        }

        private void ValidateCompanyEinMatches(W2 w2, string rein, ref ExecutionResult exe)
        {
            // With no transport EIN there is nothing to compare, so no error is added.
            if (rein == null)
                return;
            // Dashes are dropped on both sides, so "12-3456789" and "123456789" match; any other
            // difference, including spaces, counts as a mismatch.
            var einNoDash = rein.Replace("-", "");
            // Without an EIN column the blank EIN is already reported, so there is nothing to compare.
            if (!w2.CompanyValues.ContainsKey("EIN"))
                return;
            var w2EinNoDash = w2.CompanyValues["EIN"].Replace("-", "");
            if (w2EinNoDash == einNoDash)
                return;
            // The mismatch is reported with index 0 rather than the W2's EmpIndex.
            ValidationHelper.AddError(ref exe, "RealEIN=" + einNoDash + " W2Ein=" + w2EinNoDash, "Company EIN mismatch, please contact your payroll or accounting support team.", "Company EIN mismatch, please contact your payroll or accounting support team.", w2.Ssn, 0, false);
        }

        private void ValidateEmployeeDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
        {
            var _exe = exe;
            // badness is the wording placed before the field name, and every call here passes "a
            // blank".
            Action<string, string, string> validateNotEmpty = (field, properField, badness) =>
            {
                if (!ValidationHelper.Empty(w2.Values, field))
                    return;
                // The employee label is the first name, plus the last name when present, then a
                // masked SSN keeping the last four characters, so "123-45-6789" becomes ":
                // XXX-XX-6789".
                var name = w2.Values["ENameF"];
                if (!string.IsNullOrEmpty(w2.Values["ENameL"]))
                    name += " " + w2.Values["ENameL"];
                var ssn = "";
                if (!string.IsNullOrEmpty(w2.Values["SSN"]))
                    ssn = ": XXX-XX-" + w2.Values["SSN"].Substring(Math.Max(0, w2.Values["SSN"].Length - 4));
                ValidationHelper.AddError(ref _exe, string.Empty, "Employee " + name + ssn + " has " + badness + " " + properField, field + " Required field", w2.Ssn, w2.EmpIndex, false);
            };

            validateNotEmpty("ssn", "SSN", "a blank");
            validateNotEmpty("enamef", "First Name", "a blank");
            validateNotEmpty("enamel", "Last Name", "a blank");
            validateNotEmpty("eaddress1", "Address", "a blank");
            validateNotEmpty("ecity", "City", "a blank");
            var fullname = w2.Values["ENameF"];
            if (!string.IsNullOrEmpty(w2.Values["ENameL"]))
                fullname += " " + w2.Values["ENameL"];

            // An SSN equal to the literal "###-##-####" is also reported as blank, with the raw
            // value as the detail.
            if (w2.Values["SSN"] == "###-##-####")
                ValidationHelper.AddError(ref _exe, w2.Values["SSN"], "Employee " + fullname + " has a blank SSN", "SSN Required field", w2.Ssn, w2.EmpIndex, false);
        }

        private void ValidateWagesGreaterThanWithheld(W2 w2, ref ExecutionResult exe)
        {
            // Pairs each federal wage key with its withholding key, and both are looked up with
            // these lower-case names.
            var wagesToWithholding = new Dictionary<string, string>
            {
                {"federal wages", "federal withheld"},
                {"ss wages", "ss withheld"},
                {"medi wages", "medi withheld"}
            };

            var wages = 0.00m;
            var withholding = 0.00m;

            foreach (var x in wagesToWithholding)
            {
                // A pair with either side empty is skipped, so a withheld amount with no wages is
                // never compared.
                if (ValidationHelper.Empty(w2.Values, x.Key) || ValidationHelper.Empty(w2.Values, x.Value))
                    continue;

                wages = 0.00m;
                withholding = 0.00m;

                // decimal.Parse uses the current culture and the currency style of the cross-form
                // totals, so "$1,200.50" reads as 1200.50.
                wages = decimal.Parse(w2.Values[x.Key], NumberStyles.Currency);
                withholding = decimal.Parse(w2.Values[x.Value], NumberStyles.Currency);

                // A pair where both values are zero is skipped. Otherwise withheld must not exceed
                // wages: wages 100 with withheld 100 passes, while withheld 100.01 fails.
                if (wages == 0.00m && withholding == 0.00m)
                    continue;

                if (wages < withholding)
                    ValidationHelper.AddError(ref exe, withholding + ">" + wages, "Employee " + w2.Values["ENameF"] + " " + w2.Values["ENameL"] + ": " + x.Value + " is greater than " + x.Key, x.Value + " > " + x.Key, w2.Ssn, w2.EmpIndex, false);
            }

            // State boxes use a stricter rule: wages must be greater than withholding, so 100
            // against 100 adds an error here, though it would pass for the federal pairs.
            foreach (var s in w2.States)
            {
                wages = 0.00m;
                withholding = 0.00m;

                // Uses IsNullOrWhiteSpace, so a box holding only spaces in either amount is
                // skipped.
                if (string.IsNullOrWhiteSpace(s.StateWages) || string.IsNullOrWhiteSpace(s.StateWithheld))
                    continue;

                wages = decimal.Parse(s.StateWages, NumberStyles.Currency);
                withholding = decimal.Parse(s.StateWithheld, NumberStyles.Currency);

                if (wages == 0.00m && withholding == 0.00m)
                    continue;

                // The state code is appended directly after the withholding amount in the details,
                // for example "1000 <= 1200WI".
                if (wages <= withholding)
                    ValidationHelper.AddError(ref exe, wages + " <= " + withholding + s.State, "ERRORMESSAGE", "State wages > state withholding", w2.Ssn, w2.EmpIndex, true);
            }
        }

        /// <summary>
        /// This shows the last four SSN characters. Every W2 reaching it has a non-empty SSN; one
        /// shorter than four characters is shown whole.
        /// </summary>
        private void ValidateEmployeeConditionalRules(W2 w2, ref ExecutionResult ret)
        {
            // Unlike the label in ValidateEmployeeDataRequiredFieldsNotEmpty, this one always puts
            // a space between first and last name, even when the last name is empty.
            var fullname = w2.Values["ENameF"] + " " + w2.Values["ENameL"] + ": XXX-XX-" + w2.Values["SSN"].Substring(Math.Max(0, w2.Values["SSN"].Length - 4));

            // Special: Either Employee's US State or Employee's Country code must contain a value
            if (ValidationHelper.Empty(w2.Values, "EState") && ValidationHelper.Empty(w2.Values, "ECountry"))
            {
                ValidationHelper.AddError(ref ret, string.Empty, "Employee " + fullname + " address has invalid State.", "EState unless ECountry has a value", w2.Ssn, w2.EmpIndex, false);
            }

            // Passes both EZip* column keys exactly as written, along with the masked label for
            // the helper's messages.
            ValidationHelper.VerifyFieldIsValidZip(ref ret, w2.Values, "EZip*[xxxxx00000]", "EZip*[000000xxxx]", w2.Ssn, fullname, w2.EmpIndex);

            // Special: Extended Fields must have Name and Value
            ValidationHelper.VerifyExtendedFieldsHaveBothNamesAndValues(ref ret, w2.ExtendedValues, w2.Ssn, w2.EmpIndex);

            // Special: Employee can't have both a Foreign Zip Code and US Zip Code
            if (!ValidationHelper.Empty(w2.Values, "ECountryZip") && !ValidationHelper.Empty(w2.Values, "EZip*[xxxxx00000]"))
                ValidationHelper.AddError(ref ret, "ECountryZip: " + w2.Values["ECountryZip"] + " Zip Code: " + w2.Values["EZip*[xxxxx00000]"], "Employee " + fullname + " can't have both a US Zip and a Foreign Zip", "Can't have both a US Zip and a Foreign Zip", w2.Ssn, w2.EmpIndex, false);

            // A box whose State is empty or IN (in any case) skips every check below; IN boxes are
            // handled by ValidateLocalForIndiana instead.
            foreach (var state in w2.States)
            {
                if (string.IsNullOrEmpty(state.State) || state.State.Equals("in", StringComparison.InvariantCultureIgnoreCase))
                    continue;

                ValidationHelper.VerifyFieldIsValidState(ref ret, "state", state.State, w2.Ssn, w2.EmpIndex);

                // A box with a state code needs both a StateID and StateWages, and each missing
                // one adds its own error.
                if (string.IsNullOrEmpty(state.StateId))
                    ValidationHelper.AddError(ref ret, "State=" + state.State, "Employee " + fullname + " StateID must have a value if State has a value", "StateID must have a value if State has a value ", w2.Ssn, w2.EmpIndex, false);

                if (string.IsNullOrEmpty(state.StateWages))
                    ValidationHelper.AddError(ref ret, "State=" + state.State, "ERRORMESSAGE", "StateWages must have a value if State has a value ", w2.Ssn, w2.EmpIndex, true);
            }

            // A local box with a name needs LocalWages; LocalWithheld is not required.
            foreach (var local in w2.Locals)
            {
                if (!string.IsNullOrEmpty(local.Local))
                {
                    if (string.IsNullOrEmpty(local.LocalWages))
                        ValidationHelper.AddError(ref ret, "Local=" + local.Local, "ERRORMESSAGE", "LocalWages must have a value if Local has a value ", w2.Ssn, w2.EmpIndex, true);
                }
            }
        }

        private void ValidateLocalForIndiana(W2 w2, ref ExecutionResult ret)
        {
            // The accepted locality codes, compared ignoring case against every local box of the
            // W2.
            string[] items = { "01ADMS", "02ALLE", "03BART", "04BENT", "05BLKF", "06BOON", "07BRWN", "08CARR", "09CASS", "10CLRK", "11CLAY", "12CLIN", "13CRWF", "14DAVI", "15DEAR", "16DECA", "17DEKA", "18DELA", "19DUBO", "20ELKH", "21FAYE", "22FLYD", "23FOUN", "24FRNK", "25FULT", "26GIBS", "27GRNT", "28GREE", "29HAMI", "30HANC", "31HARR", "32HEND", "33HENR", "34HOWR", "35HUNT", "36JACK", "37JASP", "38JAY", "39JEFF", "40JENN", "41JOHN", "42KNOX", "43KOSC", "44LAGR", "45LAKE", "46LAPO", "47LAWR", "48MADI", "49MARI", "50MARS", "51MART", "52MIAM", "53MONR", "54MONT", "55MORG", "56NEWT", "57NOBL", "58OHIO", "59ORAN", "60OWEN", "61PARK", "62PERR", "63PIKE", "64PORT", "65POSE", "66PULA", "67PUTN", "68RAND", "69RIPL", "70RUSH", "71STJO", "72SCOT", "73SHEL", "74SPEN", "75STAR", "76STEU", "77SULL", "78SWIT", "79TIPP", "80TIPT", "81UNIO", "82VAND", "83VERM", "84VIGO", "85WABA", "86WARR", "87WARR", "88WASH", "89WAYN", "90WELL", "91WHIT", "92WHTL", "02ALIC" };
            var locals = w2.Locals;

            // A W2 with no state boxes needs no locality.
            if (w2.States.Count() == 0)
                return;

            // A state box with a null State is not IN.
            if (w2.States.Any(x => string.Equals(x.State, "IN", StringComparison.CurrentCultureIgnoreCase)))
            {
                // Any local box with a listed code satisfies the rule, even one linked to the
                // other state box, and a null Local never matches.
                if (!locals.Any(x => items.Contains(x.Local, StringComparer.CurrentCultureIgnoreCase)))
                    ValidationHelper.AddError(ref ret, "SSN=" + w2.Ssn, "Incorrect or missing locality for state with SSN " + w2.Ssn, "If E1State* = IN, E1Local* must have one of the IN County names (seelist)", w2.Ssn, w2.EmpIndex, false);
            }
        }

        /// <summary>
        /// Returns a collection of W2 objects for the W2's in the transport
        /// </summary>
        private List<W2> _coolateW2s(Form[] forms, ref ExecutionResult exe)
        {
            // A list of pairs keeps W2s in creation order, which follows the SSN sort below.
            var ssnToW2 = new List<KeyValuePair<string, W2>>();
            W2 last = null;

            // Rows from every W-2_SSA form are merged and sorted by SSN text. Rows without an SSN
            // cell sort first under the empty string, and OrderBy keeps the original order among
            // equal SSNs.
            var acc = from form in forms
                      where form.Name != null && form.Name.Equals("W-2_SSA", StringComparison.InvariantCultureIgnoreCase)
                      from row in form.Rows
                      where row != null
                      orderby (row.HasCell("SSN") ? row["SSN"].Value : "")
                      select row;

            // Filled from the first row with Id 0 only; any later Id 0 rows are skipped.
            Dictionary<string, string> companyValues = null;
            // Holds the Id of the last row accepted into a W2. It tells consecutive rows of one
            // employee apart from the same SSN appearing again elsewhere.
            var previousIndex = 0;
            foreach (var subject in acc)
            {
                if (subject == null)
                    continue;

                if (subject.Id == 0)
                {
                    if (companyValues == null)
                    {
                        // The case-insensitive comparer lets checks look up company fields in any
                        // case; a repeated column name in the row would make Add throw.
                        companyValues = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

                        // Cells are indexed from 1 to Length inclusive.
                        for (var i = 1; i <= subject.Length; ++i)
                        {
                            var cell = subject[i];
                            companyValues.Add(cell.ColumnName, cell.Value);
                        }
                    }

                    continue;
                }

                // Rows with no SSN cell or an empty SSN are reported with their Id and left out of
                // every W2.
                if (!subject.HasCell("SSN"))
                {
                    ValidationHelper.AddError(ref exe, "", string.Format("{0} {1} has a blank Social Security Number", subject["ENameF"].Value, subject["ENameL"].Value), "Required SSN", "", subject.Id, false);
                    continue;
                }

                var ssn = subject["SSN"].Value;

                if (string.IsNullOrEmpty(ssn))
                {
                    ValidationHelper.AddError(ref exe, "", string.Format("{0} {1} has a blank Social Security Number", subject["ENameF"].Value, subject["ENameL"].Value), "Required SSN", "", subject.Id, false);
                    continue;
                }

                W2 w2 = null;

                // Reuses the previous W2 only when its Equals accepts this SSN string. Since rows
                // are sorted, only the last W2 needs checking.
                if (last != null && last.Equals(ssn))
                {
                    w2 = last;
                }

                var newW2 = false;
                // A repeated SSN on a row whose Id does not follow the previous accepted row may
                // be a duplicate. The exceptions are 000-00-0000 and 999-99-9999, which always
                // merge into the previous W2.
                if (w2 != null && subject.Id != previousIndex + 1 && ssn != "000-00-0000" && ssn != "999-99-9999")
                {
                    // When either Employment Code is empty or both match, the row counts as a
                    // duplicate. For example, rows 5 and 9 sharing an SSN and code add this error
                    // and row 9 is dropped; with different codes a new W2 starts instead.
                    if (string.IsNullOrEmpty(w2.Values["Employment Code"]) || string.IsNullOrEmpty(subject["Employment Code"].Value) || w2.Values["Employment Code"] == subject["Employment Code"].Value)
                    {
                        ValidationHelper.AddError(ref exe, "", string.Format("Duplicate SSN's found for {0} {1}: {2} Contact Support at (555) 555-0100.", w2.Values["ENameF"], w2.Values["ENameL"], ssn), "Noncontingent SSN",
                                                   ssn, subject.Id, false, null);

                        continue;
                    }
                    else
                        w2 = null;
                }

                if (w2 == null)
                {
                    // CompanyValues is set to the same dictionary object for every W2, not a copy.
                    w2 = new W2();
                    // Without a company row the W2 keeps its own empty company values.
                    if (companyValues != null)
                        w2.CompanyValues = companyValues;
                    w2.Ssn = ssn;
                    w2.EmpIndex = subject.Id;
                    newW2 = true;
                }

                // Updated for merged rows too, so rows 5, 6 and 7 with one SSN all chain onto one
                // W2.
                previousIndex = subject.Id;

                // Each row gets fresh first and second state and local boxes, linked in pairs so a
                // state knows its local and back; W2Name gives each box its column prefix.
                var firstState = new StateBox();
                var secondState = new StateBox();

                var firstLocal = new LocalBox();
                var secondLocal = new LocalBox();

                firstState.AssociatedLocal = firstLocal;
                secondState.AssociatedLocal = secondLocal;

                firstLocal.AssociatedState = firstState;
                secondLocal.AssociatedState = secondState;

                firstState.W2Name = "E1State";
                secondState.W2Name = "E2State";
                firstLocal.W2Name = "E1Local";
                secondLocal.W2Name = "E2Local";

                // look for extended fields in the same iteration
                var ext = new Dictionary<string, ExtendedBox>();

                for (var i = 1; i <= subject.Length; ++i)
                {
                    var cell = subject[i];

                    // In box 12 and 14 columns, a name ending in 1 holds the entry's name. Any
                    // other ending holds the value, stored under the key with its last character
                    // changed to 1, so "12a1" and "12a2" fill one ExtendedBox keyed "12a1". Empty
                    // cells are skipped, and these columns never reach Values.
                    if (cell.ColumnName.StartsWith("12") || cell.ColumnName.StartsWith("14"))
                    {
                        if (!string.IsNullOrEmpty(cell.Value))
                        {
                            if (cell.ColumnName.EndsWith("1"))
                            {
                                if (!ext.ContainsKey(cell.ColumnName))
                                    ext.Add(cell.ColumnName, new ExtendedBox());
                                ext[cell.ColumnName].Name = cell.Value;
                            }
                            else
                            {
                                var key = cell.ColumnName.Substring(0, cell.ColumnName.Length - 1) + "1";
                                if (!ext.ContainsKey(key))
                                    ext.Add(key, new ExtendedBox());
                                ext[key].Value = cell.Value;
                            }
                        }
                        continue;
                    }

                    // The digit after E picks the box, and the rest, lower-cased, picks the field:
                    // "E2StateWages" gives index 2 and "statewages". An E1 or E2 column with any
                    // other suffix is dropped, and none of these columns reach Values.
                    if (cell.ColumnName.StartsWith("E1") || cell.ColumnName.StartsWith("E2"))
                    {
                        var val = cell.ColumnName.ToLower();
                        // Only "1" or "2" can reach int.Parse here, since the prefix check allows
                        // nothing else.
                        var index = int.Parse(val.Substring(1, 1));
                        var curState = index == 1 ? firstState : secondState;
                        var curLocal = index == 1 ? firstLocal : secondLocal;

                        val = val.Substring(2);

                        switch (val)
                        {
                            case "state":
                                curState.State = cell.Value;
                                break;
                            case "stateid":
                                curState.StateId = cell.Value;
                                break;
                            case "statewages":
                                curState.StateWages = cell.Value;
                                break;
                            case "statewithheld":
                                curState.StateWithheld = cell.Value;
                                break;
                            case "local":
                                curLocal.Local = cell.Value;
                                break;
                            case "localwages":
                                curLocal.LocalWages = cell.Value;
                                break;
                            case "localwithheld":
                                curLocal.LocalWithheld = cell.Value;
                                break;
                        }
                        continue;
                    }

                    // Only the row that created the W2 fills Values; merged rows add boxes and
                    // extended entries, but their other cells are ignored.
                    if (newW2)
                    {
                        w2.Values.Add(cell.ColumnName, cell.Value);
                    }
                }

                // Boxes that IsEmpty reports as empty are left out, so a merged row adds only the
                // boxes it filled.
                if (!firstState.IsEmpty())
                    w2.States.Add(firstState);
                if (!secondState.IsEmpty())
                    w2.States.Add(secondState);

                if (!firstLocal.IsEmpty())
                    w2.Locals.Add(firstLocal);
                if (!secondLocal.IsEmpty())
                    w2.Locals.Add(secondLocal);

                // ExtendedValues maps each key to a list, so merged rows can each add an entry
                // under the same key.
                foreach (var x in ext)
                {
                    if (!w2.ExtendedValues.ContainsKey(x.Key))
                        w2.ExtendedValues.Add(x.Key, new List<ExtendedBox>());

                    w2.ExtendedValues[x.Key].Add(x.Value);
                }

                // Only new W2s are recorded and become last; merged rows update the W2 already in
                // the list.
                if (newW2)
                {
                    ssnToW2.Add(new KeyValuePair<string, W2>(w2.Ssn, w2));
                    last = w2;
                }
            }

            // The SSN keys are dropped, and the caller gets the W2s in creation order.
            return ssnToW2.Select(x => x.Value).ToList();
        }


        /// <summary>
        /// HasForm decides from the transport's forms whether this validator handles it.
        /// </summary>
        protected override bool ShouldUseProvider(Transport trans)
        {
            return HasForm(trans, "w-2_ssa");
        }

        /// <summary>
        /// Because they are declared inside the class, the Action and Func names in this class
        /// resolve to these delegates rather than the System types imported above.
        /// </summary>
        public delegate void Action<T, T2>(T t, T2 t2);

        public delegate void Action<T, T2, T3>(T t, T2 t2, T3 t3);

        public delegate R Func<T, out R>(T t);
    }
}
