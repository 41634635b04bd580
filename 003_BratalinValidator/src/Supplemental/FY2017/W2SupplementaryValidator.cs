/*
 * Checks W-2 payroll data from a loaded transport and collects every problem into one
 * ExecutionResult passed by reference. _coolateW2s groups the W-2_SSA rows, sorted by SSN, into
 * one W2 per employee, taking company values from the row with Id 0 and state, local and extended
 * boxes from each row. Run applies the company rules once, to the first W2, and the per-employee
 * rules to every W2. It then compares summed W-2 amounts with the W-3 totals. The validator is
 * chosen only for transports that carry a w-2_ssa form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2017
{
    public class W2SupplementaryValidator : SupplementaryValidator
    {
        /// <summary>
        /// These nested delegates hide System.Func and System.Action inside this class, so the
        /// lambdas below are typed with them.
        /// </summary>
        public delegate R Func<T, out R>(T t);
        public delegate void Action<T, T2>(T t, T2 t2);
        public delegate void Action<T, T2, T3>(T t, T2 t2, T3 t3);

        public override ExecutionResult Run(TransportProviders.TransportProvider trans, OutputBase output)
        {
            var ret = new ExecutionResult();
            ret.NoMapping = false;
            ret.NoTransport = false;
            var tran = trans.Load();
            var forms = tran.Forms;
            // Grouping also reports rows with a missing or duplicate SSN before any other rule
            // runs.
            var w2s = _coolateW2s(forms, ref ret);

            bool doneCompanyRules = false;
            var hasEmpCount = tran.Header?.SelectSingleNode("//xd[@n='IN_EMPCOUNT']") != null || tran.Header?.SelectSingleNode("//ExtendedData[contains(ExtendedName,'IN_EMPCOUNT')]") != null;
            // W2s come in SSN sort order, so the company rules see the lowest-sorted employee;
            // with no W2 at all they never run.
            foreach (var w2 in w2s)
            {
                if (!doneCompanyRules)
                {
                    // Every W2 built after the company row holds the same company dictionary, so
                    // checking it once covers them.
                    ValidateCompanyDataRequiredFieldsNotEmpty(w2, ref ret);
                    ValidateCompanyEinMatches(w2, tran.Ein, ref ret);
                    doneCompanyRules = true;
                }
                ValidateLocalForIndiana(w2, ref ret);
                ValidateWagesGreaterThanWithheld(w2, ref ret);
                ValidateEmployeeDataRequiredFieldsNotEmpty(w2, ref ret);
                ValidateEmployeeConditionalRules(w2, ref ret);
            }

            ValidateCrossFormRules(w2s, forms, ref ret);

            return ret;
        }

        /// <summary>
        /// Each W-2 field sum must equal the matching column on the first row of the first
        /// "w-3_ssa" form. A missing or empty one is reported once and nothing is compared.
        /// </summary>
        private void ValidateCrossFormRules(List<W2> w2s, Form[] forms, ref ExecutionResult ret)
        {
            var r = ret; // Just to offset the lamda rule, since we know ret is local, we can safely dereference a copy
            // Null or whitespace-only text counts as no number; other text is parsed in currency
            // style, so "$1,234.50" gives 1234.50, and text that is not a number makes
            // decimal.Parse throw.
            Func<string, decimal?> _getNum = (str) =>
            {
                if (str == null)
                    return null;
                var str2 = "" + str;
                if (string.IsNullOrEmpty(str2.Trim())) return null;
                var num = decimal.Parse(str, System.Globalization.NumberStyles.Currency);
                return num;
            };
            // Sums one amount across every W2 and reports when the sum differs from the W-3 column
            // named by compare. The four state and local names add up every box of each W2, e.g.
            // E1 state wages 1,000 and E2 state wages 500 on one W2 plus 250 on another give 1750.
            // Other names read w2.Values directly.
            Action<string, string> _addUp = (summer, compare) =>
            {
                decimal tot = 0;
                foreach (var w2 in w2s)
                {
                    if (summer == "State Wages")
                    {
                        decimal stateWages = 0;
                        foreach (var stateWage in w2.States)
                        {
                            stateWages += _getNum(stateWage.StateWages) ?? 0;
                        }

                        tot += stateWages;
                    }
                    else if (summer == "State Withheld")
                    {
                        decimal withheld = 0;
                        foreach (var stateWage in w2.States)
                        {
                            withheld += _getNum(stateWage.StateWithheld) ?? 0;
                        }

                        tot += withheld;
                    }
                    else if (summer == "Local Wages")
                    {
                        decimal localWages = 0;
                        foreach (var localWage in w2.Locals)
                        {
                            localWages += _getNum(localWage.LocalWages) ?? 0;
                        }

                        tot += localWages;
                    }
                    else if (summer == "Local Withheld")
                    {
                        decimal withheld = 0;
                        foreach (var localWage in w2.Locals)
                        {
                            withheld += _getNum(localWage.LocalWithheld) ?? 0;
                        }

                        tot += withheld;
                    }
                    else
                    {
                        tot += _getNum(w2.Values[summer]) ?? 0;
                    }
                }
                // The W-3 is looked up again on every call; the first form named w-3_ssa, in any
                // case, is used.
                Form w3 = null;
                foreach (var form in forms)
                {
                    if (form.Name.Equals("w-3_ssa", StringComparison.InvariantCultureIgnoreCase))
                    {
                        w3 = form;
                        break;
                    }
                }
                // Only the first W-3 row is read, and a blank cell counts as 0, so a blank W-3
                // column passes only when every W-2 amount is blank or 0.
                decimal totalFromForm = (_getNum(w3.Rows[0][compare].Value) ?? 0);
                if (totalFromForm != tot)
                {
                    ValidationHelper.AddError(ref r, $"{tot} != {totalFromForm}", "ERRORMESSAGE", $"{compare} from W-3_SSA.xml must equal total of all {summer} on W-2_SSA.xml", "", -1, true);
                }
            };
            // The lambdas above are only defined here; none of them runs until after this check.
            if (!ValidationHelper.VerifyW3IsPresent(ref ret, forms)) return;
            // Each pair uses the same column name on both forms, and errors appear in this order.
            _addUp("Federal Wages", "Federal Wages");
            _addUp("SS Wages", "SS Wages");
            _addUp("Medi Wages", "Medi Wages");
            _addUp("Federal Withheld", "Federal Withheld");
            _addUp("SS Withheld", "SS Withheld");
            _addUp("SS Tips", "SS Tips");
            _addUp("Dependent Care Benefits", "Dependent Care Benefits");
            _addUp("Nonqualified Plans", "Nonqualified Plans");
            _addUp("State Wages", "State Wages");
            _addUp("State Withheld", "State Withheld");
            _addUp("Local Wages", "Local Wages");
            _addUp("Local Withheld", "Local Withheld");
            _addUp("Medi Withheld", "Medi Withheld");
        }

        private void ValidateCompanyDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
        {
            var ret = exe;
            // Keys are looked up in the company dictionary, which ignores case when it comes from
            // the company row, so "ein" finds an "EIN" column; the second argument is only the
            // readable name shown in the message.
            Action<string, string> _verify = (field, properField) =>
            {
                if (ValidationHelper.Empty(w2.CompanyValues, field))
                {
                    ValidationHelper.AddError(ref ret, string.Empty, $"Company {properField} cannot be blank.", $"{field} Required field", w2.Ssn, w2.EmpIndex);
                }
            };
            _verify("ein", "EIN (Employer Identification Number)");
            _verify("cname", "Name");
            _verify("caddress1", "Address");
            _verify("ccity", "City");
            _verify("cstate", "State");
            _verify("czip[xxxxx00000]", "Zip Code");
        }

        private void ValidateCompanyEinMatches(W2 w2, string rein, ref ExecutionResult exe)
        {
            if (rein == null)
                return;
            // Dashes are removed on both sides, so "12-3456789" and "123456789" match.
            var realEin = rein.Replace("-", "");
            // Without an EIN column the blank EIN is already reported, so there is nothing to compare.
            if (!w2.CompanyValues.ContainsKey("EIN"))
                return;
            var checkEin = w2.CompanyValues["EIN"].Replace("-", "");
            if (checkEin != realEin)
            {
                ValidationHelper.AddError(ref exe, $"RealEIN={realEin} W2Ein={checkEin}", "Company EIN mismatch, please contact your payroll or accounting support team.", "Company EIN mismatch, please contact your payroll or accounting support team.", w2.Ssn, 0);
            }
        }

        private void ValidateEmployeeDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
        {
            var ret = exe;
            // badness is the wording placed before the field name, giving messages such as "has a
            // blank City".
            Action<string, string, string> _verify = (field, properField, badness) =>
            {
                if (ValidationHelper.Empty(w2.Values, field))
                {
                    // The employee is named by first name, with the last name appended only when
                    // it has text.
                    string empName = w2.Values["ENameF"];
                    if (!string.IsNullOrEmpty(w2.Values["ENameL"]))
                        empName += " " + w2.Values["ENameL"];
                    string lastFourSsn = "";
                    if (!string.IsNullOrEmpty(w2.Values["SSN"]))
                    {
                        // Builds a masked suffix from the last four characters of the SSN. An SSN
                        // shorter than four characters is shown whole.
                        lastFourSsn = ": XXX-XX-" + w2.Values["SSN"].Substring(Math.Max(0, w2.Values["SSN"].Length - 4));
                    }
                    ValidationHelper.AddError(ref ret, string.Empty, $"Employee {empName}{lastFourSsn} has {badness} {properField}", $"{field} Required field", w2.Ssn, w2.EmpIndex);
                }
            };
            _verify("ssn", "SSN", "a blank");
            _verify("enamef", "First Name", "a blank");
            _verify("enamel", "Last Name", "a blank");
            _verify("eaddress1", "Address", "a blank");
            _verify("ecity", "City", "a blank");

            var empRawName = w2.Values["ENameF"];
            if (!string.IsNullOrEmpty(w2.Values["ENameL"]))
                empRawName += " " + w2.Values["ENameL"];
            // The literal mask text "###-##-####" is not empty, so the blank check above lets it
            // through; it is reported as a blank SSN here.
            if (w2.Values["SSN"] == "###-##-####")
                ValidationHelper.AddError(ref ret, w2.Values["SSN"], $"Employee {empRawName} has a blank SSN", "SSN Required field", w2.Ssn, w2.EmpIndex);
        }

        private void ValidateWagesGreaterThanWithheld(W2 w2, ref ExecutionResult exe)
        {
            // Maps each wage key to its withheld key. An error needs the withheld amount strictly
            // above the wage, so 100 in wages with 100 withheld passes.
            var equals = new Dictionary<string, string>();
            equals.Add("federal wages", "federal withheld");
            equals.Add("ss wages", "ss withheld");
            equals.Add("medi wages", "medi withheld");
            decimal wage;
            decimal withheld;
            foreach (var eq in equals)
            {
                // Pairs with either side blank are skipped, as are pairs where both amounts are
                // zero.
                if (!ValidationHelper.Empty(w2.Values, eq.Key) && !ValidationHelper.Empty(w2.Values, eq.Value))
                {
                    wage = 0;
                    withheld = 0;
                    // Currency style, as in the cross-form sums, so "$1,234.50" reads as 1234.50.
                    wage = decimal.Parse(w2.Values[eq.Key], System.Globalization.NumberStyles.Currency);
                    withheld = decimal.Parse(w2.Values[eq.Value], System.Globalization.NumberStyles.Currency);
                    if (wage == 0 && withheld == 0)
                    {
                        continue;
                    }
                    if (wage < withheld)
                    {
                        ValidationHelper.AddError(ref exe, $"{withheld}>{wage}", $"Employee {w2.Values["ENameF"]} {w2.Values["ENameL"]}: {eq.Value} is greater than {eq.Key}", $"{eq.Value} > {eq.Key}", w2.Ssn, w2.EmpIndex);
                    }
                }
            }
            // State boxes use a stricter rule than the federal pairs: wages equal to withholding
            // is already an error, so 100 and 100 is reported, while 0 and 0 is skipped.
            foreach (var state in w2.States)
            {
                wage = 0;
                withheld = 0;
                if (!string.IsNullOrWhiteSpace(state.StateWages) && !string.IsNullOrWhiteSpace(state.StateWithheld))
                {
                    wage = decimal.Parse(state.StateWages, System.Globalization.NumberStyles.Currency);
                    withheld = decimal.Parse(state.StateWithheld, System.Globalization.NumberStyles.Currency);
                    if (wage == 0 && withheld == 0)
                        continue;
                    if (wage <= withheld)
                    {
                        ValidationHelper.AddError(ref exe, wage + " <= " + withheld + state.State, "ERRORMESSAGE" , "State wages > state withholding", w2.Ssn, w2.EmpIndex, true);
                    }
                }
            }
        }

        private void ValidateEmployeeConditionalRules(W2 w2, ref ExecutionResult ret)
        {
            // As in the required-field check, an SSN shorter than four characters is shown whole.
            string empName = w2.Values["ENameF"] + " " + w2.Values["ENameL"] + ": XXX-XX-" + w2.Values["SSN"].Substring(Math.Max(0, w2.Values["SSN"].Length - 4));
            // State and zip are required only when ECountry is empty, so a foreign address may
            // leave both blank.
            if (ValidationHelper.Empty(w2.Values, "EState") && ValidationHelper.Empty(w2.Values, "ECountry"))
                ValidationHelper.AddError(ref ret, string.Empty, $"Employee {empName} address has invalid State.", "EState unless ECountry has a value", w2.Ssn, w2.EmpIndex);
            if (ValidationHelper.Empty(w2.Values, "EZip*[xxxxx00000]") && ValidationHelper.Empty(w2.Values, "ECountry"))
                ValidationHelper.AddError(ref ret, string.Empty, $"Employee {empName} address has an invalid Zip Code", "EZip*[xxxxx00000] unless ECountry has a value", w2.Ssn, w2.EmpIndex);
            ValidationHelper.VerifyFieldIsValidZip(ref ret, w2.Values, "EZip*[xxxxx00000]", "EZip*[000000xxxx]", w2.Ssn, empName, w2.EmpIndex);
            ValidationHelper.VerifyExtendedFieldsHaveBothNamesAndValues(ref ret, w2.ExtendedValues, w2.Ssn, w2.EmpIndex);
            if (!ValidationHelper.Empty(w2.Values, "ECountryZip") && !ValidationHelper.Empty(w2.Values, "EZip*[xxxxx00000]"))
                ValidationHelper.AddError(ref ret, $"ECountryZip: {w2.Values["ECountryZip"]} Zip Code: {w2.Values["EZip*[xxxxx00000]"]}", $"Employee {empName}can't have both a US Zip and a Foreign Zip", "Can't have both a US Zip and a Foreign Zip", w2.Ssn, w2.EmpIndex);
            foreach (var state in w2.States)
            {
                // Entries whose state is IN, in any case, skip these three checks and are judged
                // only by the locality rule in ValidateLocalForIndiana; an empty state is not
                // checked.
                if (!string.IsNullOrEmpty(state.State) && !state.State.Equals("in", StringComparison.InvariantCultureIgnoreCase))
                {
                    ValidationHelper.VerifyFieldIsValidState(ref ret, "state", state.State, w2.Ssn, w2.EmpIndex);
                    if (string.IsNullOrEmpty(state.StateId))
                        ValidationHelper.AddError(ref ret, "State=" + state.State, $"Employee {empName} StateID must have a value if State has a value", "StateID must have a value if State has a value ", w2.Ssn, w2.EmpIndex);
                    if (string.IsNullOrEmpty(state.StateWages))
                        ValidationHelper.AddError(ref ret, "State=" + state.State, "ERRORMESSAGE", "StateWages must have a value if State has a value ", w2.Ssn, w2.EmpIndex, true);
                }
            }
            foreach (var local in w2.Locals)
            {
                // A local code with no local wages is an error; local withholding is not required.
                if (!string.IsNullOrEmpty(local.Local) && string.IsNullOrEmpty(local.LocalWages))
                {
                    ValidationHelper.AddError(ref ret, "Local=" + local.Local, "ERRORMESSAGE", "LocalWages must have a value if Local has a value ", w2.Ssn, w2.EmpIndex, true);
                }
            }
        }

        private void ValidateLocalForIndiana(W2 w2, ref ExecutionResult ret)
        {
            // Accepted local codes for Indiana; a local entry matches when its code equals one of
            // them, ignoring case.
            string[] IN_COUNTIES = { "01ADMS", "02ALLE", "03BART", "04BENT", "05BLKF", "06BOON", "07BRWN", "08CARR", "09CASS", "10CLRK", "11CLAY", "12CLIN", "13CRWF", "14DAVI", "15DEAR", "16DECA", "17DEKA", "18DELA", "19DUBO", "20ELKH", "21FAYE", "22FLYD", "23FOUN", "24FRNK", "25FULT", "26GIBS", "27GRNT", "28GREE", "29HAMI", "30HANC", "31HARR", "32HEND", "33HENR", "34HOWR", "35HUNT", "36JACK", "37JASP", "38JAY", "39JEFF", "40JENN", "41JOHN", "42KNOX", "43KOSC", "44LAGR", "45LAKE", "46LAPO", "47LAWR", "48MADI", "49MARI", "50MARS", "51MART", "52MIAM", "53MONR", "54MONT", "55MORG", "56NEWT", "57NOBL", "58OHIO", "59ORAN", "60OWEN", "61PARK", "62PERR", "63PIKE", "64PORT", "65POSE", "66PULA", "67PUTN", "68RAND", "69RIPL", "70RUSH", "71STJO", "72SCOT", "73SHEL", "74SPEN", "75STAR", "76STEU", "77SULL", "78SWIT", "79TIPP", "80TIPT", "81UNIO", "82VAND", "83VERM", "84VIGO", "85WABA", "86WARR", "87WARR", "88WASH", "89WAYN", "90WELL", "91WHIT", "92WHTL", "02ALIC" };
            var locals = w2.Locals;
            // Without any state entry there is no Indiana rule to apply.
            if (w2.States.Count == 0)
                return;

            // An entry whose State is null is not IN. An Indiana W2 needs at least one local entry
            // whose code is in the list.
            if (w2.States.Any(x => string.Equals(x.State, "IN", StringComparison.CurrentCultureIgnoreCase)))
            {
                // Any local entry of the W2 may match, not only the box paired with the IN state
                // entry.
                if (!locals.Any(x => IN_COUNTIES.Contains(x.Local, StringComparer.CurrentCultureIgnoreCase)))
                {
                    ValidationHelper.AddError(ref ret, "SSN=" + w2.Ssn, "Incorrect or missing locality for state with SSN " + w2.Ssn, "If E1State* = IN, E1Local* must have one of the IN County names (seelist)", w2.Ssn, w2.EmpIndex);
                }
                return;
            }
        }

        /// <summary>
        /// Turns the W-2_SSA rows into one W2 per employee, in SSN sort order. Rows of one employee
        /// are merged when they sort together and their Ids are consecutive. Each row adds up to
        /// two state boxes, two local boxes and its extended data, while only the first row fills
        /// Values.
        /// </summary>
        private List<W2> _coolateW2s(Form[] forms, ref ExecutionResult exe)
        {
            List<KeyValuePair<string, W2>> ret = new List<KeyValuePair<string, W2>>();
            W2 lastW2 = null;

            // Rows are ordered by SSN text, and rows without an SSN cell sort as "", so equal SSNs
            // end up next to each other; the sort is stable, so rows with the same SSN keep their
            // form order.
            var table = from x in forms
                        let y = x.Name != null && x.Name.Equals("W-2_SSA", StringComparison.InvariantCultureIgnoreCase)
                        where y
                        from z in x.Rows
                        where z != null
                        orderby z.HasCell("SSN") ? z["SSN"].Value : ""
                        select z;

            // Store company values from header form row (0)
            Dictionary<string, string> companyValues = null;
            int prevEmpIndex = 0;
            foreach (var r in table)
            {
                if (r == null)
                    continue;
                // Only the first row with Id 0 supplies company values, and later ones are
                // skipped. W2s created before that row is reached in the sorted order do not get
                // those values.
                if (r.Id == 0)
                {
                    if (companyValues == null)
                    {
                        companyValues = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
                        // Row cells are indexed from 1 to Length.
                        for (int i = 1; i <= r.Length; i++)
                        {
                            var fdata = r[i];
                            companyValues.Add(fdata.ColumnName, fdata.Value);
                        }
                    }
                    continue;
                }
                // Store each individual W-2 employee
                if (!r.HasCell("SSN"))
                {
                    ValidationHelper.AddError(ref exe, "", string.Format("{0} {1} has a blank Social Security Number", r["ENameF"].Value, r["ENameL"].Value), "Required SSN", "", r.Id);
                    continue;
                }
                string ssn = r["SSN"].Value;
                if (string.IsNullOrEmpty(ssn))
                {
                    ValidationHelper.AddError(ref exe, "", string.Format("{0} {1} has a blank Social Security Number", r["ENameF"].Value, r["ENameL"].Value), "Required SSN", "", r.Id);
                    continue;
                }
                W2 w2 = null;
                if (lastW2 != null)
                {
                    // Only the most recently created W2 is tried, which works because the sort
                    // places equal SSNs together; the match uses W2's own Equals against the SSN
                    // string.
                    if (lastW2.Equals(ssn))
                    {
                        w2 = lastW2;
                    }
                }
                var isNew = false;
                // Consecutive Ids mark a continuation row of the same employee, so Ids 5 and 6
                // merge. A gap, such as Ids 5 and 9, is reported as a duplicate. The exceptions
                // are SSN 000-00-0000 or 999-99-9999, which merge anyway, and two rows with
                // different non-empty Employment Codes, which start a separate W2.
                if (w2 != null && r.Id != prevEmpIndex + 1)
                {
                    if (ssn != "000-00-0000" && ssn != "999-99-9999")
                    {
                        if (string.IsNullOrEmpty(w2.Values["Employment Code"]) || string.IsNullOrEmpty(r["Employment Code"].Value) || w2.Values["Employment Code"] == r["Employment Code"].Value)
                        {
                            ValidationHelper.AddError(ref exe, "", string.Format("Duplicate SSN's found for {0} {1}: {2} Contact Support at (555) 555-0100.", w2.Values["ENameF"], w2.Values["ENameL"], ssn), "Noncontingent SSN", ssn, r.Id, false, null);
                            // A duplicate row is dropped, and prevEmpIndex keeps its old value.
                            continue;
                        }
                        else
                        {
                            w2 = null;
                        }
                    }
                }
                if (w2 == null)
                {
                    w2 = new W2();
                    // Without a company row the W2 keeps its own empty company values.
                    if (companyValues != null)
                        w2.CompanyValues = companyValues;
                    w2.Ssn = ssn;
                    w2.EmpIndex = r.Id;
                    isNew = true;
                }
                // prevEmpIndex follows the last row that was kept, whether it started a W2 or was
                // merged.
                prevEmpIndex = r.Id;
                // Each row gets its own two state and two local boxes, E1 paired with E1 and E2
                // with E2, so a continuation row adds further entries to the same W2.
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
                for (int i = 1; i <= r.Length; i++)
                {
                    var data = r[i];
                    // Columns starting with 12 or 14 hold name/value pairs. A column ending in 1
                    // gives the name; any other gives the value, stored under the same column name
                    // with its last character set to 1, so "12A2" fills the value of "12A1". Empty
                    // cells are skipped.
                    if (data.ColumnName.StartsWith("12") || data.ColumnName.StartsWith("14"))
                    {
                        if (!string.IsNullOrEmpty(data.Value))
                        {
                            // Extended Data
                            if (data.ColumnName.EndsWith("1"))
                            {
                                if (!extended.ContainsKey(data.ColumnName))
                                {
                                    extended.Add(data.ColumnName, new ExtendedBox());
                                }
                                extended[data.ColumnName].Name = data.Value;
                            }
                            else
                            {
                                var realData = data.ColumnName.Substring(0, data.ColumnName.Length - 1) + "1";
                                if (!extended.ContainsKey(realData))
                                {
                                    extended.Add(realData, new ExtendedBox());
                                }
                                extended[realData].Value = data.Value;
                            }
                        }
                        continue;
                    }
                    if (data.ColumnName.StartsWith("E1") || data.ColumnName.StartsWith("E2"))
                    {
                        // Check if this is a secondary state and local information
                        string lower = data.ColumnName.ToLower();
                        // The character after E picks the box, so "E2StateWages" becomes
                        // "statewages" for state2.
                        int step = int.Parse(lower.Substring(1, 1));
                        StateBox stateB = step == 1 ? state1 : state2;
                        LocalBox localB = step == 1 ? local1 : local2;
                        lower = lower.Substring(2);
                        switch (lower)
                        {
                            case "state":
                                {
                                    stateB.State = data.Value;
                                    break;
                                }
                            case "stateid":
                                {
                                    stateB.StateId = data.Value;
                                    break;
                                }
                            case "statewages":
                                {
                                    stateB.StateWages = data.Value;
                                    break;
                                }
                            case "statewithheld":
                                {
                                    stateB.StateWithheld = data.Value;
                                    break;
                                }
                            case "local":
                                {
                                    localB.Local = data.Value;
                                    break;
                                }
                            case "localwages":
                                {
                                    localB.LocalWages = data.Value;
                                    break;
                                }
                            case "localwithheld":
                                {
                                    localB.LocalWithheld = data.Value;
                                    break;
                                }
                            default:
                                {
                                    // Inside this switch, continue moves on to the next column, so
                                    // an E1 or E2 column with an unknown suffix is dropped; no E1
                                    // or E2 column reaches Values.
                                    continue;
                                }
                        }
                        continue;
                    }
                    // Only the row that created the W2 fills Values; continuation rows add boxes
                    // and extended data only.
                    if (isNew)
                        w2.Values.Add(data.ColumnName, data.Value);
                }
                if (!state1.IsEmpty())
                    w2.States.Add(state1);
                if (!state2.IsEmpty())
                    w2.States.Add(state2);
                if (!local1.IsEmpty())
                    w2.Locals.Add(local1);
                if (!local2.IsEmpty())
                    w2.Locals.Add(local2);
                // Extended entries build up per key across rows, one ExtendedBox for each row that
                // had that pair.
                foreach (var ex in extended)
                {
                    if (!w2.ExtendedValues.ContainsKey(ex.Key))
                    {
                        w2.ExtendedValues.Add(ex.Key, new List<ExtendedBox>());
                    }
                    w2.ExtendedValues[ex.Key].Add(ex.Value);
                }
                // Only new W2s join the result and become lastW2, so merged rows are compared with
                // the latest W2 created.
                if (isNew)
                {
                    ret.Add(new KeyValuePair<string, W2>(w2.Ssn, w2));
                    lastW2 = w2;
                }
            }
            // The SSN keys are dropped, and the list keeps SSN sort order.
            return ret.Select(x => x.Value).ToList();
        }

        protected override bool ShouldUseProvider(Transport trans)
        {
            return HasForm(trans, "w-2_ssa");
        }
    }
}
