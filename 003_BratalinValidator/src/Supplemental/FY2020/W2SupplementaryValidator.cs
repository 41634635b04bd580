/*
 * Checks the W-2 data in a loaded transport and collects every problem into one ExecutionResult.
 * Run first has _coolateW2s group the W-2_SSA rows into W2 objects by SSN. That step takes the
 * first Id 0 row reached as shared company values and folds each row's numbered state, local and
 * 12/14 columns into box lists. Company fields and the EIN are checked once, on the first W2 in
 * SSN order, and each W2 then gets the per-employee checks. Finally the column totals across all
 * W2s are compared with the first row of the w-3_ssa form, and every error is added through
 * ValidationHelper.AddError.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

using OutputBase = Bratalin.Validator.OutputProviders.OutputBase;

namespace Bratalin.Validator.Supplemental.FY2020
{
    public class W2SupplementaryValidator : SupplementaryValidator
    {
        /// <summary>
        /// Nested delegates with the same names as System.Func and System.Action; inside this class
        /// simple-name lookup finds these first, so the local lambdas below are typed with them.
        /// </summary>
        public delegate R Func<T, out R>(T t);
        public delegate void Action<T, T2>(T t, T2 t2);
        public delegate void Action<T, T2, T3>(T t, T2 t2, T3 t3);

        /// <summary>
        /// Loads the transport once and runs every check against it, accumulating into ret. If no
        /// W-2_SSA row yields a W2, only the cross-form totals run.
        /// </summary>
        public override ExecutionResult Run(TransportProvider trans, OutputBase output)
        {
            ExecutionResult ret = new ExecutionResult();
            ret.NoMapping = false;
            ret.NoTransport = false;
            Transport transport = trans.Load();

            Form[] forms = transport.Forms;
            // Errors for rows that cannot become a W2, such as a blank or duplicate SSN, are added
            // here, before any other check.
            List<W2> w2s = _coolateW2s(forms, ref ret);
            bool hasDoneCompany = false; //we only need to do company once

            bool hasEmpCount = (transport.Header?.SelectSingleNode("//xd[@n='IN_EMPCOUNT']") != null || //this will look for it
                                transport.Header?.SelectSingleNode("//ExtendedData[contains(ExtendedName,'IN_EMPCOUNT')]") != null); //this will look for it in the concatenated xml

            foreach (W2 w2 in w2s)
            {
                // Every W2 created after the company row shares the same company dictionary, so
                // checking it on the first W2 covers it; with an empty list no company check runs
                // at all.
                if (!hasDoneCompany)
                {
                    //Company data QA
                    ValidateCompanyDataRequiredFieldsNotEmpty(w2, ref ret);
                    ValidateCompanyEinMatches(w2, transport.Ein, ref ret);
                    hasDoneCompany = true;
                }

                //Employee data QA
                ValidateWagesGreaterThanWithheld(w2, ref ret);
                ValidateEmployeeDataRequiredFieldsNotEmpty(w2, ref ret);
                ValidateEmployeeConditionalRules(w2, ref ret);
                ValidateLocalForIndiana(w2, ref ret);
            }

            //Check totals between all forms and the W-3's.
            ValidateCrossFormRules(w2s, forms, ref ret);

            return ret;
        }

        /// <summary>
        /// Sums each named amount over all W2s and compares it with the matching column in the
        /// first w-3_ssa row, adding one error per mismatched pair. A blank value counts as zero on
        /// both sides, so a blank W-3 cell matches W-2s that are all blank.
        /// </summary>
        private void ValidateCrossFormRules(List<W2> w2s, Form[] forms, ref ExecutionResult ret)
        {
            // Lambdas cannot capture a ref parameter, so the local functions report through r.
            ExecutionResult r = ret;

            #region local functions

            // Null, empty or whitespace-only input returns null, which callers turn into 0 with
            // GetValueOrDefault. Any other text must parse under NumberStyles.Currency in the
            // current culture.
            Func<string, decimal?> _getNum = str =>
            {
                if (str == null) return null;
                if (string.IsNullOrEmpty(str.Trim())) return null;
                return decimal.Parse(str, NumberStyles.Currency);
            };

            // summer names what to add up on each W2 and compare names the W-3 column. The four
            // state and local names sum every box in States or Locals; any other name is read
            // straight from w2.Values.
            Action<string, string> _verifyTotal = (summer, compare) =>
            {
                decimal total = 0;

                foreach (W2 w2 in w2s)
                {
                    // Example: one W2 with state boxes of 100 and 25 and another with 50 gives a
                    // State Wages total of 175.
                    if (summer == "State Wages")
                    {
                        decimal internalTotal = 0;
                        foreach (StateBox k in w2.States)
                        {
                            decimal? num = _getNum(k.StateWages);
                            internalTotal += num.GetValueOrDefault();
                        }
                        total += internalTotal;
                    }
                    else if (summer == "State Withheld")
                    {
                        decimal internalTotal = 0;
                        foreach (StateBox k in w2.States)
                        {
                            decimal? num = _getNum(k.StateWithheld);
                            internalTotal += num.GetValueOrDefault();
                        }
                        total += internalTotal;
                    }
                    else if (summer == "Local Wages")
                    {
                        decimal internalTotal = 0;
                        foreach (LocalBox k in w2.Locals)
                        {
                            decimal? num = _getNum(k.LocalWages);
                            internalTotal += num.GetValueOrDefault();
                        }
                        total += internalTotal;
                    }
                    else if (summer == "Local Withheld")
                    {
                        decimal internalTotal = 0;
                        foreach (LocalBox k in w2.Locals)
                        {
                            decimal? num = _getNum(k.LocalWithheld);
                            internalTotal += num.GetValueOrDefault();
                        }
                        total += internalTotal;
                    }

                    else
                    {
                        decimal? num = _getNum(w2.Values[summer]);
                        total += num.GetValueOrDefault();
                    }
                }

                //grab the w3 ssa
                Form form = null;
                // The first form whose name equals w-3_ssa, ignoring case, is used, so a second
                // W-3 is never compared.
                foreach (Form frm in forms)
                {
                    if (frm.Name.Equals("w-3_ssa", StringComparison.InvariantCultureIgnoreCase))
                    {
                        form = frm;
                        break;
                    }
                }
                // Only the first W-3 row is read; a blank cell there becomes 0.
                decimal w3val = _getNum((form.Rows[0][compare].Value)).GetValueOrDefault();
                // Decimal equality ignores trailing zeros, so 175.00 equals 175, but 175.01
                // against 175 is reported with both numbers in the detail text.
                if (w3val != total)
                {
                    ValidationHelper.AddError(ref r, total + " != " + w3val, "ERRORMESSAGE", compare + " from W-3_SSA.xml must equal total of all " + summer + " on W-2_SSA.xml", "",-1, true);
                }
            };

            #endregion

            // Without a W-3 (or with one that has no rows) there is nothing to compare: that is
            // reported once and the totals are skipped.
            if (!ValidationHelper.VerifyW3IsPresent(ref ret, forms)) return;

            // Each call is independent, so one mismatch does not stop the later totals; errors are
            // added in this call order.
            _verifyTotal("Federal Wages", "Federal Wages");
            _verifyTotal("SS Wages", "SS Wages");
            _verifyTotal("Medi Wages", "Medi Wages");

            _verifyTotal("Federal Withheld", "Federal Withheld");
            _verifyTotal("SS Withheld", "SS Withheld");
            _verifyTotal("SS Tips", "SS Tips");
            _verifyTotal("Dependent Care Benefits", "Dependent Care Benefits");
            _verifyTotal("Nonqualified Plans", "Nonqualified Plans");

            //states locals gots to be tricky here
            _verifyTotal("State Wages", "State Wages");
            _verifyTotal("State Withheld", "State Withheld");
            _verifyTotal("Local Wages", "Local Wages");
            _verifyTotal("Local Withheld", "Local Withheld");
            _verifyTotal("Medi Withheld", "Medi Withheld");

        }

        /// <summary>
        /// Reports each of the six required company columns that ValidationHelper.Empty finds blank
        /// as its own error, tagged with this W2's SSN and index because Run passes only the first
        /// W2.
        /// </summary>
        private void ValidateCompanyDataRequiredFieldsNotEmpty(W2 w2,ref ExecutionResult exe)
        {
            ExecutionResult r = exe;
            Action<string, string> _verifyField = (field, properField) =>
            {
                if (ValidationHelper.Empty(w2.CompanyValues, field))
                {

                    ValidationHelper.AddError(ref r, string.Empty, "Company " + properField + " cannot be blank.", field + " Required field", w2.Ssn, w2.EmpIndex, false);
                }
            };

            _verifyField("ein", "EIN (Employer Identification Number)");
            _verifyField("cname", "Name");
            _verifyField("caddress1", "Address");
            _verifyField("ccity", "City");
            _verifyField("cstate", "State");
            // The column name is passed exactly as it appears in the data, brackets included.
            _verifyField("czip[xxxxx00000]", "Zip Code");
        }

        /// <summary>
        /// Compares the transport's EIN with the company EIN column after removing dashes from
        /// both, so "12-34" and "1234" match. A null transport EIN skips the check.
        /// </summary>
        private void ValidateCompanyEinMatches(W2 w2, string rein, ref ExecutionResult exe)
        {
            if (rein == null) return;
            string e = rein.Replace("-", "");
            // Without an EIN column the blank EIN is already reported, so there is nothing to compare.
            if (!w2.CompanyValues.ContainsKey("EIN")) return;
            // When CompanyValues came from the company row its keys ignore case, so an "ein"
            // column is found as well.
            string w = w2.CompanyValues["EIN"].Replace("-", "");
            if (w == e) return;

            // Index 0 matches the Id that _coolateW2s gives the company row.
            ValidationHelper.AddError(ref exe, "RealEIN=" + e + " W2Ein=" + w, "Company EIN mismatch, please contact your payroll or accounting support team.", "Company EIN mismatch, please contact your payroll or accounting support team.", w2.Ssn, 0, false);
        }

        /// <summary>
        /// Reports each blank required employee column once, naming the employee by first name,
        /// plus last name and SSN when present. A separate error follows when the SSN holds the
        /// literal text ###-##-####.
        /// </summary>
        private void ValidateEmployeeDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
        {
            ExecutionResult r = exe;

            // badness sits between "has" and the label, e.g. "Employee <first> <last>: <SSN> has a
            // blank City".
            Action<string, string, string> _verifyField = (field, properField, badness) =>
            {
                if (!ValidationHelper.Empty(w2.Values, field)) return;
                // Last name and SSN are appended only when non-empty, so a row with neither reads
                // just the first name.
                string name = w2.Values["ENameF"];

                if (!string.IsNullOrEmpty(w2.Values["ENameL"]))
                {
                    name = name + " " + w2.Values["ENameL"];
                }
                string ssnSuffix = "";
                if (!string.IsNullOrEmpty(w2.Values["SSN"]))
                {
                    ssnSuffix = ": " + w2.Values["SSN"];
                }
                ValidationHelper.AddError(ref r, string.Empty, "Employee " + name + ssnSuffix + " has " + badness + " " + properField, field + " Required field", w2.Ssn, w2.EmpIndex, false);
            };

            _verifyField("ssn", "SSN", "a blank");
            _verifyField("enamef", "First Name", "a blank");
            _verifyField("enamel", "Last Name", "a blank");
            _verifyField("eaddress1", "Address", "a blank");
            _verifyField("ecity", "City", "a blank");
            // This name omits the SSN suffix used by the field checks above.
            string nam = w2.Values["ENameF"];
            if (!string.IsNullOrEmpty(w2.Values["ENameL"]))
            {
                nam = nam + " " + w2.Values["ENameL"];
            }
            // Independent of the blank test above: a non-empty SSN equal to this exact text is
            // still reported as blank.
            if (w2.Values["SSN"] == ("###-##-####"))
            {
                ValidationHelper.AddError(ref r, w2.Values["SSN"], "Employee " + nam + " has a blank SSN", "SSN Required field", w2.Ssn, w2.EmpIndex, false);
            }
        }
        
        /// <summary>
        /// Checks three federal wage/withheld pairs and then every state box. A federal pair passes
        /// when wages are at least the withheld amount, but a state box passes only when wages are
        /// strictly greater. Example: wages 100 and withheld 100 pass for SS but are reported for a
        /// state box.
        /// </summary>
        private void ValidateWagesGreaterThanWithheld(W2 w2, ref ExecutionResult exe)
        {
            Dictionary<string, string> p = new Dictionary<string, string>();
            p.Add("federal wages", "federal withheld");
            p.Add("ss wages", "ss withheld");
            p.Add("medi wages", "medi withheld");

            decimal a, o;
            a = o = 0;
            foreach (KeyValuePair<string, string> kvp in p)
            {
                // Either side empty skips the pair, so withholding of 50 with blank wages is not
                // reported here.
                if (ValidationHelper.Empty(w2.Values, kvp.Key) || ValidationHelper.Empty(w2.Values, kvp.Value)) continue;
                a = o = 0;

                // Currency style, as in the cross-form totals, so "$1,234.50" reads as 1234.50.
                a = decimal.Parse(w2.Values[kvp.Key], NumberStyles.Currency);
                o = decimal.Parse(w2.Values[kvp.Value], NumberStyles.Currency);

                if (a == 0 && o == 0) continue;
                if (a >= o) continue;
                // Example: withheld 600 against wages 500 adds an error whose detail reads
                // 600>500.
                ValidationHelper.AddError(ref exe, o+">"+a, "Employee " + w2.Values["ENameF"] + " " + w2.Values["ENameL"] + ": " + kvp.Value + " is greater than " + kvp.Key, kvp.Value + " > " + kvp.Key, w2.Ssn, w2.EmpIndex, false);
            }

            // Each state box is checked on its own; a box missing either amount is skipped.
            foreach (StateBox k in w2.States)
            {
                a = o = 0;
                if (string.IsNullOrWhiteSpace(k.StateWages) || string.IsNullOrWhiteSpace(k.StateWithheld)) continue;
                a = decimal.Parse(k.StateWages, NumberStyles.Currency);
                o = decimal.Parse(k.StateWithheld, NumberStyles.Currency);
                // Without this skip, 0 wages and 0 withheld would fail the strict a > o test
                // below.
                if (a == 0 && o == 0) continue;
                if (a > o) continue;
                // The detail joins wages, withheld and the state code with no separator before the
                // code, e.g. "100 <= 100" followed by the code.
                ValidationHelper.AddError(ref exe, a+" <= "+o+k.State, "ERRORMESSAGE", "State wages > state withholding", w2.Ssn, w2.EmpIndex, true);
            }
        }

        /// <summary>
        /// Applies rules that depend on other fields. It requires a state unless a country is set,
        /// checks the zip format and that 12/14 extended boxes are complete, and rejects a US zip
        /// together with a foreign zip. For each state or local box it requires the values that
        /// must accompany it.
        /// </summary>
        void ValidateEmployeeConditionalRules(W2 w2, ref ExecutionResult ret)
        {
            
            // Unlike the required-field check, this label always includes the SSN text, even when
            // it is blank.
            string name = w2.Values["ENameF"] + " " + w2.Values["ENameL"] + ": " + w2.Values["SSN"];
            if (ValidationHelper.Empty(w2.Values, "EState") && ValidationHelper.Empty(w2.Values, "ECountry"))
            {
                ValidationHelper.AddError(ref ret, string.Empty, "Employee " + name + " address has invalid State.", "EState unless ECountry has a value", w2.Ssn, w2.EmpIndex, false);
            }

            ValidationHelper.VerifyFieldIsValidZip(ref ret, w2.Values, "EZip*[xxxxx00000]", "EZip*[000000xxxx]", w2.Ssn, name, w2.EmpIndex);

            ValidationHelper.VerifyExtendedFieldsHaveBothNamesAndValues(ref ret, w2.ExtendedValues, w2.Ssn, w2.EmpIndex);

            //can they possibly have both addresses?
            if (!(ValidationHelper.Empty(w2.Values, "ECountryZip")) && !(ValidationHelper.Empty(w2.Values, "EZip*[xxxxx00000]")))
            {
                // Example: ECountryZip and EZip*[xxxxx00000] both filled yields one error showing
                // both values in the detail.
                ValidationHelper.AddError(ref ret, "ECountryZip: " + w2.Values["ECountryZip"] + " Zip Code: " + w2.Values["EZip*[xxxxx00000]"], "Employee " + name + "can't have both a US Zip and a Foreign Zip", "Can't have both a US Zip and a Foreign Zip", w2.Ssn, w2.EmpIndex, false);
            }

            //check the state-state pairs
            foreach (StateBox k in w2.States)
            {
                // Boxes whose state is IN, in any case, skip the state, StateID and StateWages
                // checks here; ValidateLocalForIndiana checks their locality instead. A box with
                // an empty state is skipped too.
                if (!string.IsNullOrEmpty(k.State) && !k.State.Equals("in", StringComparison.InvariantCultureIgnoreCase))
                {
                    ValidationHelper.VerifyFieldIsValidState(ref ret, "state", k.State, w2.Ssn, w2.EmpIndex);
                    if (string.IsNullOrEmpty(k.StateId))
                    {
                        ValidationHelper.AddError(ref ret, "State=" + k.State,
                            "Employee " + name + " StateID must have a value if State has a value",
                            "StateID must have a value if State has a value ", w2.Ssn, w2.EmpIndex, false);
                    }

                    if (string.IsNullOrEmpty(k.StateWages))
                        ValidationHelper.AddError(ref ret, "State=" + k.State, "ERRORMESSAGE", "StateWages must have a value if State has a value ", w2.Ssn, w2.EmpIndex, true);
                }
            }

            //check the local-state pairs
            foreach (LocalBox k in w2.Locals)
            {
                // Only a local with a name needs wages; wages entered without a local name are not
                // checked.
                if (!string.IsNullOrEmpty(k.Local) && string.IsNullOrEmpty(k.LocalWages))
                {
                    ValidationHelper.AddError(ref ret, "Local=" + k.Local, "ERRORMESSAGE", "LocalWages must have a value if Local has a value ", w2.Ssn, w2.EmpIndex, true);
                }

            }

        }

        /// <summary>
        /// When any state box on the W2 is IN, in any case, at least one local box must hold a code
        /// from the list below, compared ignoring case; otherwise one error is added. Example:
        /// E1State "in" with E1Local "45lake" passes, while an IN state with no local boxes fails.
        /// </summary>
        private void ValidateLocalForIndiana(W2 w2, ref ExecutionResult ret)
        {
            //need to check for an IN state and a tax district if the tax district isn't a state tax district
            string[] taxdistricts = { "01ADMS", "02ALLE", "03BART", "04BENT", "05BLKF", "06BOON", "07BRWN", "08CARR", 
                                    "09CASS", "10CLRK", "11CLAY", "12CLIN", "13CRWF", "14DAVI", "15DEAR", "16DECA", 
                                    "17DEKA", "18DELA", "19DUBO", "20ELKH", "21FAYE", "22FLYD", "23FOUN", "24FRNK", 
                                    "25FULT", "26GIBS", "27GRNT", "28GREE", "29HAMI", "30HANC", "31HARR", "32HEND", 
                                    "33HENR", "34HOWR", "35HUNT", "36JACK", "37JASP", "38JAY", "39JEFF", "40JENN", 
                                    "41JOHN", "42KNOX", "43KOSC", "44LAGR", "45LAKE", "46LAPO", "47LAWR", "48MADI", 
                                    "49MARI", "50MARS", "51MART", "52MIAM", "53MONR", "54MONT", "55MORG", "56NEWT", 
                                    "57NOBL", "58OHIO", "59ORAN", "60OWEN", "61PARK", "62PERR", "63PIKE", "64PORT", 
                                    "65POSE", "66PULA", "67PUTN", "68RAND", "69RIPL", "70RUSH", "71STJO", "72SCOT",
                                    "73SHEL", "74SPEN", "75STAR", "76STEU", "77SULL", "78SWIT", "79TIPP", "80TIPT", 
                                    "81UNIO", "82VAND", "83VERM", "84VIGO", "85WABA", "86WARR", "87WARR", "88WASH", 
                                    "89WAYN", "90WELL", "91WHIT","92WHTL","02ALIC" };




            List<LocalBox> locals = w2.Locals;

            // A W2 without state boxes has nothing to check.
            if (w2.States.Count == 0) return;
            // A box with a null State is not IN.
            if (w2.States.Any(x => string.Equals(x.State, "IN", StringComparison.CurrentCultureIgnoreCase)))
            {
                // Any matching local satisfies the rule, even one entered in the other, non-IN box
                // pair.
                if (!locals.Any(x => taxdistricts.Contains(x.Local, StringComparer.CurrentCultureIgnoreCase)))
                {
                    ValidationHelper.AddError(ref ret, "SSN="+w2.Ssn, "Incorrect or missing locality for state with SSN "+w2.Ssn, "If E1State* = IN, E1Local* must have one of the IN County names (seelist)", w2.Ssn, w2.EmpIndex, false);
                }
            }
            
        }

        /// <summary>
        /// Turns the W-2_SSA rows into W2 objects. After sorting by SSN, the first Id 0 row becomes
        /// the shared company dictionary. Each other row either starts a new W2, extends the
        /// previous one when its Id directly follows, or is reported as a duplicate. Rows with a
        /// missing or blank SSN are reported and dropped.
        /// </summary>
        private List<W2> _coolateW2s(Form[] forms, ref ExecutionResult exe)
        {
            List<KeyValuePair<string, W2>> kvps = new List<KeyValuePair<string, W2>>();
            W2 prev = null;

            // Rows from every W-2_SSA form are merged before sorting. Rows without an SSN cell
            // sort with key ""; OrderBy is stable, so rows with equal SSNs keep their input order.
            IEnumerable<FormRow> acc = from a in forms
                                       where a.Name != null && a.Name.Equals("W-2_SSA", StringComparison.InvariantCultureIgnoreCase)
                                       from frm in a.Rows
                                       where frm != null
                                       orderby frm.HasCell("SSN") ? frm["SSN"].Value : ""
                                       select frm;

            // Because rows arrive in SSN order, the company row is taken when it is reached, and
            // only W2s created after that point share this dictionary.
            Dictionary<string, string> company = null;

            //emp sync vars
            int lastID = 0;

            foreach (FormRow frm in acc)
            {
                if (frm == null) continue;
                // Id 0 marks the company row; only the first one reached is read and later ones
                // are skipped.
                if (frm.Id == 0)
                {
                    if (company != null) continue;
                    // Keys ignore case so lookups such as "EIN" and "ein" find the same column;
                    // Add throws if a column name repeats within the row.
                    company = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
                    for (int i = 1; i <= frm.Length; i++)
                    {
                        FormCell c = frm[i];
                        company.Add(c.ColumnName, c.Value);
                    }
                }
                else
                {
                    // A missing SSN cell and an empty SSN value give the same error, and the row
                    // is dropped without updating lastID.
                    if (!frm.HasCell("SSN"))
                    {
                        ValidationHelper.AddError(ref exe, "", string.Format("{0} {1} has a blank Social Security Number", frm["ENameF"].Value, frm["ENameL"].Value), "Required SSN", "", frm.Id, false);
                        continue;
                    }
                    string ssn = frm["SSN"].Value;
                    if (string.IsNullOrEmpty(ssn))
                    {
                        ValidationHelper.AddError(ref exe, "", string.Format("{0} {1} has a blank Social Security Number", frm["ENameF"].Value, frm["ENameL"].Value), "Required SSN", "", frm.Id, false);
                        continue;
                    }
                    W2 w2 = null;
                    // prev is the most recently created W2, so only it can be extended, which
                    // depends on the SSN ordering above; the match against the SSN string is made
                    // by W2.Equals.
                    if (prev != null && prev.Equals(ssn))
                    {
                        w2 = prev;
                    }

                    bool isNew = false;

                    // A matching row whose Id does not directly follow the last accepted row is a
                    // duplicate candidate. Example: rows 5 and 6 with the same SSN merge, while
                    // rows 5 and 9 do not. The two listed SSN values skip this test and merge into
                    // the matching previous W2 even when not adjacent.
                    if (w2 != null && (frm.Id != lastID + 1) && ssn != ("000-00-0000") && ssn != ("999-99-9999")) //then we got ourselves a dupe!
                    {
                        //if they got employement code differences, it's cool
                        if (string.IsNullOrEmpty(w2.Values["Employment Code"]) ||
                             string.IsNullOrEmpty(frm["Employment Code"].Value) ||
                             w2.Values["Employment Code"] == frm["Employment Code"].Value)
                        {

                            // When the Employment Code is missing on either side or equal on both,
                            // the row is reported and dropped, and lastID stays at the earlier
                            // row.
                            ValidationHelper.AddError(ref exe, "", string.Format("Duplicate SSN's found for {0} {1}: {2} Contact Support at (555) 010-0199."
                                                    , w2.Values["ENameF"], w2.Values["ENameL"], ssn), "Noncontingent SSN", ssn, frm.Id, false);
                            continue;
                        }
                        // Different non-empty Employment Codes make the row a separate W2 with the
                        // same SSN.
                        w2 = null; //then this row needs to be made from scratch as a new employee.
                    }

                    // A new W2 takes its index from this row's Id; continuation rows keep the
                    // first row's index.
                    if (w2 == null)
                    {
                        w2 = new W2();
                        // Without a company row the W2 keeps its own empty company values.
                        if (company != null) w2.CompanyValues = company;
                        w2.Ssn = ssn;
                        w2.EmpIndex = frm.Id;
                        isNew = true;
                    }

                    //fill the state-local pair...
                    lastID = frm.Id;


                    // Each row gets two state/local pairs, one for E1 columns and one for E2, each
                    // linked to its partner.
                    StateBox sb = new StateBox();
                    StateBox sb2 = new StateBox();
                    LocalBox lb = new LocalBox();
                    LocalBox lb2 = new LocalBox();

                    sb.AssociatedLocal = lb;
                    sb2.AssociatedLocal = lb2;
                    lb.AssociatedState = sb;
                    lb2.AssociatedState = sb2;

                    sb.W2Name = "E1State";
                    sb2.W2Name = "E2State";
                    lb.W2Name = "E1Local";
                    lb2.W2Name = "E2Local";

                    // Collects this row's 12 and 14 boxes, keyed by the column name ending in 1.
                    Dictionary<string, ExtendedBox> extended = new Dictionary<string, ExtendedBox>();

                    for (int i = 1; i <= frm.Length; i++)
                    {
                        FormCell nameContainer = frm[i];
                        //do the extended data first
                        if (nameContainer.ColumnName.StartsWith("12") || nameContainer.ColumnName.StartsWith("14"))
                        {
                            // Empty cells are ignored, so a box appears only if its name or value
                            // column has text.
                            if (!string.IsNullOrEmpty(nameContainer.Value))
                            {
                                if (nameContainer.ColumnName.EndsWith("1"))
                                {
                                    if (!extended.ContainsKey(nameContainer.ColumnName))
                                    {
                                        extended.Add(nameContainer.ColumnName, new ExtendedBox());
                                    }

                                    extended[nameContainer.ColumnName].Name = nameContainer.Value;
                                }
                                else
                                {
                                    // Replaces the last character with 1 so a value column joins
                                    // its name column; e.g. 12A2 fills the box keyed 12A1. A value
                                    // with no matching name column leaves that box's Name
                                    // unassigned.
                                    string key = nameContainer.ColumnName.Substring(0, nameContainer.ColumnName.Length - 1) + "1";
                                    if (!extended.ContainsKey(key))
                                    {
                                        extended.Add(key, new ExtendedBox());
                                    }
                                    extended[key].Value = nameContainer.Value;
                                }
                            }
                        }
                        else if (nameContainer.ColumnName.StartsWith("E1") || nameContainer.ColumnName.StartsWith("E2"))
                        {
                            // Example: E2StateWages becomes e2statewages, j is 2, and the suffix
                            // statewages fills the second state box.
                            string baseName = nameContainer.ColumnName.ToLower();
                            int j = int.Parse(baseName.Substring(1, 1));
                            StateBox stateBox = j == 1 ? sb : sb2;
                            LocalBox localBox = j == 1 ? lb : lb2;
                            baseName = baseName.Substring(2);


                            switch (baseName)
                            {
                                case "state":
                                    stateBox.State = nameContainer.Value;
                                    break;
                                case "stateid":
                                    stateBox.StateId = nameContainer.Value;
                                    break;
                                case "statewages":
                                    stateBox.StateWages = nameContainer.Value;
                                    break;
                                case "statewithheld":
                                    stateBox.StateWithheld = nameContainer.Value;
                                    break;
                                case "local":
                                    localBox.Local = nameContainer.Value;
                                    break;
                                case "localwages":
                                    localBox.LocalWages = nameContainer.Value;
                                    break;
                                case "localwithheld":
                                    localBox.LocalWithheld = nameContainer.Value;
                                    break;
                                // Unrecognised E1/E2 suffixes are dropped; continue moves on to
                                // the next cell, so they never reach Values.
                                default:
                                    continue;
                            }
                        }
                        else
                        {
                            // Plain columns go into Values only for a new W2, so a continuation
                            // row's other columns are ignored and the first row's values win.
                            if (isNew)
                            {
                                w2.Values.Add(nameContainer.ColumnName, nameContainer.Value);
                            }
                        }
                    }

                    // Only boxes that IsEmpty reports as holding data are kept. A continuation row
                    // appends its boxes, so one W2 can hold more than two state boxes.
                    if (!sb.IsEmpty()) w2.States.Add(sb);
                    if (!sb2.IsEmpty()) w2.States.Add(sb2);
                    if (!lb.IsEmpty()) w2.Locals.Add(lb);
                    if (!lb2.IsEmpty()) w2.Locals.Add(lb2);

                    // Each key holds a list, so continuation rows add their boxes under the same
                    // key instead of replacing them.
                    foreach (KeyValuePair<string, ExtendedBox> kvp in extended)
                    {
                        if (!w2.ExtendedValues.ContainsKey(kvp.Key))
                            w2.ExtendedValues.Add(kvp.Key, new List<ExtendedBox>());
                        w2.ExtendedValues[kvp.Key].Add(kvp.Value);
                    }

                    // Only new W2s are recorded and become prev; extended ones are already in the
                    // list.
                    if (isNew)
                    {
                        kvps.Add(new KeyValuePair<string, W2>(w2.Ssn, w2));
                        prev = w2;
                    }
                }
            }

            // The list follows SSN order, and Run's company checks use its first entry.
            return kvps.Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Runs this validator only when HasForm finds a w-2_ssa form in the transport.
        /// </summary>
        protected override bool ShouldUseProvider(Transport trans)
        {
            return HasForm(trans, "w-2_ssa");
        }
    }
}
