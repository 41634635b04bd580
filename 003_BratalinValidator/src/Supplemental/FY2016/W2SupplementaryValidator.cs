/*
 * Validates the W-2_SSA rows of a transport. Run loads the forms, and _coolateW2s sorts the rows
 * by SSN and folds them into one W2 object per employee, holding company values, state and local
 * boxes, and paired 12/14 columns. Per-W2 checks then run on each object, and finally the summed
 * W-2 amounts are compared with the W-3_SSA form. Every check appends errors through
 * ValidationHelper.AddError to the one ExecutionResult that Run returns. ShouldUseProvider limits
 * this validator to transports carrying a w-2_ssa form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2016
{
    public class W2SupplementaryValidator : SupplementaryValidator
    {
        #region Overrides of SupplementaryValidator

        /// <summary>
        /// The order of the checks is fixed. Collation comes first, because every later check reads
        /// the W2 objects it builds. The per-W2 checks come next. The cross-form totals come last,
        /// since they need every W2.
        /// </summary>
        public override ExecutionResult Run(TransportProvider trans, OutputBase output)
        {

            var ret = new ExecutionResult();
            
            // Both flags are cleared before any check runs, and nothing later in this method sets
            // them again.
            ret.NoMapping = false;
            ret.NoTransport = false;

            Bratalin.Validator.TransportProviders.Transport transport = trans.Load();
            Form[] forms = transport.Forms;

            // ret is passed by ref so that collation errors, such as blank or duplicate SSNs, land
            // in the same result as the later checks.
            List<W2> w2s = _coolateW2s(forms, ref ret);

            //Company settings
            bool done = false;
            // Computed from either header layout, but nothing below reads it.
            bool hasEmpCount = transport.Header?.SelectSingleNode("//xd[@n='IN_EMPCOUNT']") != null || transport.Header?.SelectSingleNode("//ExtendedData[contains(ExtendedName,'IN_EMPCOUNT')]") != null;
            foreach (W2 w2 in w2s)
            {
                // The company checks run once, on the first W2 in SSN order. W2s built after the
                // company row share its single dictionary, so repeating the check per W2 would add
                // the same errors again.
                if (done == false)
                {
                    this.ValidateCompanyDataRequiredFieldsNotEmpty(w2, ref ret);
                    // A null transport EIN makes ValidateCompanyEinMatches return without
                    // comparing.
                    this.ValidateCompanyEinMatches(w2, transport.Ein, ref ret);
                    done = true;
                }
                // have to do this in the loop for every w2 because we store the locals on Company
                this.ValidateLocalForIndiana(w2, ref ret);
                this.ValidateWagesGreaterThanWithheld(w2, ref ret);
                this.ValidateEmployeeDataRequiredFieldsNotEmpty(w2, ref ret);
                this.ValidateEmployeeConditionalRules(w2, ref ret);
            }

            // Runs once after the loop because it sums over every W2 collected above.
            this.ValidateCrossFormRules(w2s, forms, ref ret);

            return ret;
        }

        /// <summary>
        /// These nested delegates shadow System.Action and System.Func inside this class, so the
        /// lambdas below are typed by them. The three-argument Action serves the employee
        /// required-field check.
        /// </summary>
        public delegate void Action<T, T2>(T t, T2 t2);
        public delegate void Action<T, T2, T3>(T t, T2 t2, T3 t3);
        public delegate R Func<T, out R>(T t);
        #endregion Overrides of SupplementaryValidator

        /// <summary>
        /// For each of thirteen names, sums that value across all W2s. It compares the sum with the
        /// same-named column on the first row of the first W-3_SSA form, adding one error per
        /// mismatched total.
        /// </summary>
        private void ValidateCrossFormRules(List<W2> w2s, Form[] forms, ref ExecutionResult ret)
        {
            // A lambda cannot capture a ref parameter, so ret is copied into local and
            // compareTotals adds its errors through that copy.
            ExecutionResult local = ret;

            // Turns cell text into a number. Null, empty or whitespace gives null, which callers
            // read as zero. Other text is parsed in currency style, so "1,250.00" gives 1250.00
            // and "(5)" gives -5. Non-numeric text throws FormatException.
            Func<string, decimal?> _getNum = (str) => {
                if (str == null) return default(decimal?);
                if (String.IsNullOrEmpty(str.Trim())) return default(decimal?);
                return decimal.Parse(str, System.Globalization.NumberStyles.Currency);
            };

            // summer names the W-2 value to add up, and compare names the W-3 column. Example: W2s
            // with Federal Wages "1,000.00" and "2,500" total 3500. That matches a W-3 value of
            // "3500.00", because decimal equality ignores trailing zeros.
            Action<string, string> compareTotals = (summer, compare) => {
                decimal fromW2s = default(decimal);
                foreach (W2 w2a in w2s)
                {
                    // The four state and local names are not single values. Each adds every box on
                    // each W2, so an employee with two state boxes contributes both amounts.
                    if (summer == "State Wages")
                    {
                        decimal x = default(decimal);
                        foreach (StateBox sb in w2a.States)
                        {
                            x += _getNum(sb.StateWages).GetValueOrDefault();   
                        }
                        fromW2s += x;
                    }
                    else if (summer == "State Withheld")
                    {
                        decimal x = default(decimal);
                        foreach (StateBox sb in w2a.States)
                        {
                            x += _getNum(sb.StateWithheld).GetValueOrDefault();
                        }
                        fromW2s += x;
                    }
                    else if (summer == "Local Wages")
                    {
                        decimal x = default(decimal);
                        foreach (LocalBox lb in w2a.Locals)
                        {
                            x += _getNum(lb.LocalWages).GetValueOrDefault();
                        }
                        fromW2s += x;
                    }
                    else if (summer == "Local Withheld")
                    {
                        decimal x = default(decimal);
                        foreach (LocalBox lb in w2a.Locals)
                        {
                            x += _getNum(lb.LocalWithheld).GetValueOrDefault();
                        }
                        fromW2s += x;
                    }
                    else
                    {
                        // Any other name is read straight from the W2's plain values, and a blank
                        // cell counts as zero.
                        fromW2s += _getNum(w2a.Values[summer]).GetValueOrDefault();
                    }
                }

                Form w3ssa = null;
                // Only the first W-3_SSA form is used; a missing or empty one is reported once
                // before these comparisons run.
                foreach(Form f in forms){
                    if(f.Name.Equals("w-3_ssa", StringComparison.InvariantCultureIgnoreCase)){
                        w3ssa = f;
                        break;
                    }
                }
                // A blank W-3 cell also counts as zero, so it matches W-2 totals that are all
                // blank or zero.
                decimal fromw3ssa = _getNum(w3ssa.Rows[0][compare].Value).GetValueOrDefault();

                // The detail puts the W-2 total first and then the W-3 value, for example "3500 !=
                // 3400".
                if(fromw3ssa != fromW2s){
                    ValidationHelper.AddError(ref local,
                                              fromW2s.ToString() + " != " + fromw3ssa.ToString(),
                                              "ERRORMESSAGE",
                                              compare + " from W-3_SSA.xml must equal total of all " + summer + " on W-2_SSA.xml",
                                              string.Empty,
                                              -1,
                                              true);
                }
            };

            // The return value gates every comparison below, so compareTotals never runs when it
            // is false.
            if (!ValidationHelper.VerifyW3IsPresent(ref ret, forms)) return;

            // Each call uses the same name on both forms, and every mismatch adds its own error.
            // One bad file can therefore yield up to thirteen errors.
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

        /// <summary>
        /// Checks six company fields in one W2's company values. Each blank one is reported with
        /// that W2's SSN and employee index.
        /// </summary>
        private void ValidateCompanyDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
        {
            // Copied into a local because the lambda below cannot capture the ref parameter exe.
            ExecutionResult local = exe;
            Action<string, string> valBlank = (field, properField) =>
            {
                if (ValidationHelper.Empty(w2.CompanyValues, field))
                {
                    ValidationHelper.AddError(ref local, string.Empty, "Company " + properField + " cannot be blank.", field + " Required field", w2.Ssn, w2.EmpIndex);
                }
            };

            valBlank("ein", "EIN (Employer Identification Number)");
            valBlank("cname", "Name");
            valBlank("caddress1", "Address");
            valBlank("ccity", "City");
            valBlank("cstate", "State");
            valBlank("czip[xxxxx00000]", "Zip Code");
        }

        /// <summary>
        /// Compares the W2's company EIN with the transport EIN after removing dashes from both, so
        /// "12-3456789" and "123456789" match.
        /// </summary>
        private void ValidateCompanyEinMatches(W2 w2, string rein, ref ExecutionResult exe)
        {
            if (rein == null) return;
            string realEin = rein.Replace("-", "");
            // Without an EIN column the blank EIN is already reported, so there is nothing to compare.
            if (!w2.CompanyValues.ContainsKey("EIN")) return;
            string w2Ein = w2.CompanyValues["EIN"].Replace("-", "");

            if (w2Ein != realEin)
            {
                ValidationHelper.AddError(ref exe, "RealEIN=" + realEin + " W2Ein=" + w2Ein, "Company EIN mismatch, please contact your payroll or accounting support team.", "Company EIN mismatch, please contact your payroll or accounting support team.", w2.Ssn, 0);
            }
        } //ValidateCompanyEinMatches


        /// <summary>
        /// Reports each of five required employee fields that is blank, naming the employee and
        /// masking the SSN. It then reports an SSN equal to the literal pattern ###-##-#### as
        /// blank.
        /// </summary>
        private void ValidateEmployeeDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
        {
            ExecutionResult local = exe;
            // badness is the word placed before the field label. Each message reads "Employee",
            // the full name, the masked SSN, and then for example "has a blank City".
            Action<string, string, string> valBlank = (field, properField, badness) =>
            {
                if (!ValidationHelper.Empty(w2.Values, field)) return;

                // The last name is appended only when present, so a missing one leaves no trailing
                // space.
                string fullName = w2.Values["ENameF"];
                if (!String.IsNullOrEmpty(w2.Values["ENameL"]))
                {
                    fullName += " " + w2.Values["ENameL"];
                }

                string fourDigits = "";
                // Shows the last four characters of a non-empty SSN; a shorter value is shown
                // whole.
                if (!String.IsNullOrEmpty(w2.Values["SSN"]))
                {
                    fourDigits = ": XXX-XX-" + w2.Values["SSN"].Substring(Math.Max(0, w2.Values["SSN"].Length - 4));
                }
                ValidationHelper.AddError(ref local,
                                          string.Empty,
                                          "Employee " + fullName + fourDigits + " has " + badness + " " + properField,
                                          field + " Required field",
                                          w2.Ssn,
                                          w2.EmpIndex);
            };

            valBlank("ssn", "SSN", "a blank");
            valBlank("enamef", "First Name", "a blank");
            valBlank("enamel", "Last Name", "a blank");
            valBlank("eaddress1", "Address", "a blank");
            valBlank("ecity", "City", "a blank");
            // The name is rebuilt outside the lambda for the pattern check below, which reports
            // without a masked SSN.
            var realName = w2.Values["ENameF"];
            if (!String.IsNullOrEmpty(w2.Values["ENameL"]))
            {
                realName += " " + w2.Values["ENameL"];
            }
            // An SSN of exactly ###-##-#### counts as blank even though the text is not empty. The
            // raw value goes into the error detail.
            if (w2.Values["SSN"] == "###-##-####")
            {
                var finalName = "Employee " + realName + " has a blank SSN";
                ValidationHelper.AddError(ref local, w2.Values["SSN"], finalName, "SSN Required field", w2.Ssn, w2.EmpIndex);
            }
        }

        /// <summary>
        /// Checks that withholding does not exceed wages, with a different boundary for the two
        /// kinds of amount. For the federal, ss and medi pairs, an error is added only when
        /// withheld is strictly greater. For each state box, an error is added when wages are less
        /// than or equal to withheld. Example: wages 500 and withheld 500 pass a federal pair but
        /// fail a state box. A pair of 0 and 0 is skipped in both loops.
        /// </summary>
        private void ValidateWagesGreaterThanWithheld(W2 w2, ref ExecutionResult exe)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("federal wages", "federal withheld");
            pairs.Add("ss wages", "ss withheld");
            pairs.Add("medi wages", "medi withheld");

            decimal a = default(decimal);
            decimal b = default(decimal);

            foreach (KeyValuePair<string, string> pair in pairs)
            {
                // A pair is parsed only when both values are filled. Text that is not a
                // currency-style number throws FormatException and ends the whole check.
                if (!ValidationHelper.Empty(w2.Values, pair.Key) && !ValidationHelper.Empty(w2.Values, pair.Value))
                {
                    a = default(decimal);
                    b = default(decimal);

                    // Currency style, as in _getNum, so "$1,200.50" reads as 1200.50.
                    a = decimal.Parse(w2.Values[pair.Key], System.Globalization.NumberStyles.Currency);
                    b = decimal.Parse(w2.Values[pair.Value], System.Globalization.NumberStyles.Currency);

                    if (a == decimal.Zero && b == decimal.Zero) continue;

                    if (a < b)
                    {
                        // The detail lists the withheld amount first, for example "600>500" for
                        // withheld 600 and wages 500.
                        ValidationHelper.AddError(ref exe,
                                                  b.ToString() + ">" + a.ToString(),
                                                  "Employee " + w2.Values["ENameF"] + " " + w2.Values["ENameL"] + ": " + pair.Value + " is greater than " + pair.Key,
                                                  pair.Value + " > " + pair.Key,
                                                  w2.Ssn,
                                                  w2.EmpIndex);
                    }
                }
            }

            foreach (StateBox sb in w2.States)
            {
                a = default(decimal);
                b = default(decimal);

                if (string.IsNullOrWhiteSpace(sb.StateWages) || string.IsNullOrWhiteSpace(sb.StateWithheld)) continue;

                a = decimal.Parse(sb.StateWages, System.Globalization.NumberStyles.Currency);
                b = decimal.Parse(sb.StateWithheld, System.Globalization.NumberStyles.Currency);

                if (a == decimal.Zero && b == decimal.Zero) continue;

                if (a <= b){
                    // The detail appends the state code straight after the amounts, for example
                    // "500 <= 500NY".
                    ValidationHelper.AddError(ref exe,
                                              a.ToString() + " <= " + b.ToString() + sb.State,
                                              "ERRORMESSAGE",
                                              "State wages > state withholding",
                                              w2.Ssn,
                                              w2.EmpIndex,
                                              true);
                }
            }
        }

        /// <summary>
        /// Checks one employee's address and state/local completeness. State and zip are required
        /// unless ECountry is filled, and a US zip and a foreign zip cannot both be present. Each
        /// non-IN state box needs a valid state, an ID and wages, and each named local box needs
        /// wages.
        /// </summary>
        private void ValidateEmployeeConditionalRules(W2 w2, ref ExecutionResult ret)
        {
            // Built before any check; an SSN shorter than four characters is shown whole.
            string fullName = w2.Values["ENameF"] + " " + w2.Values["ENameL"] + ": XXX-XX-" + w2.Values["SSN"].Substring(Math.Max(0, w2.Values["SSN"].Length - 4));

            // A blank EState passes when ECountry has a value, so a foreign address needs no
            // state.
            if (ValidationHelper.Empty(w2.Values, "EState") && ValidationHelper.Empty(w2.Values, "ECountry"))
            {
                ValidationHelper.AddError(ref ret,
                                          string.Empty,
                                          "Employee " + fullName + " address has invalid State.",
                                          "EState unless ECountry has a value",
                                          w2.Ssn,
                                          w2.EmpIndex);
            }
            if (ValidationHelper.Empty(w2.Values, "EZip*[xxxxx00000]") && ValidationHelper.Empty(w2.Values, "ECountry"))
            {
                ValidationHelper.AddError(ref ret,
                                          string.Empty,
                                          "Employee " + fullName + " address has an invalid Zip Code",
                                          "EZip*[xxxxx00000] unless ECountry has a value",
                                          w2.Ssn,
                                          w2.EmpIndex);
            }

            // The zip format and extended name/value pairs are checked by ValidationHelper, and
            // fullName is passed along to the zip check.
            ValidationHelper.VerifyFieldIsValidZip(ref ret, w2.Values, "EZip*[xxxxx00000]", "EZip*[000000xxxx]", w2.Ssn, fullName, w2.EmpIndex);
            ValidationHelper.VerifyExtendedFieldsHaveBothNamesAndValues(ref ret, w2.ExtendedValues, w2.Ssn, w2.EmpIndex);

            // Both values appear in the detail, so the maintainer can see which zip pair
            // conflicted.
            if (!ValidationHelper.Empty(w2.Values, "ECountryZip") && !ValidationHelper.Empty(w2.Values, "EZip*[xxxxx00000]"))
            {
                ValidationHelper.AddError(ref ret,
                                          "ECountryZip: " + w2.Values["ECountryZip"] + " Zip Code: "+ w2.Values["EZip*[xxxxx00000]"],
                                          "Employee " + fullName + "can't have both a US Zip and a Foreign Zip",
                                          "Can't have both a US Zip and a Foreign Zip",
                                          w2.Ssn,
                                          w2.EmpIndex);
            }

            // Boxes without a state are skipped. IN boxes, in any case, are also skipped here, so
            // an IN box with no StateID or wages raises none of these errors. IN is checked only
            // for a locality, in ValidateLocalForIndiana.
            foreach(StateBox sb in w2.States){
                if (string.IsNullOrEmpty(sb.State)) continue;
                if(sb.State.Equals("in", StringComparison.InvariantCultureIgnoreCase)) continue;

                ValidationHelper.VerifyFieldIsValidState(ref ret, "state", sb.State, w2.Ssn, w2.EmpIndex);

                if (string.IsNullOrEmpty(sb.StateId))
                {
                    ValidationHelper.AddError(ref ret, "State=" + sb.State,
                                              "Employee " + fullName + " StateID must have a value if State has a value",
                                              "StateID must have a value if State has a value " ,
                                              w2.Ssn,
                                              w2.EmpIndex);
                }

                if (string.IsNullOrEmpty(sb.StateWages))
                {
                    ValidationHelper.AddError(ref ret, "State=" + sb.State, "ERRORMESSAGE","StateWages must have a value if State has a value ", w2.Ssn, w2.EmpIndex, true);
                }
            }

            // Only a local with a name needs wages, so a box with wages but no local name passes.
            foreach(LocalBox lb in w2.Locals){
                if (string.IsNullOrEmpty(lb.Local)) continue;
                if (string.IsNullOrEmpty(lb.LocalWages))
                {
                    ValidationHelper.AddError(ref ret, "Local=" + lb.Local, "ERRORMESSAGE", "LocalWages must have a value if Local has a value ", w2.Ssn, w2.EmpIndex, true);
                }
            }
        }

        /// <summary>
        /// Applies only when some state box holds IN in any case. At least one local on the W2,
        /// from either box pair, must then hold a code from the list, compared case-insensitively.
        /// Example: state "in" with local "49mari" passes, while state IN with no locals fails.
        /// </summary>
        private void ValidateLocalForIndiana(W2 w2, ref ExecutionResult ret)
        {
            // These are the accepted local codes, which the error text calls IN county names. Any
            // entry here is accepted regardless of which state box the local belongs to.
            string[] locals = {"01ADMS","02ALLE","03BART","04BENT","05BLKF","06BOON","07BRWN","08CARR","09CASS","10CLRK","11CLAY","12CLIN","13CRWF","14DAVI","15DEAR","16DECA","17DEKA","18DELA","19DUBO","20ELKH","21FAYE","22FLYD","23FOUN","24FRNK","25FULT","26GIBS","27GRNT","28GREE","29HAMI","30HANC","31HARR","32HEND","33HENR","34HOWR","35HUNT","36JACK","37JASP","38JAY","39JEFF","40JENN","41JOHN","42KNOX","43KOSC","44LAGR","45LAKE","46LAPO","47LAWR","48MADI","49MARI","50MARS","51MART","52MIAM","53MONR","54MONT","55MORG","56NEWT","57NOBL","58OHIO","59ORAN","60OWEN","61PARK","62PERR","63PIKE","64PORT","65POSE","66PULA","67PUTN","68RAND","69RIPL","70RUSH","71STJO","72SCOT","73SHEL","74SPEN","75STAR","76STEU","77SULL","78SWIT","79TIPP","80TIPT","81UNIO","82VAND","83VERM","84VIGO","85WABA","86WARR","87WARR","88WASH","89WAYN","90WELL","91WHIT","92WHTL","02ALIC",}; 
            var theLocals = w2.Locals;

            // no need to validate this rule if the form doesnt have a state box (statebox is required)
            if (w2.States.Count == 0) return;

            // A box with only an ID or amounts has a null State, which is not IN.
            if (w2.States.Any(x => string.Equals(x.State, "IN", StringComparison.CurrentCultureIgnoreCase)))
            {
                if (!theLocals.Any(x => locals.Contains(x.Local, StringComparer.CurrentCultureIgnoreCase)))
                {
                    ValidationHelper.AddError(ref ret, "SSN=" + w2.Ssn, "Incorrect or missing locality for state with SSN " + w2.Ssn, "If E1State* = IN, E1Local* must have one of the IN County names (seelist)", w2.Ssn, w2.EmpIndex);
                }
            }
        }
        // each form contains lots of data, so go through it all and arrange the data internally.
        private List<W2> _coolateW2s(Form[] forms, ref ExecutionResult exe)
        {
            // Pairs are kept in creation order, and only the values are returned. The result
            // therefore follows the SSN order of the rows.
            List<KeyValuePair<string,W2>> preRet = new List<KeyValuePair<string,W2>>();
            
            W2 lastw2 = null;

            // Rows from every W-2_SSA form, matched case-insensitively on form name, are merged
            // and sorted ascending by SSN text. Rows without an SSN cell sort as an empty string,
            // ahead of any SSN. Sorting places rows with the same SSN next to each other, which
            // the lastw2 reuse below depends on.
            var allData = from x in forms
                          where x.Name != null && x.Name.Equals("W-2_SSA", StringComparison.InvariantCultureIgnoreCase)
                          from r in x.Rows
                          where r != null
                          orderby (r.HasCell("SSN") ? r["SSN"].Value : "") ascending
                          select r;

            Dictionary<string, string> companyInfo = null;

            int lastEmpIndex = 0;
            foreach (var row in allData)
            {
                if (row == null) continue;
                // A row with Id 0 is the company row. Only the first such row fills companyInfo,
                // later ones are skipped, and none becomes a W2.
                if (row.Id == 0)
                {
                    //company info is always empty except when id = 0
                    if (companyInfo == null)
                    {
                        companyInfo = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
                        // Cells are indexed from 1 to row.Length inclusive. Two column names equal
                        // under the case-insensitive comparer make Add throw ArgumentException.
                        for (int i = 1; i <= row.Length; i++)
                        {
                            var column = row[i];
                            companyInfo.Add(column.ColumnName, column.Value);
                        }
                    }
                    continue;
                }

                // A row with no SSN cell, or an empty one, is reported under its own Id and names
                // and never becomes a W2.
                if (!row.HasCell("SSN"))
                {
                    ValidationHelper.AddError(ref exe, "", string.Format("{0} {1} has a blank Social Security Number", row["ENameF"].Value, row["ENameL"].Value), "Required SSN", "", row.Id);
                    continue;
                }

                var ssn = row["SSN"].Value;
                if (String.IsNullOrEmpty(ssn))
                {
                    ValidationHelper.AddError(ref exe, "", string.Format("{0} {1} has a blank Social Security Number", row["ENameF"].Value, row["ENameL"].Value), "Required SSN", "", row.Id);
                    continue;
                }
                W2 w2 = null;
                // Reuse follows W2's own Equals against the SSN string. When that holds, this row
                // adds to the previous W2 instead of starting a new one.
                if (lastw2 != null && lastw2.Equals(ssn))
                {
                    w2 = lastw2;
                }
                bool createEntry = false;

                //dont add this path to error messages cuz its not contingent
                if (w2 != null && row.Id != lastEmpIndex + 1 && ssn != "000-00-0000" && ssn != "999-99-9999")
                {
                    // could be the 2 scenarios: different employee col1, or same employee, different col1 (client facing)
                    // either the user sent the same ssn to 2 different people (error), or they updated the employee
                    if (string.IsNullOrEmpty(w2.Values["Employment Code"]) || string.IsNullOrEmpty(row["Employment Code"].Value) || w2.Values["Employment Code"] == row["Employment Code"].Value)
                    {
                        ValidationHelper.AddError(ref exe, "", string.Format("Duplicate SSN's found for {0} {1}: {2} Contact Support at (555) 555-0100.",
                                                                              w2.Values["ENameF"],
                                                                              w2.Values["ENameL"],
                                                                              ssn), "Noncontingent SSN", ssn, row.Id);
                        continue;
                    }
                    else
                    {
                        w2 = null;
                    }
                }
                if (w2 == null)
                {
                    // A new W2 takes the shared company dictionary, the SSN, and this row's Id as
                    // its employee index.
                    w2 = new W2();
                    // Without a company row the W2 keeps its own empty company values.
                    if (companyInfo != null) w2.CompanyValues = companyInfo;
                    w2.Ssn = ssn;
                    w2.EmpIndex = row.Id;
                    createEntry = true;
                }

                // This is also updated for merged rows, so a run of consecutive Ids with one SSN
                // stays contiguous.
                lastEmpIndex = row.Id;

                // Each row gets fresh box pairs. State box 1 is linked both ways with local box 1,
                // and box 2 with box 2, while W2Name records the column prefix each came from.
                StateBox stateOne = new StateBox(), stateTwo = new StateBox();
                LocalBox localOne = new LocalBox(), localTwo = new LocalBox();
                stateOne.AssociatedLocal = localOne;
                stateTwo.AssociatedLocal = localTwo;
                localOne.AssociatedState = stateOne;
                localTwo.AssociatedState = stateTwo;
                stateOne.W2Name = "E1State";
                stateTwo.W2Name = "E2State";
                localOne.W2Name = "E1Local";
                localTwo.W2Name = "E2Local";

                // Columns starting with 12 or 14 are paired by name, and empty cells are skipped.
                // A column ending in 1 supplies Name. Any other supplies Value, under the key
                // formed by replacing its last character with 1. Example: 12a1 sets the Name and
                // 12a2 the Value of the entry keyed 12a1.
                var extVals = new Dictionary<string, ExtendedBox>();

                for (int i = 1; i <= row.Length; i++)
                {
                    var cell = row[i];
                    if (cell.ColumnName.StartsWith("12") || cell.ColumnName.StartsWith("14"))
                    {
                        if (!string.IsNullOrEmpty(cell.Value))
                        {
                            if (cell.ColumnName.EndsWith("1"))
                            {
                                if (!extVals.ContainsKey(cell.ColumnName))
                                {
                                    extVals.Add(cell.ColumnName, new ExtendedBox());
                                }
                                extVals[cell.ColumnName].Name = cell.Value;
                            }
                            else
                            {
                                var newName = cell.ColumnName.Substring(0, cell.ColumnName.Length - 1) + "1";
                                if (!extVals.ContainsKey(newName))
                                {
                                    extVals.Add(newName, new ExtendedBox());
                                }
                                extVals[newName].Value = cell.Value;
                            }
                        }
                        continue;
                    }
                    else if (cell.ColumnName.StartsWith("E1") || cell.ColumnName.StartsWith("E2"))
                    {
                        // E1 and E2 columns are routed to box 1 or 2 by the digit after E, then
                        // matched on the lower-cased rest of the name. Example: E2StateWages sets
                        // StateWages on state box 2. E1 or E2 columns the switch does not match
                        // are dropped and never reach Values.
                        var colName = cell.ColumnName.ToLower();
                        int which = int.Parse(colName.Substring(1, 1));
                        StateBox sb = which == 1 ? stateOne : stateTwo;
                        LocalBox lb = which == 1 ? localOne : localTwo;
                        colName = colName.Substring(2);

                        switch (colName)
                        {
                            case "state":
                                sb.State = cell.Value;
                                break;
                            case "stateid":
                                sb.StateId = cell.Value;
                                break;
                            case "statewages":
                                sb.StateWages = cell.Value;
                                break;
                            case "statewithheld":
                                sb.StateWithheld = cell.Value;
                                break;
                            case "local":
                                lb.Local = cell.Value;
                                break;
                            case "localwages":
                                lb.LocalWages = cell.Value;
                                break;
                            case "localwithheld":
                                lb.LocalWithheld = cell.Value;
                                break;
                        }
                        continue;
                    }

                    //just add the values since we may be reusing lastw2
                    if (createEntry)
                    {
                        w2.Values.Add(cell.ColumnName, cell.Value);
                    }
                }

                // dont add statebox if its blank because we see blank all the time in the xml for some vendors
                if (!stateOne.IsEmpty()) w2.States.Add(stateOne);
                // Boxes from merged rows are appended as well, so one W2 can hold more than two
                // state or local boxes.
                if (!stateTwo.IsEmpty()) w2.States.Add(stateTwo);
                if (!localOne.IsEmpty()) w2.Locals.Add(localOne);
                if (!localTwo.IsEmpty()) w2.Locals.Add(localTwo);

                // Extended entries accumulate per key across merged rows. Each key maps to one
                // entry per row that filled it.
                foreach (KeyValuePair<string, ExtendedBox> eb in extVals)
                {
                    if (!w2.ExtendedValues.ContainsKey(eb.Key))
                    {
                        w2.ExtendedValues.Add(eb.Key, new List<ExtendedBox>());
                    }
                    w2.ExtendedValues[eb.Key].Add(eb.Value);
                }

                // Only new W2s are recorded and become lastw2, so a merged row leaves lastw2
                // unchanged.
                if (createEntry)
                {
                    preRet.Add(new KeyValuePair<string, W2>(w2.Ssn, w2));
                    lastw2 = w2;
                }
            }

            return preRet.Select(x => x.Value).ToList();
        }

        #region Overrides of SupplementaryValidator

        /// <summary>
        /// Reports whether the transport carries a form named w-2_ssa, using the base class's
        /// HasForm.
        /// </summary>
        protected override bool ShouldUseProvider(Transport trans)
        {
            return HasForm(trans, "w-2_ssa");
        }

        #endregion Overrides of SupplementaryValidator
    }
}
