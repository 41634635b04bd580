/*
 * Checks a transport's W-2_SSA rows in three stages. First, the rows are merged into one W2 object
 * per employee. Next, each W2 is checked on its own. Last, the column totals are reconciled with
 * the first row of a W-3_SSA form. _coolateW2s sorts rows by SSN, keeps the first Id 0 row as
 * shared company values, and either folds same-SSN rows together or reports them as duplicates.
 * Every check adds its errors to one ExecutionResult through ref parameters instead of stopping at
 * the first failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Bratalin.Forms.History;

using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

using Bratalin.Validator.Chaining;
using Bratalin.Validator.Filing;
using Bratalin.Validator.Supplemental;

namespace Bratalin.Validator.Supplemental.FY2015
{
    public class W2SupplementaryValidator : SupplementaryValidator
    {
        /// <summary>
        /// Coalescing runs first because every later check reads W2 objects. Cross-form totals run
        /// last because they need the full list. With no W2s, the company checks never run.
        /// </summary>
        public override ExecutionResult Run(TransportProvider trans, OutputBase output)
        {
            ExecutionResult ret = new ExecutionResult();
            ret.NoMapping = false;
            ret.NoTransport = false;

            var transport = trans.Load();

            var forms = transport.Forms;

            var w2s = _coolateW2s(forms, ref ret);

            // This flag is set after the first W2. The company values come from one shared company
            // row, so checking them per employee would repeat the same errors.
            var companyValidated = false;

            // hasEmpCount is computed from the transport header but is not read again in
            // this method.
            var hasEmpCount = transport.Header?.SelectSingleNode("//xd[@n='IN_EMPCOUNT']") != null || transport.Header?.SelectSingleNode("//ExtendedData[contains(ExtendedName,'IN_EMPCOUNT')]") != null;
            foreach (var w2 in w2s)
            {
                if (!companyValidated)
                {
                    ValidateCompanyDataRequiredFieldsNotEmpty(w2, ref ret);
                    ValidateCompanyEinMatches(w2, transport.Ein, ref ret);
                    companyValidated = true;
                }
                // Each of these checks only adds errors to ret and never reads it, so their order
                // does not change which errors are produced.
                ValidateLocalForIndiana(w2, ref ret);
                ValidateWagesGreaterThanWithheld(w2, ref ret);
                ValidateEmployeeDataRequiredFieldsNotEmpty(w2, ref ret);
                ValidateEmployeeConditionalRules(w2, ref ret);
            }

            // This runs once, after the loop. It also receives the raw forms, because the W-3_SSA
            // form is looked up there.
            ValidateCrossFormRules(w2s, forms, ref ret);

            return ret;
        }

        /// <summary>
        /// For each of thirteen box names, sums that box over every W2 and compares the total with
        /// the column of the same name on the first row of the first W-3_SSA form.
        /// </summary>
        private void ValidateCrossFormRules(List<W2> w2s, Form[] forms, ref ExecutionResult ret)
        {
            // A lambda cannot capture a ref parameter, so the lambda below adds its errors through
            // this local instead.
            ExecutionResult r = ret;

            // Null or whitespace-only text gives null, which callers treat as 0. Any other text
            // goes through decimal.Parse with currency styles in the current culture, so
            // non-numeric text throws instead of being skipped.
            Func<String, decimal?> _getNum = p => p == null || String.IsNullOrEmpty(p.Trim()) ? default(decimal?) : decimal.Parse(p, NumberStyles.Currency);
            // summer names the W2 field to total and compare names the W-3_SSA column. Four summer
            // names are special: they add up every state or local box instead of reading
            // w2.Values.
            Action<string, string> _verf = (summer, compare) =>
            {
                decimal all = default(decimal);
                foreach (W2 w2 in w2s)
                {
                    // A W2 can hold several state boxes. Their wages are summed, and a blank box
                    // counts as 0.
                    if (summer == "State Wages")
                    {
                        decimal subStateSum = default(decimal);
                        foreach (StateBox sttbx in w2.States)
                        {
                            subStateSum += _getNum(sttbx.StateWages) ?? 0;
                        }
                        all += subStateSum;
                    }
                    else if (summer == "State Withheld")
                    {
                        decimal subStateSum = default(decimal);
                        foreach (StateBox sttbx in w2.States)
                        {
                            subStateSum += _getNum(sttbx.StateWithheld) ?? 0;
                        }
                        all += subStateSum;
                    }
                    else if (summer == "Local Wages")
                    {
                        decimal subLocalSum = default(decimal);
                        foreach (LocalBox lclbx in w2.Locals)
                        {
                            subLocalSum += _getNum(lclbx.LocalWages) ?? 0;
                        }
                        all += subLocalSum;
                    }
                    else if (summer == "Local Withheld")
                    {
                        decimal subLocalSum = default(decimal);
                        foreach (LocalBox lclbx in w2.Locals)
                        {
                            subLocalSum += _getNum(lclbx.LocalWithheld) ?? 0;
                        }
                        all += subLocalSum;
                    }
                    else
                    {
                        // Any other name is read from w2.Values by that exact name.
                        all += _getNum(w2.Values[summer]) ?? 0;
                    }
                }

                Form w3ssa = null;

                // Only the first form named w-3_ssa, in any letter case, is used. Later ones are
                // ignored.
                foreach (Form form in forms)   //Locate W-3SSA
                {
                    if ("w-3_ssa".Equals(form.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        w3ssa = form;
                        break;
                    }
                }

                // Without a W-3_SSA form, or with one that has no rows, there is nothing to reconcile,
                // so no error is added.
                if (w3ssa == null || w3ssa.Rows.Length == 0)
                    return;

                // Only the first row is read. A blank W-3 value counts as 0, so it matches a W2
                // total of 0.
                decimal comp = _getNum(w3ssa.Rows[0][compare].Value) ?? 0;

                // Example, in a culture that uses "," for grouping: two W2s with Federal Wages
                // "1000" and "2,500.50" give all = 3500.50. A W-3 value of "3500.50" passes, but
                // "3500" adds the error "3500.50 != 3500".
                if (comp != all)
                    ValidationHelper.AddError(ref r, $"{all} != {comp}", "ERRORMESSAGE", $"{compare} from W-3_SSA.xml must equal total of all {summer} on W-2_SSA.xml", "", -1, true);
            };

            // Each call checks one box on its own, so a mismatch in one box does not stop the
            // remaining checks.
            _verf("Federal Wages", "Federal Wages");
            _verf("SS Wages", "SS Wages");
            _verf("Medi Wages", "Medi Wages");
            _verf("Federal Withheld", "Federal Withheld");
            _verf("SS Withheld", "SS Withheld");
            _verf("SS Tips", "SS Tips");
            _verf("Dependent Care Benefits", "Dependent Care Benefits");
            _verf("Nonqualified Plans", "Nonqualified Plans");
            _verf("State Wages", "State Wages");
            _verf("State Withheld", "State Withheld");
            _verf("Local Wages", "Local Wages");
            _verf("Local Withheld", "Local Withheld");
            _verf("Medi Withheld", "Medi Withheld");
        }

        /// <summary>
        /// Checks six company columns. Each missing column adds its own error, tagged with the SSN
        /// and index of the W2 passed in.
        /// </summary>
        private void ValidateCompanyDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
        {
            var ret = exe;
            Action<string, string> _validateNotEmpty = (field, properField) =>
            {
                // A CompanyValues dictionary built from a company row ignores case in its keys, so
                // a lowercase name such as "ein" finds a column such as "EIN".
                if (ValidationHelper.Empty(w2.CompanyValues, field))
                { //Fail
                    ValidationHelper.AddError(ref ret, String.Empty, "Company " + properField + " cannot be blank.", field + " Required field", w2.Ssn, w2.EmpIndex, false);
                    // This return leaves only the lambda, so the next field is still checked.
                    return;
                }
            };

            _validateNotEmpty("ein", "EIN (Employer Identification Number)");
            _validateNotEmpty("cname", "Name");
            _validateNotEmpty("caddress1", "Address");
            _validateNotEmpty("ccity", "City");
            _validateNotEmpty("cstate", "State");
            _validateNotEmpty("czip[xxxxx00000]", "Zip Code");
        }

        /// <summary>
        /// Compares the W2's company EIN with the transport EIN after removing dashes from both, so
        /// "12-3456789" and "123456789" match. A null transport EIN skips the check.
        /// </summary>
        private void ValidateCompanyEinMatches(W2 w2, string rein, ref ExecutionResult exe)
        {
            if (rein == null) { return; }
            string realEin = rein.Replace("-", "");
            // Without an EIN column the blank EIN is already reported, so there is nothing to compare.
            if (!w2.CompanyValues.ContainsKey("EIN")) { return; }
            //Validate w2 ein
            string w2Ein = w2.CompanyValues["EIN"].Replace("-", "");
            if (w2Ein == realEin)
                return;

            // This error uses index 0 instead of the W2's EmpIndex.
            ValidationHelper.AddError(ref exe, "RealEIN=" + realEin + " W2Ein=" + w2Ein, "Company EIN mismatch, please contact your payroll or accounting support team.", "Company EIN mismatch, please contact your payroll or accounting support team.", w2.Ssn, 0, false);
        }

        /// <summary>
        /// Checks five required employee columns. Each failure is reported separately with the
        /// employee's name and a masked SSN. The placeholder SSN text is then reported as blank
        /// too.
        /// </summary>
        private void ValidateEmployeeDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
        {
            var ret = exe;
            Action<string, string, String> _validateNotEmpty = (field, properField, badness) =>
            {
                if (ValidationHelper.Empty(w2.Values, field))
                {
                    //Fail
                    var indivdualName = w2.Values["ENameF"];

                    // The last name is added only when present, so a missing last name leaves just
                    // the first name in the message.
                    if (!String.IsNullOrEmpty(w2.Values["ENameL"]))
                    {
                        indivdualName += " " + w2.Values["ENameL"];
                    }

                    var indivdualSsns = "";

                    if (!String.IsNullOrEmpty(w2.Values["SSN"]))
                    {
                        // Only the last four SSN characters go into the message. An SSN shorter
                        // than four characters goes in whole.
                        indivdualSsns += ": XXX-XX-" + w2.Values["SSN"].Substring(Math.Max(0, w2.Values["SSN"].Length - 4));
                    }

                    ValidationHelper.AddError(ref ret, String.Empty, "Employee " + indivdualName + indivdualSsns + " has " + badness + " " + properField, field + " Required field", w2.Ssn, w2.EmpIndex, false);
                    return;
                }
            };

            _validateNotEmpty("ssn", "SSN", "a blank");
            _validateNotEmpty("enamef", "First Name", "a blank");
            _validateNotEmpty("enamel", "Last Name", "a blank");
            _validateNotEmpty("eaddress1", "Address", "a blank");
            _validateNotEmpty("ecity", "City", "a blank");

            // Builds the same display name as inside the lambda, for the placeholder-SSN error
            // below.
            var fullName = w2.Values["ENameF"];

            if (!String.IsNullOrEmpty(w2.Values["ENameL"]))
            {
                fullName += " " + w2.Values["ENameL"];
            }

            // This is an exact match. The placeholder is non-empty text, so it gets its own
            // blank-SSN error here.
            if (w2.Values["SSN"] == "###-##-####")
            {
                ValidationHelper.AddError(ref ret, w2.Values["SSN"], "Employee " + fullName + " has a blank SSN", "SSN Required field", w2.Ssn, w2.EmpIndex, false);
            }
        }

        /// <summary>
        /// The three federal pairs fail only when withholding is greater than wages. A state box
        /// also fails when the two are equal. Each pair is checked only when both values are
        /// present, and a pair where both are 0 is skipped.
        /// </summary>
        private void ValidateWagesGreaterThanWithheld(W2 w2, ref ExecutionResult exe)
        {
            // Maps each wage key to its withholding key. Both keys also appear as text in the
            // error message.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            dict.Add("federal wages", "federal withheld");
            dict.Add("ss wages", "ss withheld");
            dict.Add("medi wages", "medi withheld");

            decimal cwage = default(decimal);
            decimal cwh = default(decimal);

            foreach (var kvp in dict)
            {
                if (!ValidationHelper.Empty(w2.Values, kvp.Key) && !ValidationHelper.Empty(w2.Values, kvp.Value))
                {
                    cwage = default(decimal);
                    cwh = default(decimal);

                    // decimal.Parse uses the current culture with currency styles, as the cross-form
                    // totals do, so a value like "$1,000" reads as 1000.
                    cwage = decimal.Parse(w2.Values[kvp.Key], NumberStyles.Currency);
                    cwh = decimal.Parse(w2.Values[kvp.Value], NumberStyles.Currency);
                    // Both at 0 is skipped. A single 0 is still compared, so wages 0 with withheld
                    // 5 is reported.
                    if (cwage == 0 && cwh == 0)
                        continue;

                    if (cwage < cwh)
                    {
                        ValidationHelper.AddError(ref exe, cwh.ToString() + ">" + cwage.ToString(), "Employee " + w2.Values["ENameF"] + " " + w2.Values["ENameL"] + ": " + kvp.Value + " is greater than " + kvp.Key, kvp.Value + " > " + kvp.Key, w2.Ssn, w2.EmpIndex, false);
                    }
                }
            }

            // State boxes are tested with IsNullOrWhiteSpace on the raw strings. As above, text
            // that is not a number makes decimal.Parse throw.
            foreach (var state in w2.States)
            {
                cwage = default(decimal);
                cwh = default(decimal);

                if (!String.IsNullOrWhiteSpace(state.StateWages) && !String.IsNullOrWhiteSpace(state.StateWithheld))
                {
                    cwage = decimal.Parse(state.StateWages, NumberStyles.Currency);
                    cwh = decimal.Parse(state.StateWithheld, NumberStyles.Currency);
                    if (cwage == 0 && cwh == 0)
                        continue;

                    // Example: state wages 100 with withheld 100 is reported here, while the same
                    // values pass for the federal pairs.
                    if (cwage <= cwh)
                    {
                        ValidationHelper.AddError(ref exe, cwage.ToString() + " <= " + cwh.ToString() + state.State, "ERRORMESSAGE", "State wages > state withholding", w2.Ssn, w2.EmpIndex, true);
                    }
                }
            }
        }

        /// <summary>
        /// Applies address and box rules that depend on other fields. State and Zip are required
        /// unless ECountry has a value, a US zip and a foreign zip cannot both be set, and each
        /// named state or local box needs its companion values.
        /// </summary>
        private void ValidateEmployeeConditionalRules(W2 w2, ref ExecutionResult ret)
        {
            // Shows the last four SSN characters, or a shorter SSN whole. Coalescing only puts
            // rows with a non-empty SSN into a W2.
            var indivdualName = w2.Values["ENameF"] + " " + w2.Values["ENameL"] + ": XXX-XX-" + w2.Values["SSN"].Substring(Math.Max(0, w2.Values["SSN"].Length - 4));

            if (ValidationHelper.Empty(w2.Values, "EState") && ValidationHelper.Empty(w2.Values, "ECountry"))
            {
                ValidationHelper.AddError(ref ret, String.Empty, "Employee " + indivdualName + " address has invalid State.", "EState unless ECountry has a value", w2.Ssn, w2.EmpIndex, false);
            }

            if (ValidationHelper.Empty(w2.Values, "EZip*[xxxxx00000]") && ValidationHelper.Empty(w2.Values, "ECountry"))
            {
                ValidationHelper.AddError(ref ret, String.Empty, "Employee " + indivdualName + " address has an invalid Zip Code", "EZip*[xxxxx00000] unless ECountry has a value", w2.Ssn, w2.EmpIndex, false);
            }

            // The zip check uses the masked name in its messages. The extended boxes checked next
            // were paired by name and value during coalescing.
            ValidationHelper.VerifyFieldIsValidZip(ref ret, w2.Values, "EZip*[xxxxx00000]", "EZip*[000000xxxx]", w2.Ssn, indivdualName, w2.EmpIndex);
            ValidationHelper.VerifyExtendedFieldsHaveBothNamesAndValues(ref ret, w2.ExtendedValues, w2.Ssn, w2.EmpIndex);

            if (!ValidationHelper.Empty(w2.Values, "ECountryZip") && !ValidationHelper.Empty(w2.Values, "EZip*[xxxxx00000]"))
            {
                ValidationHelper.AddError(ref ret, "ECountryZip: " + w2.Values["ECountryZip"] + " Zip Code: " + w2.Values["EZip*[xxxxx00000]"], "Employee " + indivdualName + "can't have both a US Zip and a Foreign Zip", "Can't have both a US Zip and a Foreign Zip", w2.Ssn, w2.EmpIndex, false);
            }

            foreach (StateBox stateBox in w2.States)
            {
                // Boxes with no state are skipped here, and so are IN boxes in any letter case. As
                // a result, IN gets no state code, StateID or StateWages check in this method;
                // ValidateLocalForIndiana checks IN localities separately.
                if (!String.IsNullOrEmpty(stateBox.State) && !stateBox.State.Equals("in", StringComparison.InvariantCultureIgnoreCase))
                {
                    ValidationHelper.VerifyFieldIsValidState(ref ret, "state", stateBox.State, w2.Ssn, w2.EmpIndex);

                    if (String.IsNullOrEmpty(stateBox.StateId))
                    {
                        ValidationHelper.AddError(ref ret, "State=" + stateBox.State, "Employee " + indivdualName + " StateID must have a value if State has a value", "StateID must have a value if State has a value ", w2.Ssn, w2.EmpIndex, false);
                    }

                    if (String.IsNullOrEmpty(stateBox.StateWages))
                    {
                        ValidationHelper.AddError(ref ret, "State=" + stateBox.State, "ERRORMESSAGE", "StateWages must have a value if State has a value ", w2.Ssn, w2.EmpIndex, true);
                    }
                }
            }

            // A local box needs wages only when it names a locality. A box with wages but no
            // locality passes.
            foreach (LocalBox localBox in w2.Locals)
            {
                if (!String.IsNullOrEmpty(localBox.Local) && String.IsNullOrEmpty(localBox.LocalWages))
                {
                    ValidationHelper.AddError(ref ret, "Local=" + localBox.Local, "ERRORMESSAGE", "LocalWages must have a value if Local has a value ", w2.Ssn, w2.EmpIndex, true);
                }
            }
        }

        /// <summary>
        /// When any state box is IN, at least one local box on the same W2 must name a locality
        /// from lookups. The match does not have to be in the box linked to the IN state. Example:
        /// E1State "in" with E1Local "45lake" passes, because both comparisons ignore case. Having
        /// no local boxes at all fails.
        /// </summary>
        private void ValidateLocalForIndiana(W2 w2, ref ExecutionResult ret)
        {
            string[] lookups = { "01ADMS", "02ALLE", "03BART", "04BENT", "05BLKF", "06BOON", "07BRWN", "08CARR", "09CASS", "10CLRK", "11CLAY", "12CLIN", "13CRWF", "14DAVI", "15DEAR", "16DECA", "17DEKA", "18DELA", "19DUBO", "20ELKH", "21FAYE", "22FLYD", "23FOUN", "24FRNK", "25FULT", "26GIBS", "27GRNT", "28GREE", "29HAMI", "30HANC", "31HARR", "32HEND", "33HENR", "34HOWR", "35HUNT", "36JACK", "37JASP", "38JAY", "39JEFF", "40JENN", "41JOHN", "42KNOX", "43KOSC", "44LAGR", "45LAKE", "46LAPO", "47LAWR", "48MADI", "49MARI", "50MARS", "51MART", "52MIAM", "53MONR", "54MONT", "55MORG", "56NEWT", "57NOBL", "58OHIO", "59ORAN", "60OWEN", "61PARK", "62PERR", "63PIKE", "64PORT", "65POSE", "66PULA", "67PUTN", "68RAND", "69RIPL", "70RUSH", "71STJO", "72SCOT", "73SHEL", "74SPEN", "75STAR", "76STEU", "77SULL", "78SWIT", "79TIPP", "80TIPT", "81UNIO", "82VAND", "83VERM", "84VIGO", "85WABA", "86WARR", "87WARR", "88WASH", "89WAYN", "90WELL", "91WHIT", "92WHTL", "02ALIC" };

            var stateWH = w2.Locals;

            if (w2.States.Count == 0)
            {
                return;
            }

            // A state box with a null State is not IN.
            if (w2.States.Any(x => String.Equals(x.State, "IN", StringComparison.CurrentCultureIgnoreCase)))
            {
                if (!stateWH.Any(x => lookups.Contains(x.Local, StringComparer.CurrentCultureIgnoreCase)))
                {
                    ValidationHelper.AddError(ref ret, "SSN=" + w2.Ssn, "Incorrect or missing locality for state with SSN " + w2.Ssn, "If E1State* = IN, E1Local* must have one of the IN County names (seelist)", w2.Ssn, w2.EmpIndex, false);
                }
            }
        }

        /// <summary>
        /// Builds the W2 list from every W-2_SSA row. A row with Id 0 supplies company values, and
        /// a row without an SSN is reported and dropped. A row whose SSN matches the previous W2 is
        /// merged into it, split off as a new W2, or reported as a duplicate.
        /// </summary>
        private List<W2> _coolateW2s(Form[] forms, ref ExecutionResult exe)
        {
            // W2s are stored in the order they are first created, which follows the SSN sort. Only
            // the W2s are returned.
            List<KeyValuePair<string, W2>> wids = new List<KeyValuePair<string, W2>>();
            W2 last = null;

            // Rows without an SSN cell sort as empty text, ahead of real SSNs. OrderBy is stable,
            // so rows with equal SSNs keep their form and row order, and same-SSN rows end up
            // adjacent.
            var accum = forms.Where(x => x.Name != null && x.Name.Equals("W-2_SSA", StringComparison.InvariantCultureIgnoreCase)).SelectMany(x => x.Rows).Where(x => x != null).OrderBy(x => x.HasCell("SSN") ? x["SSN"].Value : "");

            // This is filled from the first Id 0 row only; later Id 0 rows are skipped. Because of
            // the sort, employees that sort before the company row get no company values.
            Dictionary<string, string> comp = null;

            int lastEmpIndex = 0;
            foreach (var row in accum)
            {
                if (row != null)
                {
                    if (row.Id == 0)
                    {
                        if (comp == null)
                        {
                            comp = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
                            // Cells are indexed from 1 through row.Length. Two column names that
                            // differ only in case would make Add throw, because the dictionary
                            // ignores case.
                            for (int p = 1; p <= row.Length; ++p)
                            {
                                var cell = row[p];

                                comp.Add(cell.ColumnName, cell.Value);
                            }
                        }
                        continue;
                    }

                    // Missing and empty SSNs are both reported with row.Id as the index and no
                    // SSN. Such a row adds nothing to any W2.
                    if (!row.HasCell("SSN"))
                    {
                       ValidationHelper.AddError(ref exe,"",
                            string.Format("{0} {1} has a blank Social Security Number", row["ENameF"].Value, row["ENameL"].Value), "Required SSN", "", row.Id, false);

                        continue;
                    }

                    var ssn = row["SSN"].Value;
                    if (string.IsNullOrEmpty(ssn))
                    {
                        ValidationHelper.AddError(ref exe,"",
                            string.Format("{0} {1} has a blank Social Security Number", row["ENameF"].Value, row["ENameL"].Value), "Required SSN", "", row.Id, false);

                        continue;
                    }
                    // Only the most recently created W2 can take a merge, and W2.Equals against
                    // the SSN string decides whether it matches. Because rows are sorted, it is
                    // the only earlier W2 that can share this SSN.
                    W2 w2 = null;
                    if (last != null && last.Equals(ssn))
                        w2 = last;

                    bool shouldAdd = false;
                    // A same-SSN row whose Id is one more than the last row merges without checks.
                    // A non-adjacent row becomes a new W2 if both rows have different non-empty
                    // Employment Codes; otherwise it is reported as a duplicate and dropped.
                    // Example: Ids 5 and 6 merge. Ids 5 and 9 with codes "A" and "B" become two
                    // W2s, but with equal or blank codes Id 9 is reported. The two placeholder
                    // SSNs always merge.
                    if (w2 != null && row.Id != lastEmpIndex + 1 && ssn != "000-00-0000" && ssn != "999-99-9999")
                    {
                        //Check Employment Code
                        if (!String.IsNullOrEmpty(w2.Values["Employment Code"]) && !String.IsNullOrEmpty(row["Employment Code"].Value) && w2.Values["Employment Code"] != row["Employment Code"].Value) //Employement Bands
                        {
                            w2 = null;
                        }
                        else
                        {
                            ValidationHelper.AddError(ref exe,"",
                                string.Format("Duplicate SSN's found for {0} {1}: {2} Contact Support at (555) 010-0100.", w2.Values["ENameF"], w2.Values["ENameL"], ssn), "Noncontingent SSN", ssn, row.Id, false, null);
                                continue;
                        }
                    }

                    if (w2 == null)
                    {
                        w2 = new W2();
                        // Without a company row the W2 keeps its own empty company values.
                        if (comp != null) w2.CompanyValues = comp;
                        w2.Ssn = ssn;
                        w2.EmpIndex = row.Id;
                        shouldAdd = true;
                    }

                    // This is updated for merged rows too, so a run of consecutive Ids keeps
                    // merging.
                    lastEmpIndex = row.Id;

                    // Each row gets fresh boxes for its E1 and E2 columns. Each state box is
                    // linked both ways to the local box with the same number.
                    StateBox sttbx1 = new StateBox();
                    StateBox sttbx2 = new StateBox();
                    LocalBox lclbx1 = new LocalBox();
                    LocalBox lclbx2 = new LocalBox();
                    sttbx1.AssociatedLocal = lclbx1;
                    sttbx2.AssociatedLocal = lclbx2;
                    lclbx1.AssociatedState = sttbx1;
                    lclbx2.AssociatedState = sttbx2;

                    sttbx1.W2Name = "E1State";
                    sttbx2.W2Name = "E2State";
                    lclbx1.W2Name = "E1Local";
                    lclbx2.W2Name = "E2Local";

                    // Collects this row's extended box pairs, keyed by the column name that ends
                    // in 1.
                    var exvals = new Dictionary<string, ExtendedBox>();

                    for (int q = 1; q <= row.Length; ++q)
                    {
                        var cell = row[q];

                        // Columns starting with 12 or 14 hold extended boxes. A name ending in 1
                        // carries the box name; any other ending carries the value for the column
                        // whose last character is replaced by 1. Example: "12a1" = "D" and "12a2"
                        // = "500" give one box keyed "12a1" with Name D and Value 500. These
                        // columns never reach w2.Values.
                        if (cell.ColumnName.StartsWith("12") || cell.ColumnName.StartsWith("14"))
                        {
                            if (!String.IsNullOrEmpty(cell.Value))
                            {
                                if (cell.ColumnName.EndsWith("1"))
                                {
                                    if (!exvals.ContainsKey(cell.ColumnName))
                                    {
                                        exvals.Add(cell.ColumnName, new ExtendedBox());
                                    }

                                    exvals[cell.ColumnName].Name = cell.Value;
                                }
                                else
                                {
                                    var tocheck = cell.ColumnName.Substring(0, cell.ColumnName.Length - 1) + "1";

                                    if (!exvals.ContainsKey(tocheck))
                                    {
                                        exvals.Add(tocheck, new ExtendedBox());
                                    }

                                    exvals[tocheck].Value = cell.Value;
                                }
                            }
                            continue;
                        }

                        // E1 and E2 columns fill the boxes instead of w2.Values. The second
                        // character picks box 1 or 2, and the lowercased rest picks the field, so
                        // "E2StateWages" sets sttbx2.StateWages. Unknown suffixes are ignored.
                        if (cell.ColumnName.StartsWith("E1") || cell.ColumnName.StartsWith("E2"))
                        {
                            var cn = cell.ColumnName.ToLower();
                            var boxNumber = int.Parse(cn.Substring(1, 1));
                            var state = (boxNumber == 1) ? sttbx1 : sttbx2;
                            var local = (boxNumber == 1) ? lclbx1 : lclbx2;
                            cn = cn.Substring(2);
                            switch (cn)
                            {
                                case "state":
                                    state.State = cell.Value;
                                    break;
                                case "stateid":
                                    state.StateId = cell.Value;
                                    break;
                                case "statewages":
                                    state.StateWages = cell.Value;
                                    break;
                                case "statewithheld":
                                    state.StateWithheld = cell.Value;
                                    break;
                                case "local":
                                    local.Local = cell.Value;
                                    break;
                                case "localwages":
                                    local.LocalWages = cell.Value;
                                    break;
                                case "localwithheld":
                                    local.LocalWithheld = cell.Value;
                                    break;
                                default:
                                    break;
                            }
                        }
                        else if (shouldAdd)
                        {
                            // Plain columns are stored only from the first row of a W2. Merged
                            // rows contribute only boxes and extended values.
                            w2.Values.Add(cell.ColumnName, cell.Value);
                        }
                    }

                    // Boxes are kept unless IsEmpty reports them empty. Merging can therefore give
                    // a W2 more than two state or local boxes.
                    if (!sttbx1.IsEmpty())
                        w2.States.Add(sttbx1);
                    if (!sttbx2.IsEmpty())
                        w2.States.Add(sttbx2);

                    if (!lclbx1.IsEmpty())
                        w2.Locals.Add(lclbx1);
                    if (!lclbx2.IsEmpty())
                        w2.Locals.Add(lclbx2);

                    // Merged rows add to the same lists, so one key can hold several extended
                    // boxes.
                    foreach (var kvp in exvals)
                    {
                        if (!w2.ExtendedValues.ContainsKey(kvp.Key))
                        {
                            w2.ExtendedValues.Add(kvp.Key, new List<ExtendedBox>());
                        }
                        w2.ExtendedValues[kvp.Key].Add(kvp.Value);
                    }

                    // Only a newly created W2 is recorded and becomes last. A merged row changes
                    // the existing W2 in place.
                    if (shouldAdd)
                    {
                        wids.Add(new KeyValuePair<string, W2>(w2.Ssn, w2));
                        last = w2;
                    }
                }
            }

            return wids.Select(x => x.Value).ToList();
        }

        /// <summary>
        /// This validator runs only for transports where HasForm finds a form named w-2_ssa.
        /// </summary>
        protected override bool ShouldUseProvider(Transport trans)
        {
            return HasForm(trans, "w-2_ssa");
        }

        #region Lulz
        /// <summary>
        /// Inside this class, the names Action and Func resolve to these nested delegate types
        /// rather than to the System ones, so the lambdas above are typed by them.
        /// </summary>
        public delegate void Action<T, T2>(T t, T2 t2);
        public delegate void Action<T, T2, T3>(T t, T2 t2, T3 t3);
        public delegate R Func<T, out R>(T t);
        #endregion Lulz
    }
}
