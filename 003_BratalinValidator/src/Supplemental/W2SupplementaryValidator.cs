/*
 * Validates the W-2 forms of a payroll transport and the W-3 totals that must match them. Run
 * loads the transport, and _coolateW2s merges the rows of every W-2_SSA form into one W2 object
 * per employee record. All of those W2 objects share a single company-values dictionary taken from
 * the first heading row. Company checks then run once on the first W2, per-employee checks run on
 * each W2, and ValidateCrossFormRules compares column totals against the first row of the W-3_SSA
 * form. Every finding is appended to one ExecutionResult that is passed by reference through all
 * the steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;
using System.Globalization;

namespace Bratalin.Validator.Supplemental
{
    /// <summary>
    /// Selected by ShouldUseProvider only for transports holding a W-2_SSA form; all of the work
    /// starts in Run.
    /// </summary>
    public class W2SupplementaryValidator : SupplementaryValidator
    {
        /// <summary>
        /// These nested delegate types take precedence over System.Action and System.Func inside
        /// the class, so every lambda below is typed by them.
        /// </summary>
        public delegate void Action<T, T2>(T t, T2 t2);
        public delegate void Action<T, T2, T3>(T t, T2 t2, T3 t3);
        public delegate R Func<T, out R>(T t);

        /// <summary>
        /// Errors found while grouping, such as blank SSNs, are recorded before any per-W2 check
        /// runs. With no W-2 rows the per-W2 loop does nothing, and only the cross-form totals run,
        /// comparing zero sums with the W-3.
        /// </summary>
        public override ExecutionResult Run(TransportProvider trans, OutputBase output)
        {
            ExecutionResult ret = new ExecutionResult();
            ret.NoMapping = false;
            ret.NoTransport = false;
            Transport t = trans.Load();
            Form[] forms = t.Forms;

            // Grouping comes first because every later check works on the merged W2 objects, not
            // on raw rows.
            List<W2> w2s = _coolateW2s(forms, ref ret);

            //Kind of a hack, but we only want to validate this once per transport, and not once per W2
            bool calledOnce = false;
            bool isAS400 = false;
            if (t.Header.SelectSingleNode("//xd[@n='IN_EMPCOUNT']") != null || t.Header.SelectSingleNode("//ExtendedData[contains(ExtendedName,'IN_EMPCOUNT')]") != null)
            {
                isAS400 = true;
            }

            foreach (W2 w2 in w2s)
            {
                // Company values are one dictionary shared by all W2s, so checking the first W2
                // covers every one of them.
                if (!calledOnce)
                {
                    ValidateCompanyDataRequiredFieldsNotEmpty(w2, ref ret);
                    ValidateCompanyEinMatches(w2, t.Ein, ref ret);
                    calledOnce = true;
                }

                ValidateWagesGreaterThanWithheld(w2, ref ret);

                ValidateEmployeeDataRequiredFieldsNotEmpty(w2, ref ret);
                ValidateEmployeeConditionalRules(w2, ref ret);
            }
            // Runs after the loop because it totals across all W2s at once.
            ValidateCrossFormRules(w2s, forms, ref ret);

            return ret;
        }

        private void ValidateCrossFormRules(List<W2> w2s, Form[] forms, ref ExecutionResult ret)
        {
            // Lambdas cannot use a ref parameter, so the error list is reached through the local
            // r.
            ExecutionResult r = ret;
            // Blank or whitespace-only text counts as missing and yields null. Other text is
            // parsed with currency styles in the current culture, so under en-US "$1,250.00" gives
            // 1250.00. Text that still fails to parse throws.
            Func<string,decimal?> _getNum = (str) =>
            {
                if (str == null)
                    return null;
                string valAsStr = (str??"").Trim();
                if (string.IsNullOrEmpty(valAsStr))
                {
                    return null;
                }
                return decimal.Parse(str, NumberStyles.Currency);
            };

            // Sums one column over every W2 and compares the sum with one W-3 column. The four
            // state and local names add up every state or local box of each W2, because those
            // amounts live in boxes rather than in Values; any other name reads Values directly.
            // Blank amounts count as zero, so two W-2s holding "1,000.00" and blank total 1000.00
            // and match a W-3 value of "1000".
            Action<string, string> c = (summer, compare) =>
            {
                decimal sum = 0;
                foreach (W2 w2 in w2s)
                {
                    if (summer == "State Wages")
                    {
                        decimal s = 0;
                        foreach (StateBox st in w2.States)
                            s = s + (_getNum(st.StateWages) ?? 0);
                        sum = sum + s;
                    }
                    else if (summer == "State Withheld")
                    {
                        decimal s = 0;
                        foreach (StateBox st in w2.States)
                            s = s + (_getNum(st.StateWithheld) ?? 0);
                        sum = sum + s;
                    }
                    else if (summer == "Local Wages")
                    {
                        decimal s = 0;
                        foreach (LocalBox lo in w2.Locals)
                            s = s + (_getNum(lo.LocalWages) ?? 0);
                        sum = sum + s;
                    }
                    else if (summer == "Local Withheld")
                    {
                        decimal s = 0;
                        foreach (LocalBox lo in w2.Locals)
                            s = s + (_getNum(lo.LocalWithheld) ?? 0);
                        sum = sum + s;
                    }
                    else
                    {
                        sum = sum + (_getNum(w2.Values[summer])??0);
                    }
                }

                // Only the first form named w-3_ssa is used, matched without regard to case; a missing
                // or empty one is reported once before these comparisons run.
                Form w3 = null;
                foreach (Form f in forms)
                {
                    if (f.Name.Equals("w-3_ssa", StringComparison.InvariantCultureIgnoreCase))
                    {
                        w3 = f;
                        break;
                    }
                }

                // Only the W-3's first row is read, and a blank cell counts as zero. The
                // comparison is exact, with no rounding tolerance.
                decimal num = _getNum(w3.Rows[0][compare].Value)??0;

                if (num != sum)
                {
                    ValidationHelper.AddError(ref r, sum.ToString() + " != " + num.ToString(), "ERRORMESSAGE", compare + " from W-3_SSA.xml must equal total of all " + summer + " on W-2_SSA.xml", "", -1, true);
                }
            };

            // The presence check runs before any comparison because each comparison reads the W-3
            // form directly. When the check fails, none of the totals are compared.
            if (!ValidationHelper.VerifyW3IsPresent(ref ret, forms)) return;

            // Each pair names the W-2 column to total and the W-3 column it must equal; here both
            // names are the same in every call.
            c("Federal Wages", "Federal Wages");
            c("SS Wages", "SS Wages");
            c("Medi Wages", "Medi Wages");
            c("Federal Withheld", "Federal Withheld");
            c("SS Withheld", "SS Withheld");
            c("SS Tips", "SS Tips");
            c("Dependent Care Benefits", "Dependent Care Benefits");
            c("Nonqualified Plans", "Nonqualified Plans");
            c("State Wages", "State Wages");
            c("State Withheld", "State Withheld");
            c("Local Wages", "Local Wages");
            c("Local Withheld", "Local Withheld");
            c("Medi Withheld", "Medi Withheld");
        }

        /// <summary>
        /// CompanyValues is built with a case-insensitive comparer in _coolateW2s, so lowercase
        /// keys like "ein" match headings in any case. Each blank field adds its own error, so a
        /// heading row missing all six fields yields six errors.
        /// </summary>
        private void ValidateCompanyDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
        {
            ExecutionResult ret = exe;
            Action<string, string> c= (field, properField) =>
                {
                    if (ValidationHelper.Empty(w2.CompanyValues, field))
                    {
                        ValidationHelper.AddError(ref ret, String.Empty, "Company " + properField + " cannot be blank.", field + " Required field", w2.Ssn, w2.EmpIndex, false);
                    }
                };
            c("ein", "EIN (Employer Identification Number)");
            c("cname", "Name");
            c("caddress1", "Address");
            c("ccity", "City");
            c("cstate", "State");
            c("czip[xxxxx00000]", "Zip Code");
        }

        /// <summary>
        /// Hyphens are removed from both sides before comparing, so "12-3456789" matches
        /// "123456789". A null transport EIN skips the check. The W-2 side is read under "EIN",
        /// which the case-insensitive company dictionary resolves.
        /// </summary>
        private void ValidateCompanyEinMatches(W2 w2, string rein, ref ExecutionResult exe)
        {
            if (rein == null)
                return;
            string realEin = rein.Replace("-", "");
            string w2Ein = w2.CompanyValues["EIN"].Replace("-", "");

            if (w2Ein != realEin)
            {
                ValidationHelper.AddError(ref exe, "RealEIN=" + realEin + " W2Ein=" + w2Ein, "Company EIN mismatch, please contact your payroll or accounting support team.", "Company EIN mismatch, please contact your payroll or accounting support team.", w2.Ssn, 0, false);
            }
        }

        /// <summary>
        /// Each missing field produces one error that names the employee by first and last name
        /// and, when an SSN is present, shows a masked SSN. The lambda reaches the result through
        /// the local ret because lambdas cannot use a ref parameter.
        /// </summary>
        private void ValidateEmployeeDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
        {
            ExecutionResult ret = exe;
            Action<string, string, string> c = (field, properField, badness) =>
                {
                    if (ValidationHelper.Empty(w2.Values, field))
                    {
                        string un = w2.Values["ENameF"];

                        if (!string.IsNullOrEmpty(w2.Values["ENameL"]))
                            un = un + " " + w2.Values["ENameL"];

                        string ssnAs = "";
                        // The mask shows only the last four characters of the SSN, or a shorter
                        // SSN whole.
                        if (!string.IsNullOrEmpty(w2.Values["SSN"]))
                            ssnAs =  ": XXX-XX-" + w2.Values["SSN"].Substring(Math.Max(0, w2.Values["SSN"].Length - 4)) ;

                        ValidationHelper.AddError(ref ret, String.Empty, "Employee " + un + ssnAs + " has " + badness + " " + properField, field + " Required field", w2.Ssn, w2.EmpIndex, false);
                    }

                };
            c("ssn", "SSN", "a blank");
            c("enamef", "First Name", "a blank");
            c("enamel", "Last Name", "a blank");
            c("eaddress1", "Address", "a blank");
            c("ecity", "City", "a blank");
            string fullName = w2.Values["ENameF"];
            if (!string.IsNullOrEmpty(w2.Values["ENameL"]))
                fullName = fullName + " " + w2.Values["ENameL"];

            // A value of "###-##-####" is not empty, so the required-field loop above passes it.
            // It is reported here as a blank SSN as well.
            if (w2.Values["SSN"] == "###-##-####")
                ValidationHelper.AddError(ref ret, w2.Values["SSN"], "Employee " + fullName + " has a blank SSN",
                    "SSN Required field", w2.Ssn, w2.EmpIndex, false);
        }

        /// <summary>
        /// Compares each wage with its withholding only when both are present, and skips a pair
        /// where both are zero. Federal, SS and Medicare pairs fail only when withholding exceeds
        /// wages, so 100 and 100 pass. State pairs fail when wages are at most the withholding, so
        /// state amounts of 100 and 100 are an error.
        /// </summary>
        private void ValidateWagesGreaterThanWithheld(W2 w2, ref ExecutionResult exe)
        {
            Dictionary<string, string> d = new Dictionary<string,string>();
            d.Add("federal wages", "federal withheld");
            d.Add("ss wages", "ss withheld");
            d.Add("medi wages", "medi withheld");
            decimal w;
            decimal withh;

            w = 0;
            withh = 0;
            foreach (KeyValuePair<string, string> kvp in d)
            {
                if (!ValidationHelper.Empty(w2.Values, kvp.Key) && !ValidationHelper.Empty(w2.Values, kvp.Value))
                {
                    w = 0;
                    withh = 0;
                    // Parsed with the default number style of decimal.Parse in the current
                    // culture, not the currency style used for the W-3 totals, so a currency
                    // symbol in these cells makes the parse throw.
                    w = decimal.Parse(w2.Values[kvp.Key]);
                    withh = decimal.Parse(w2.Values[kvp.Value]);
                    if (w == 0 && withh == 0)
                        continue;
                    if (w < withh)
                    {
                        ValidationHelper.AddError(ref exe, withh.ToString() + ">" + w.ToString(), "Employee " + w2.Values["ENameF"] + " " + w2.Values["ENameL"] + ": " + kvp.Value + " is greater than " + kvp.Key, kvp.Value + " > " + kvp.Key, w2.Ssn, w2.EmpIndex, false);
                    }
                }

            }

            // Each state box is checked on its own, and a box with either amount blank is skipped.
            foreach (StateBox s in w2.States)
            {
                w = 0;
                withh = 0;
                if (string.IsNullOrEmpty(s.StateWages) || string.IsNullOrEmpty(s.StateWithheld))
                    continue;
                w = decimal.Parse(s.StateWages);
                withh = decimal.Parse(s.StateWithheld);
                if (w == 0 && withh == 0)
                    continue;
                if (w <= withh)
                {
                    ValidationHelper.AddError(ref exe, w.ToString() + " <= " + withh.ToString() + s.State, 
                        "ERRORMESSAGE", "State wages > state withholding", w2.Ssn, w2.EmpIndex, true);
                }
            }
        }

        /// <summary>
        /// State and Zip may be blank only when ECountry is set, and a US Zip cannot appear
        /// together with ECountryZip. State boxes whose code is "in", in any case, skip the state,
        /// StateID and StateWages checks; every other non-blank state needs all three. A local box
        /// with a name needs LocalWages.
        /// </summary>
        private void ValidateEmployeeConditionalRules(W2 w2, ref ExecutionResult ret)
        {

                         // Unlike in the required-field messages, the space is always added here,
                         // so a blank last name leaves a trailing space in the label.
                         string un = w2.Values["ENameF"] + " " + w2.Values["ENameL"];
                        // The mask uses the last four SSN characters (a shorter SSN whole), which
                        // the grouping step guarantees are non-empty.
                        string ssnAs =  ": XXX-XX-" + w2.Values["SSN"].Substring(Math.Max(0, w2.Values["SSN"].Length - 4)) ;



            if (ValidationHelper.Empty(w2.Values, "EState") && ValidationHelper.Empty(w2.Values, "ECountry"))
            {
                ValidationHelper.AddError(ref ret, string.Empty, "Employee " + un + ssnAs + " address has invalid State.", "EState unless ECountry has a value", w2.Ssn, w2.EmpIndex, false);
            }
            if (ValidationHelper.Empty( w2.Values, "EZip*[xxxxx00000]") && ValidationHelper.Empty(w2.Values, "ECountry"))
            {
                ValidationHelper.AddError(ref ret, string.Empty, "Employee " + un + ssnAs + " address has an invalid Zip Code", "EZip*[xxxxx00000] unless ECountry has a value", w2.Ssn, w2.EmpIndex, false);
            }
            

            // The zip helper receives both zip column keys along with the employee label it uses
            // in its messages.
            ValidationHelper.VerifyFieldIsValidZip(ref ret, w2.Values, "EZip*[xxxxx00000]",
           "EZip*[000000xxxx]", w2.Ssn, un + ssnAs, w2.EmpIndex);

            // Each extended key may hold several boxes, one for each merged row, and all of them
            // are passed to the helper.
            ValidationHelper.VerifyExtendedFieldsHaveBothNamesAndValues(ref ret, w2.ExtendedValues, w2.Ssn, w2.EmpIndex);

            if (!ValidationHelper.Empty(w2.Values, "ECountryZip") && !ValidationHelper.Empty(w2.Values, "EZip*[xxxxx00000]"))
            {
                ValidationHelper.AddError(ref ret, "ECountryZip: " + w2.Values["ECountryZip"] + " Zip Code: " + w2.Values["EZip*[xxxxx00000]"], "Employee " + un + ssnAs + "can't have both a US Zip and a Foreign Zip", "Can't have both a US Zip and a Foreign Zip", w2.Ssn, w2.EmpIndex, false);
            }

            foreach (StateBox s in w2.States)
            {
                if (!string.IsNullOrEmpty(s.State) && !s.State.Equals("in", StringComparison.InvariantCultureIgnoreCase))
                {
                    ValidationHelper.VerifyFieldIsValidState(ref ret, "state", s.State, w2.Ssn, w2.EmpIndex);

                    if (string.IsNullOrEmpty(s.StateId))
                    {
                        ValidationHelper.AddError(ref ret, "State=" + s.State, "Employee " + un + ssnAs + " StateID must have a value if State has a value", "StateID must have a value if State has a value ", w2.Ssn, w2.EmpIndex, false);
                    }

                    if (string.IsNullOrEmpty(s.StateWages))
                    {
                        ValidationHelper.AddError(ref ret, "State=" + s.State, "ERRORMESSAGE", "StateWages must have a value if State has a value ", w2.Ssn, w2.EmpIndex, true);
                    }
                }
                
            }
            // Locals are checked on their own, without regard to their associated state box.
            foreach (LocalBox l in w2.Locals)
            {
                if (!string.IsNullOrEmpty(l.Local) && string.IsNullOrEmpty(l.LocalWages))
                {
                    ValidationHelper.AddError(ref ret, "Local=" + l.Local, "ERRORMESSAGE", "LocalWages must have a value if Local has a value ", w2.Ssn, w2.EmpIndex, true);
                }
            }
        }

        private void ValidateLocalForIndiana(W2 w2, ref ExecutionResult ret)
        {
            string[] inCounties = { "01ADMS", "02ALLE", "03BART", "04BENT", "05BLKF", "06BOON", "07BRWN", "08CARR", "09CASS", "10CLRK", "11CLAY", "12CLIN", "13CRWF", "14DAVI", "15DEAR", "16DECA", "17DEKA", "18DELA", "19DUBO", "20ELKH", "21FAYE", "22FLYD", "23FOUN", "24FRNK", "25FULT", "26GIBS", "27GRNT", "28GREE", "29HAMI", "30HANC", "31HARR", "32HEND", "33HENR", "34HOWR", "35HUNT", "36JACK", "37JASP", "38JAY", "39JEFF", "40JENN", "41JOHN", "42KNOX", "43KOSC", "44LAGR", "45LAKE", "46LAPO", "47LAWR", "48MADI", "49MARI", "50MARS", "51MART", "52MIAM", "53MONR", "54MONT", "55MORG", "56NEWT", "57NOBL", "58OHIO", "59ORAN", "60OWEN", "61PARK", "62PERR", "63PIKE", "64PORT", "65POSE", "66PULA", "67PUTN", "68RAND", "69RIPL", "70RUSH", "71STJO", "72SCOT", "73SHEL", "74SPEN", "75STAR", "76STEU", "77SULL", "78SWIT", "79TIPP", "80TIPT", "81UNIO", "82VAND", "83VERM", "84VIGO", "85WABA", "86WARR", "87WARR", "88WASH", "89WAYN", "90WELL", "91WHIT","92WHTL" , "02ALIC" };

            var locals = w2.Locals;
            if (w2.States.Count > 0)
            {
                if (w2.States.Any(x => x.State.Equals("IN", StringComparison.CurrentCultureIgnoreCase)))
                {
                    if (!locals.Any(x => inCounties.Contains(x.Local, StringComparer.CurrentCultureIgnoreCase)))
                    {
                        ValidationHelper.AddError(ref ret, "SSN=" + w2.Ssn, "Incorrect or missing locality for state with SSN " + w2.Ssn, "If E1State* = IN, E1Local* must have one of the IN County names (seelist)", w2.Ssn, w2.EmpIndex, false);
                    }
                }
            }
        }

        /// <summary>
        /// Merges the rows of every W-2_SSA form into W2 objects in SSN order. Heading rows (Id 0)
        /// supply the company values, and rows without an SSN are reported and dropped. A row whose
        /// SSN continues the previous W2 on the next row Id adds its state, local and extended
        /// boxes to that W2 instead of starting a new one.
        /// </summary>
        private List<W2> _coolateW2s(Form[] forms, ref ExecutionResult exe)
        {
            List<KeyValuePair<string, W2>> ret = new List<KeyValuePair<string, W2>>();
            W2 lastW2 = null;

            // Rows from all W-2_SSA forms are pooled and sorted by SSN text, and rows without an
            // SSN cell sort as an empty string. OrderBy is stable, so rows sharing an SSN keep
            // their form and row order, and the consecutive-Id test below relies on that order.
            var acc = from f in forms where f.Name != null && f.Name.Equals("W-2_SSA", StringComparison.InvariantCultureIgnoreCase) from row in f.Rows where row != null orderby (row.HasCell("SSN") ? row["SSN"].Value : "") select row;

            Dictionary<string, string> companyValues = null;

            int lastIndex = 0;
            foreach (FormRow row in acc)
            {
                if (row == null)//should never be hit.  if the row is null, then it shouldn't exist in the container in the first place
                    continue;
                if (row.Id == 0)
                {
                    //this is the first row in a form.  It's always the headings
                    //we will deal with this as company information
                    if (companyValues == null)
                    {
                        // Only the first heading row found is used, and every W2 shares its
                        // dictionary by reference. Cells are indexed from 1 to Length, and a
                        // column name repeated without regard to case makes Add throw.
                        companyValues = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
                        for (int i = 1; i <= row.Length; i++)
                        {
                            FormCell cel = row[i];
                            companyValues.Add(cel.ColumnName, cel.Value);
                        }
                    }
                    continue;
                }
                // A row lacking the SSN cell and a row with an empty SSN get the same error and
                // are skipped, with the row Id given as the index.
                if (row.HasCell("SSN") == false)
                {
                    ValidationHelper.AddError(ref exe, "",
                        string.Format("{0} {1} has a blank Social Security Number", row["ENameF"].Value, row["ENameL"].Value),
                        "Required SSN", "", row.Id, false);
                    continue;
                }
                string ssn = row["SSN"].Value;
                if (string.IsNullOrEmpty(ssn))
                {
                    ValidationHelper.AddError(ref exe, "",
                        string.Format("{0} {1} has a blank Social Security Number", row["ENameF"].Value, row["ENameL"].Value),
                        "Required SSN", "", row.Id, false);
                    continue;
                }

                W2 w2 = null;
                // A row joins the previous W2 only when lastW2.Equals accepts the SSN; otherwise a
                // new W2 is started for it.
                if (lastW2 != null && lastW2.Equals(ssn))
                    w2 = lastW2;

                bool validate = false;
                if (w2 != null)
                {
                    // A same-SSN row that does not directly follow the last accepted row Id counts
                    // as a second record. The SSNs 000-00-0000 and 999-99-9999 are exempt and
                    // merge into the previous W2 instead. A second record is a duplicate error
                    // when either Employment Code is blank or both codes match, and the row is
                    // then dropped without updating lastIndex. With different codes it starts a
                    // separate W2, while rows 5 and 9 both coded "R" report row 9.
                    if (row.Id != lastIndex + 1 && ssn != "000-00-0000" && ssn != "999-99-9999") //Check that we are at a new W2
                    {
                        if (string.IsNullOrEmpty(w2.Values["Employment Code"]) || string.IsNullOrEmpty(row["Employment Code"].Value) || w2.Values["Employment Code"] == row["Employment Code"].Value)
                        {
                            ValidationHelper.AddError(ref exe, "", string.Format("Duplicate SSN's found for {0} {1}: {2} Contact Support at (555) 010-0199.", w2.Values["ENameF"], w2.Values["ENameL"], ssn),
                        "Noncontingent SSN", ssn, row.Id, false, null);
                            continue;
                        }
                        else
                            w2 = null;
                    }
                }
                if (w2 == null)
                {
                    w2 = new W2();
                    w2.CompanyValues = companyValues;
                    w2.Ssn = ssn;
                    w2.EmpIndex = row.Id;
                    validate = true;
                }
                // lastIndex tracks the last accepted row, so rows 5 and 6 with the same SSN merge
                // into one W2 whose EmpIndex is 5.
                lastIndex = row.Id;

                // Each row fills two state boxes and two local boxes from its E1 and E2 columns,
                // with each state box linked to its local box. Continuation rows add their own
                // boxes, so a merged W2 can hold more than two of each.
                StateBox b1 = new StateBox();
                StateBox b2 = new StateBox();
                LocalBox bo1 = new LocalBox();
                LocalBox bo2 = new LocalBox();
                b1.AssociatedLocal = bo1;
                b2.AssociatedLocal = bo2;
                bo1.AssociatedState = b1;
                bo2.AssociatedState = b2;

                b1.W2Name = "E1State";
                b2.W2Name = "E2State";
                bo1.W2Name = "E1Local";
                bo2.W2Name = "E2Local";

                // Extended boxes are keyed by their name column, so a name and its value, which
                // arrive as separate cells, end up in one box.
                Dictionary<string, ExtendedBox> exBox = new Dictionary<string, ExtendedBox>();

                for (int i = 1; i <= row.Length; i++)
                {
                    FormCell cel = row[i];
                    // Columns starting with "12" or "14" hold extended pairs. A column ending in
                    // "1" holds the name, and any other is mapped to its name column by replacing
                    // its last character with "1", so "12a2" fills the value of the box keyed
                    // "12a1". Blank cells are ignored.
                    if (cel.ColumnName.StartsWith("12") || cel.ColumnName.StartsWith("14"))//extended values
                    {
                        if (!string.IsNullOrEmpty(cel.Value))
                        {
                            if (cel.ColumnName.EndsWith("1"))//Name
                            {
                                if (!exBox.ContainsKey(cel.ColumnName))
                                    exBox.Add(cel.ColumnName, new ExtendedBox());
                                exBox[cel.ColumnName].Name = cel.Value;
                            }
                            else//Value
                            {
                                string nam = cel.ColumnName.Substring(0, cel.ColumnName.Length - 1) + "1";
                                if (!exBox.ContainsKey(nam))
                                    exBox.Add(nam, new ExtendedBox());
                                exBox[nam].Value = cel.Value;
                            }
                        }
                        continue;
                    }
                    // The digit after E picks box 1 or 2, and the lowercased remainder picks the
                    // field, so "E2StateWages" sets b2.StateWages. Unrecognised suffixes are
                    // dropped.
                    if (cel.ColumnName.StartsWith("E1") || cel.ColumnName.StartsWith("E2"))//state\local values
                    {
                        string colName = cel.ColumnName.ToLower();
                        int cur = int.Parse(colName.Substring(1, 1));

                        StateBox bx = cur == 1 ? b1 : b2;
                        LocalBox bxLoc = cur == 1 ? bo1 : bo2;

                        colName = colName.Substring(2);
                        switch (colName)
                        {
                            case "state":
                                bx.State = cel.Value;
                                break;
                            case "stateid":
                                bx.StateId = cel.Value;
                                break;
                            case "statewages":
                                bx.StateWages = cel.Value;
                                break;
                            case "statewithheld":
                                bx.StateWithheld = cel.Value;
                                break;
                            case "local":
                                bxLoc.Local = cel.Value;
                                break;
                            case "localwages":
                                bxLoc.LocalWages = cel.Value;
                                break;
                            case "localwithheld":
                                bxLoc.LocalWithheld = cel.Value;
                                break;
                        }
                        continue;
                    }
                    // Only the row that starts a W2 fills Values. A continuation row adds boxes
                    // only, so its other columns are never added to Values a second time.
                    if (validate)
                        w2.Values.Add(cel.ColumnName, cel.Value);
                }

                // Boxes that IsEmpty reports as empty are not kept.
                if (!b1.IsEmpty())
                    w2.States.Add(b1);
                if (!b2.IsEmpty())
                    w2.States.Add(b2);
                if (!bo1.IsEmpty())
                    w2.Locals.Add(bo1);
                if (!bo2.IsEmpty())
                    w2.Locals.Add(bo2);

                // Each extended key keeps a list, so merged rows append to it rather than
                // overwrite it.
                foreach (KeyValuePair<string, ExtendedBox> kvp in exBox)
                {
                    if (!w2.ExtendedValues.ContainsKey(kvp.Key))
                        w2.ExtendedValues.Add(kvp.Key, new List<ExtendedBox>());

                    w2.ExtendedValues[kvp.Key].Add(kvp.Value);
                }

                // Only new W2s are added to the list and become lastW2; merged rows update the W2
                // they already belong to.
                if (validate)
                {
                    ret.Add(new KeyValuePair<string, W2>(w2.Ssn, w2));
                    lastW2 = w2;
                }
            }

            // The SSN keys are dropped, and the list keeps the order of creation, which follows
            // the SSN sort.
            return ret.Select(x => x.Value).ToList();
        }

        /// <summary>
        /// The validator applies only when HasForm finds a form named w-2_ssa in the transport.
        /// </summary>
        protected override bool ShouldUseProvider(Transport trans)
        {
            return HasForm(trans, "w-2_ssa");
        }
    }
}
