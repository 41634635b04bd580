/*
 * Validates W-2 data in a transport and records each problem in one ExecutionResult. Run loads the
 * transport, and _coolateW2s groups the rows of every W-2_SSA form into one W2 per employee,
 * sorted by SSN, with the header row's company values shared among them. Company checks then run
 * once, on the first W2 only, per-employee checks run on each W2, and ValidateCrossFormRules
 * finally compares summed W-2 amounts with the first W-3_SSA row. ShouldUseProvider gates the
 * validator on a w-2_ssa form being present.
 */
using Bratalin.Validator.Config;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;
using Bratalin.Validator.Validation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Bratalin.Validator.Supplemental.FY2019
{
    public class W2SupplementaryValidator : SupplementaryValidator
    {
        /// <summary>
        /// Order matters: _coolateW2s must run before any check, because every check reads the W2
        /// list it builds, and the cross-form totals run last, over all W2s. With no W2 rows the
        /// loop does nothing, so company fields go unchecked, but the W-3 comparisons still run.
        /// </summary>
        public override ExecutionResult Run(TransportProvider trans, OutputBase output)
        {
            ExecutionResult ret = new ExecutionResult();
            ret.NoMapping = false;
            ret.NoTransport = false;
            Transport t = trans.Load();
            Form[] forms = t.Forms;
            List<W2> w2s = _coolateW2s(forms, ref ret);

            // When a header row exists, all W2s share one CompanyValues dictionary, so checking
            // the first W2 covers every employee.
            bool companyValidated = false;
            bool hasEmpCount = (t.Header?.SelectSingleNode("//xd[@n='IN_EMPCOUNT']") != null || t.Header?.SelectSingleNode("//ExtendedData[contains(ExtendedName,'IN_EMPCOUNT')]") != null);
            foreach (var w2 in w2s)
            {
                if (!companyValidated)
                {

                    ValidateCompanyDataRequiredFieldsNotEmpty(w2, ref ret);
                    // t.Ein is the transport's EIN; the method returns early when it is null.
                    ValidateCompanyEinMatches(w2, t.Ein, ref ret);
                    companyValidated = true;
                }

                // These four run for each W2, in the SSN order that _coolateW2s produced.
                ValidateLocalForIndiana(w2, ref ret);
                ValidateWagesGreaterThanWithheld(w2, ref ret);
                ValidateEmployeeDataRequiredFieldsNotEmpty(w2, ref ret);
                ValidateEmployeeConditionalRules(w2, ref ret);
            }
            
            ValidateCrossFormRules(w2s, forms, ref ret);

            return ret;
        }

        /// <summary>
        /// Sums 13 W-2 amounts over all employees and compares each total with the same-named cell
        /// of the W-3 row, adding one error per unequal total. It returns before any comparison
        /// when VerifyW3IsPresent fails.
        /// </summary>
        private void ValidateCrossFormRules(List<W2> w2s, Form[] forms, ref ExecutionResult ret)
        {
            // A lambda cannot capture a ref parameter, so the lambda below passes this local copy
            // to AddError.
            ExecutionResult exe = ret;
            // Blank or whitespace-only text reads as null, which callers turn into 0. Other text
            // is parsed in currency style with the current culture, and a non-numeric value throws
            // FormatException.
            Func<string, decimal?> _getNum = (str) =>
            {
                if (str == null) return null;
                if (String.IsNullOrEmpty(str.Trim())) return null;
                return decimal.Parse(str, System.Globalization.NumberStyles.Currency);
            };
            // summer names what to add up across all W2s, and compare names the W-3 column. The
            // four state and local names add every state or local box of each W2, and any other
            // name reads that single W2 value. Example: one W2 with State Wages boxes 100 and 50
            // plus another with 25 gives 175, which must equal the W-3 State Wages cell.
            Action<string, string> CompareWithAmountsOnW3 = (summer, compare) =>
            {
                decimal val = 0;
                foreach(var w2 in w2s)
                {
                    if(summer == "State Wages")
                    {
                        decimal stateVal = 0;
                        foreach (var sBox in w2.States)
                        {
                            decimal? temp = _getNum(sBox.StateWages);
                            stateVal += temp ?? 0;
                        }
                        val += stateVal;
                    }
                    else if(summer == "State Withheld")
                    {
                        decimal stateVal = 0;
                        foreach (var sBox in w2.States)
                        {
                            decimal? temp = _getNum(sBox.StateWithheld);
                            stateVal += temp ?? 0;
                        }
                        val += stateVal;
                    }
                    else if (summer == "Local Wages")
                    {
                        decimal localVal = 0;
                        foreach (var lBox in w2.Locals)
                        {
                            decimal? temp = _getNum(lBox.LocalWages);
                            localVal += temp ?? 0;
                        }
                        val += localVal;
                    }
                    else if (summer == "Local Withheld")
                    {
                        decimal stateVal = 0;
                        foreach (var sBox in w2.Locals)
                        {
                            decimal? temp = _getNum(sBox.LocalWithheld);
                            stateVal += temp ?? 0;
                        }
                        val += stateVal;
                    }
                    else
                    {
                        decimal? temp = _getNum(w2.Values[summer]);
                        val += temp ?? 0;
                    }
                }

                Form w3 = null;
                foreach (var frm in forms)
                {
                    if (frm.Name.Equals("w-3_ssa", StringComparison.InvariantCultureIgnoreCase))
                    {
                        w3 = frm;
                        break;
                    }
                }
                // Only the first row of the first form named "w-3_ssa" is compared; a missing or
                // empty one is reported once before these comparisons run. A blank cell counts as 0.
                decimal rowVal = _getNum(w3.Rows[0][compare].Value) ?? 0;
                // Decimal equality ignores trailing zeros, so a total of 1000 matches a W-3 cell
                // of "1000.00".
                if(rowVal != val)
                {
                    // The detail reads "total != W-3 value", for example "175 != 170".
                    ValidationHelper.AddError(ref exe, val.ToString() + " != " + rowVal.ToString(), "ERRORMESSAGE", compare + " from W-3_SSA.xml must equal total of all " + summer + " on W-2_SSA.xml", "", -1, true);
                }
            };

            if (!ValidationHelper.VerifyW3IsPresent(ref ret, forms)) return;

            // Each pair uses the same column name on both forms; all 13 run even after an earlier
            // mismatch.
            CompareWithAmountsOnW3("Federal Wages", "Federal Wages");
            CompareWithAmountsOnW3("SS Wages", "SS Wages");
            CompareWithAmountsOnW3("Medi Wages", "Medi Wages");
            CompareWithAmountsOnW3("Federal Withheld", "Federal Withheld");
            CompareWithAmountsOnW3("SS Withheld", "SS Withheld");
            CompareWithAmountsOnW3("SS Tips", "SS Tips");
            CompareWithAmountsOnW3("Dependent Care Benefits", "Dependent Care Benefits");
            CompareWithAmountsOnW3("Nonqualified Plans", "Nonqualified Plans");
            CompareWithAmountsOnW3("State Wages", "State Wages");
            CompareWithAmountsOnW3("State Withheld", "State Withheld");
            CompareWithAmountsOnW3("Local Wages", "Local Wages");
            CompareWithAmountsOnW3("Local Withheld", "Local Withheld");
            CompareWithAmountsOnW3("Medi Withheld", "Medi Withheld");
        }


        /// <summary>
        /// Checks six company columns for emptiness. The lowercase names still find mixed-case
        /// columns when the dictionary came from the header row in _coolateW2s, which is built with
        /// a case-insensitive comparer.
        /// </summary>
        private void ValidateCompanyDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
        {
            ExecutionResult ret = exe;

            // properField is only the label in the message; field is the key that is looked up.
            Action<string, string> VerifyMiscNotEmpty = (field, properField) =>
            {
                if (ValidationHelper.Empty(w2.CompanyValues, field))
                {
                    ValidationHelper.AddError(ref ret, string.Empty, "Company " + properField + " cannot be blank.", field + " Required field", w2.Ssn, w2.EmpIndex, false);
                }
            };

            VerifyMiscNotEmpty("ein", "EIN (Employer Identification Number)");
            VerifyMiscNotEmpty("cname", "Name");
            VerifyMiscNotEmpty("caddress1", "Address");
            VerifyMiscNotEmpty("ccity", "City");
            VerifyMiscNotEmpty("cstate", "State");
            VerifyMiscNotEmpty("czip[xxxxx00000]", "Zip Code");
        }

        /// <summary>
        /// Compares the transport EIN with the company EIN column after removing dashes, so
        /// "12-3456789" equals "123456789". Only a differing pair adds an error.
        /// </summary>
        private void ValidateCompanyEinMatches(W2 w2, string rein, ref ExecutionResult exe)
        {
            if (rein == null) return;
            string rEINtrim = rein.Replace("-", "");
            // Without an EIN column the blank EIN is already reported, so there is nothing to compare.
            if (!w2.CompanyValues.ContainsKey("EIN")) return;
            string w2EINtrim = w2.CompanyValues["EIN"].Replace("-", "");
            if (w2EINtrim == rEINtrim) return;

            ValidationHelper.AddError(ref exe, "RealEIN=" + rEINtrim + " W2Ein=" + w2EINtrim, "Company EIN mismatch, please contact your payroll or accounting support team.", "Company EIN mismatch, please contact your payroll or accounting support team.", w2.Ssn, 0, false);
        }

        /// <summary>
        /// Reports each of five required employee fields that is empty. The message names the
        /// employee by first name, plus the last name when present, and adds the SSN after ": "
        /// when present.
        /// </summary>
        private void ValidateEmployeeDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
        {
            ExecutionResult ret = exe;

            Action<string, string, string> VerifyMiscNotEmpty = (field, properField, badness) =>
            {
                if (ValidationHelper.Empty(w2.Values, field))
                {
                    string fullName = w2.Values["ENameF"];
                    if (!string.IsNullOrEmpty(w2.Values["ENameL"])) fullName = fullName + " " + w2.Values["ENameL"];
                    string ssn = "";
                    if (!string.IsNullOrEmpty(w2.Values["SSN"])) ssn = ": " + w2.Values["SSN"];
                    ValidationHelper.AddError(ref ret, string.Empty, "Employee " + fullName + ssn + " has " + badness + " " + properField, field + " Required field", w2.Ssn, w2.EmpIndex, false);
                }
            };
            VerifyMiscNotEmpty("ssn", "SSN", "a blank");
            VerifyMiscNotEmpty("enamef", "First Name", "a blank");
            VerifyMiscNotEmpty("enamel", "Last Name", "a blank");
            VerifyMiscNotEmpty("eaddress1", "Address", "a blank");
            VerifyMiscNotEmpty("ecity", "City", "a blank");
            string name = w2.Values["ENameF"];
            if (!string.IsNullOrEmpty(w2.Values["ENameL"])) name = name + " " + w2.Values["ENameL"];
            // This exact literal SSN pattern is also reported as a blank SSN.
            if (w2.Values["SSN"] == "###-##-####")
            {
                ValidationHelper.AddError(ref ret, w2.Values["SSN"], "Employee " + name + " has a blank SSN", "SSN Required field", w2.Ssn, w2.EmpIndex, false);
            }
        }

        /// <summary>
        /// Works in two passes: three federal wage/withholding pairs, then each state box. A pair
        /// is skipped when either side is empty (Empty for the federal pairs, null or whitespace
        /// for states) or when both parse to 0. A federal pair fails only when withheld exceeds
        /// wages: 500 wages with 600 withheld errors, while 600 and 600 passes. A state box fails
        /// when wages are less than or equal to withheld, so 100 and 100 errors.
        /// </summary>
        private void ValidateWagesGreaterThanWithheld(W2 w2, ref ExecutionResult exe)
        {
            // Keys are the wage columns and values the matching withholding columns, both in
            // lowercase.
            Dictionary<string, string> checks = new Dictionary<string, string>();
            checks.Add("federal wages", "federal withheld");
            checks.Add("ss wages", "ss withheld");
            checks.Add("medi wages", "medi withheld");
            decimal wages = 0;
            decimal held = 0;
            foreach (var item in checks)
            {
                if (!ValidationHelper.Empty(w2.Values, item.Key) && !ValidationHelper.Empty(w2.Values, item.Value))
                {
                    wages = 0;
                    held = 0;
                    // Currency style, as in the cross-form totals, so "$1,234.50" reads as 1234.50.
                    wages = decimal.Parse(w2.Values[item.Key], System.Globalization.NumberStyles.Currency);
                    held = decimal.Parse(w2.Values[item.Value], System.Globalization.NumberStyles.Currency);
                    if (wages == 0 && held == 0) continue;
                    if (wages < held)
                    {
                        ValidationHelper.AddError(ref exe, held.ToString() + ">" + wages.ToString(), "Employee " + w2.Values["ENameF"] + " " + w2.Values["ENameL"] + ": " + item.Value + " is greater than " + item.Key, item.Value + " > " + item.Key, w2.Ssn, w2.EmpIndex, false);
                    }
                    continue;
                }
            }
            foreach (var state in w2.States)
            {
                wages = 0;
                held = 0;
                if (!string.IsNullOrWhiteSpace(state.StateWages) && !string.IsNullOrWhiteSpace(state.StateWithheld))
                {
                    wages = decimal.Parse(state.StateWages, System.Globalization.NumberStyles.Currency);
                    held = decimal.Parse(state.StateWithheld, System.Globalization.NumberStyles.Currency);
                    if (wages == 0 && held == 0) continue;
                    if (wages <= held)
                    {
                        // The state code is appended directly after the withheld amount in the
                        // detail, for example "100 <= 100WI".
                        ValidationHelper.AddError(ref exe, wages.ToString() + " <= " + held.ToString() + state.State, "ERRORMESSAGE", "State wages > state withholding", w2.Ssn, w2.EmpIndex, true);
                    }
                    continue;
                }
            }
        }

        /// <summary>
        /// Applies per-employee address and box rules. EState may be empty only when ECountry has a
        /// value, the zip and extended-box checks are delegated to ValidationHelper, and a US zip
        /// and a foreign zip may not both be filled.
        /// </summary>
        private void ValidateEmployeeConditionalRules(W2 w2, ref ExecutionResult ret)
        {
            string fullName = w2.Values["ENameF"] + " " + w2.Values["ENameL"] + ": " + w2.Values["SSN"];
            if (ValidationHelper.Empty(w2.Values, "EState") && ValidationHelper.Empty(w2.Values, "ECountry"))
            {
                ValidationHelper.AddError(ref ret, string.Empty, "Employee " + fullName + " address has invalid State.", "EState unless ECountry has a value", w2.Ssn, w2.EmpIndex, false);
            }

            ValidationHelper.VerifyFieldIsValidZip(ref ret, w2.Values, "EZip*[xxxxx00000]", "EZip*[000000xxxx]", w2.Ssn, fullName, w2.EmpIndex);
            ValidationHelper.VerifyExtendedFieldsHaveBothNamesAndValues(ref ret, w2.ExtendedValues, w2.Ssn, w2.EmpIndex);

            // Errors only when neither field is empty.
            if (!(ValidationHelper.Empty(w2.Values, "ECountryZip") || ValidationHelper.Empty(w2.Values, "EZip*[xxxxx00000]")))
            {
                ValidationHelper.AddError(ref ret, "ECountryZip: " + w2.Values["ECountryZip"] + " Zip Code: " + w2.Values["EZip*[xxxxx00000]"], "Employee " + fullName + "can't have both a US Zip and a Foreign Zip", "Can't have both a US Zip and a Foreign Zip", w2.Ssn, w2.EmpIndex, false);
            }


            // State boxes for IN, in any letter case, skip these checks, because
            // ValidateLocalForIndiana handles IN. Every other named state goes to
            // VerifyFieldIsValidState and must have a StateId and StateWages.
            foreach (var item in w2.States)
            {
                if (!string.IsNullOrEmpty(item.State) && !item.State.Equals("in", StringComparison.InvariantCultureIgnoreCase))
                {
                    ValidationHelper.VerifyFieldIsValidState(ref ret, "state", item.State, w2.Ssn, w2.EmpIndex);
                    if (string.IsNullOrEmpty(item.StateId))
                    {
                        ValidationHelper.AddError(ref ret, "State=" + item.State, "Employee " + fullName + " StateID must have a value if State has a value", "StateID must have a value if State has a value ", w2.Ssn, w2.EmpIndex, false);
                    }
                    if (string.IsNullOrEmpty(item.StateWages))
                    {
                        ValidationHelper.AddError(ref ret, "State=" + item.State, "ERRORMESSAGE", "StateWages must have a value if State has a value ", w2.Ssn, w2.EmpIndex, true);
                    }

                }
            }

            // A named local box with empty LocalWages is an error; an unnamed box is not checked.
            foreach (var item in w2.Locals)
            {
                if (!string.IsNullOrEmpty(item.Local) && string.IsNullOrEmpty(item.LocalWages))
                {
                    ValidationHelper.AddError(ref ret, "Local=" + item.Local, "ERRORMESSAGE", "LocalWages must have a value if Local has a value ", w2.Ssn, w2.EmpIndex, true);
                }
            }
        }

        /// <summary>
        /// When any state box is IN (case-insensitive), at least one local box must carry one of
        /// the listed codes, also compared case-insensitively; otherwise one error is added.
        /// Example: state "in" with local "45lake" passes, and state IN with no local boxes fails.
        /// </summary>
        private void ValidateLocalForIndiana(W2 w2, ref ExecutionResult ret)
        {
            // The declared size 93 must match the initializer count, so the list holds exactly 93
            // codes.
            string[] countyNames = new string[93] {"01ADMS","02ALLE","03BART","04BENT","05BLKF","06BOON",
                                        "07BRWN","08CARR","09CASS","10CLRK","11CLAY","12CLIN",
                                        "13CRWF","14DAVI","15DEAR","16DECA","17DEKA","18DELA",
                                        "19DUBO","20ELKH","21FAYE","22FLYD","23FOUN","24FRNK",
                                        "25FULT","26GIBS","27GRNT","28GREE","29HAMI","30HANC",
                                        "31HARR","32HEND","33HENR","34HOWR","35HUNT","36JACK",
                                        "37JASP","38JAY","39JEFF","40JENN","41JOHN","42KNOX",
                                        "43KOSC","44LAGR","45LAKE","46LAPO","47LAWR","48MADI",
                                        "49MARI","50MARS","51MART","52MIAM","53MONR","54MONT",
                                        "55MORG","56NEWT","57NOBL","58OHIO","59ORAN","60OWEN",
                                        "61PARK","62PERR","63PIKE","64PORT","65POSE","66PULA",
                                        "67PUTN","68RAND","69RIPL","70RUSH","71STJO","72SCOT",
                                        "73SHEL","74SPEN","75STAR","76STEU","77SULL","78SWIT",
                                        "79TIPP","80TIPT","81UNIO","82VAND","83VERM","84VIGO",
                                        "85WABA","86WARR","87WARR", "88WASH","89WAYN","90WELL",
                                        "91WHIT", "92WHTL", "02ALIC" };


            List<LocalBox> localBoxes = w2.Locals;
            if (w2.States.Count == 0) return;
            string IN = "IN";
            // A state box with a null State is not IN.
            if (w2.States.Any(x => string.Equals(x.State, IN, StringComparison.CurrentCultureIgnoreCase)))
            {
                if (!localBoxes.Any(x => countyNames.Contains(x.Local, StringComparer.CurrentCultureIgnoreCase)))
                {
                    ValidationHelper.AddError(ref ret, "SSN=" + w2.Ssn, "Incorrect or missing locality for state with SSN " + w2.Ssn, "If E1State* = IN, E1Local* must have one of the IN County names (seelist)", w2.Ssn, w2.EmpIndex, false);
                }
            }
        }

        /// <summary>
        /// Builds one W2 per employee from the W-2_SSA rows. Sorting by SSN puts rows with the same
        /// SSN next to each other, which the currentW2 grouping needs, and OrderBy keeps the
        /// original order among equal SSNs. Rows with no SSN cell sort as an empty key.
        /// </summary>
        private List<W2> _coolateW2s(Form[] forms, ref ExecutionResult exe)
        {
            var ret = new List<KeyValuePair<string, W2>>();
            W2 currentW2 = null;
            var rows = forms.Where(x => x.Name != null && x.Name.Equals("W-2_SSA", StringComparison.InvariantCultureIgnoreCase)).SelectMany(x => x.Rows).Where(x => x != null).OrderBy(x =>
            {
                return x.HasCell("SSN") ? x["SSN"].Value : "";
            });
            Dictionary<string, string> CompanyValues = null;
            int lastEmpIndex = 0;
            foreach (var row in rows)
            {
                if (row == null) continue; // shouldn't be possible
                // Row Id 0 carries company data. Only the first such row is read, and later ones
                // are skipped.
                if (row.Id == 0) // the header row
                {
                    if (CompanyValues == null) //only fire once
                    {
                        CompanyValues = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
                        // Cells are indexed from 1 to Length inclusive. Dictionary.Add throws if
                        // two header cells share a column name under the case-insensitive
                        // comparer.
                        for (int i = 1; i <= row.Length; i++)
                        {
                            var cell = row[i];
                            CompanyValues.Add(cell.ColumnName, cell.Value);
                        }
                    }
                    continue;
                }
                // A row without an SSN cell, or with an empty SSN, gets an error and is left out
                // of every W2.
                if (!row.HasCell("SSN"))
                {
                    ValidationHelper.AddError(ref exe, "", string.Format("{0} {1} has a blank Social Security Number", row["ENameF"].Value, row["ENameL"].Value), "Required SSN" ,"", row.Id, false);
                    continue;
                }
                string ssn = row["SSN"].Value;
                if (string.IsNullOrEmpty(ssn))
                {
                    ValidationHelper.AddError(ref exe, "", string.Format("{0} {1} has a blank Social Security Number", row["ENameF"].Value, row["ENameL"].Value), "Required SSN", "", row.Id, false);
                    continue;
                }

                W2 w2 = null;
                // Only the most recently created W2 is a candidate for merging, and
                // currentW2.Equals decides whether this SSN belongs to it.
                if (currentW2 != null && currentW2.Equals(ssn))
                {
                    w2 = currentW2;
                }
                bool newW2 = false;
                //if we have a previous clone and this one wasn't cloned make sure the Employment Code is different, else add an error.
                if (w2 != null && row.Id != lastEmpIndex+1 && ssn != "000-00-0000" && ssn != "999-99-9999")
                {
                    //is first cloned W2
                    if (string.IsNullOrEmpty(w2.Values["Employment Code"]) || string.IsNullOrEmpty(row["Employment Code"].Value) || w2.Values["Employment Code"] == row["Employment Code"].Value)
                    {
                        // A non-adjacent row for the same SSN is a duplicate unless both rows have
                        // different, non-empty Employment Codes. Example: rows 3 and 7 both with
                        // code "A" give this error for row 7, while codes "A" and "B" start a
                        // second W2 instead. The skipped row does not update lastEmpIndex.
                        ValidationHelper.AddError(ref exe, "", string.Format("Duplicate SSN's found for {0} {1}: {2} Contact Support at (555) 010-0199.", (w2.Values["ENameF"]), w2.Values["ENameL"], ssn), "Noncontingent SSN", ssn, row.Id, false, null);
                        continue;
                    }
                    else
                    {
                        // Clearing w2 makes the block below start a separate W2 for the same SSN.
                        w2 = null;
                    }
                }
                // A new W2 takes the shared company dictionary, the SSN, and this row's Id as its
                // EmpIndex.
                if (w2 == null)
                {
                    w2 = new W2();
                    // Without a company row the W2 keeps its own empty company values.
                    if (CompanyValues != null) w2.CompanyValues = CompanyValues;
                    w2.Ssn = ssn;
                    w2.EmpIndex = row.Id;
                    newW2 = true;
                }
                // A row that reaches here with w2 already set (the next Id after the last accepted
                // row, or one of the two exempt SSNs) adds its state, local and extended boxes to
                // that W2. Its plain columns are ignored because newW2 is false.
                lastEmpIndex = row.Id;
                // Each row gets two state boxes, each linked both ways to its own local box, so a
                // row's E1 and E2 columns fill separate pairs.
                var state1 = new StateBox();
                var state2 = new StateBox();
                var local1 = new LocalBox();
                var local2 = new LocalBox();
                state1.AssociatedLocal = local1;
                state2.AssociatedLocal = local2;
                local1.AssociatedState = state1;
                local2.AssociatedState = state2;

                state1.W2Name = "E1State";
                state2.W2Name = "E2State";
                local1.W2Name = "E1Local";
                local2.W2Name = "E2Local";
                Dictionary<string, ExtendedBox> boxes = new Dictionary<string, ExtendedBox>();
                for (int i = 1; i <= row.Length; i++)
                {
                    var cell = row[i];
                    // Box 12 and 14 columns come in name/value pairs. A column ending in "1" sets
                    // the Name, and any other ending sets the Value on the box keyed by the same
                    // column name with its last character replaced by "1". Example: "12A1"=D and
                    // "12A2"=500 fill one box keyed "12A1". Empty cells are skipped.
                    if (cell.ColumnName.StartsWith("12") || cell.ColumnName.StartsWith("14"))
                    {
                        if (!string.IsNullOrEmpty(cell.Value))
                        {
                            if (cell.ColumnName.EndsWith("1"))
                            {
                                if (!boxes.ContainsKey(cell.ColumnName))
                                {
                                    boxes.Add(cell.ColumnName, new ExtendedBox());
                                }
                                boxes[cell.ColumnName].Name = cell.Value;
                            }
                            else
                            {
                                string colName = cell.ColumnName.Substring(0, cell.ColumnName.Length - 1) + "1";
                                if (!boxes.ContainsKey(colName))
                                {
                                    boxes.Add(colName, new ExtendedBox());
                                }
                                boxes[colName].Value = cell.Value;
                            }
                        }
                        continue;
                    }
                    // E1/E2 columns are lowercased, the digit picks the first or second
                    // state/local pair, and the rest selects the field; for example,
                    // "E2LocalWages" sets LocalWages on the second local box. Names that match no
                    // case are dropped.
                    if (cell.ColumnName.StartsWith("E1") || cell.ColumnName.StartsWith("E2"))
                    {
                        string colName = cell.ColumnName.ToLower();
                        int stateNum = int.Parse(colName.Substring(1, 1));
                        StateBox state = stateNum == 1 ? state1 : state2;
                        LocalBox local = stateNum == 1 ? local1 : local2;
                        colName = colName.Substring(2);
                        switch (colName)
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
                        }
                        continue;
                    }
                    // All other columns become W2 values, taken only from the row that created the
                    // W2.
                    if (newW2)
                        w2.Values.Add(cell.ColumnName, cell.Value);
                }

                // Only boxes that are not IsEmpty are added, so a W2 can end up with zero or
                // several state and local boxes across merged rows.
                if (!state1.IsEmpty()) w2.States.Add(state1);
                if (!state2.IsEmpty()) w2.States.Add(state2);
                if (!local1.IsEmpty()) w2.Locals.Add(local1);
                if (!local2.IsEmpty()) w2.Locals.Add(local2);
                // Extended boxes are appended per key, so merged rows build lists with one entry
                // per row that filled that key.
                foreach (var item in boxes)
                {
                    if (!w2.ExtendedValues.ContainsKey(item.Key))
                    {
                        w2.ExtendedValues.Add(item.Key, new List<ExtendedBox>());
                    }
                    w2.ExtendedValues[item.Key].Add(item.Value);
                }
                if (newW2)
                {
                    ret.Add(new KeyValuePair<string, W2>(w2.Ssn, w2));
                    currentW2 = w2;
                }
            }
            // The SSN keys are dropped, and W2s come back in the order they were created.
            return ret.Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Returns HasForm's answer for the "w-2_ssa" form name.
        /// </summary>
        protected override bool ShouldUseProvider(Transport trans)
        {
            return this.HasForm(trans, "w-2_ssa");
        }

        /// <summary>
        /// These nested delegate types take precedence over System.Action and System.Func inside
        /// this class, so the lambdas above are instances of them.
        /// </summary>
        public delegate void Action<T, T2>(T t, T2 t2);
        public delegate void Action<T, T2, T3>(T t, T2 t2, T3 t3);
        public delegate R Func<T, out R>(T t);
    }
}
