/*
 * Checks W-2_SSA payroll rows, and their totals against the W-3_SSA form. Run loads the transport,
 * and _coolateW2s turns the SSN-sorted rows into W2 objects that share the company values from the
 * first row with Id 0. Company checks run against the first W2 in the list only. The per-employee
 * checks run on each W2, and the cross-form totals run last over the whole list. Amounts are
 * parsed with decimal.Parse and nothing here catches a FormatException, so non-numeric amount text
 * ends the run with an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2023
{
    public class W2SupplementaryValidator: SupplementaryValidator
    {
        /// <summary>
        /// These nested delegate types shadow System.Action and System.Func inside this class; the
        /// validation lambdas below are typed with them.
        /// </summary>
        public delegate void Action<T, T2>(T t, T2 t2);
        public delegate void Action<T, T2, T3>(T t, T2 t2, T3 t3);
        public delegate R Func<T, out R>(T t);

        public override ExecutionResult Run(TransportProvider trans, OutputBase output)
        {
            ExecutionResult ret = new ExecutionResult();
            ret.NoMapping = false;
            ret.NoTransport = false;
            Transport transport = trans.Load();

            Form[] forms = transport.Forms;

            List<W2> w2s = _coolateW2s(forms, ref ret);

            // This flag is set after the first W2, so company fields and the EIN are checked once
            // per run; an empty list skips those checks.
            bool first = false;
            bool hasEmpCount = transport.Header?.SelectSingleNode("//xd[@n='IN_EMPCOUNT']") != null ||
                             transport.Header?.SelectSingleNode("//ExtendedData[contains(ExtendedName,'IN_EMPCOUNT')]") != null;

            foreach (var w2 in w2s)
            {
                if (!first)
                {
                    ValidateCompanyDataRequiredFieldsNotEmpty(w2, ref ret);
                    ValidateCompanyEinMatches(w2, transport.Ein, ref ret);
                    first = true;
                }
                ValidateWagesGreaterThanWithheld(w2, ref ret);
                ValidateEmployeeDataRequiredFieldsNotEmpty(w2, ref ret);
                ValidateEmployeeConditionalRules(w2, ref ret);
                ValidateLocalForIndiana(w2, ref ret);
            }

            // This runs after all per-W2 checks, over the full W2 list and every form in the
            // transport.
            ValidateCrossFormRules(w2s, forms, ref ret);
            return ret;
        }

        private void ValidateCrossFormRules(List<W2> w2s, Form[] forms, ref ExecutionResult ret)
        {
            // C# lambdas cannot capture a ref parameter, so the result is copied to a local that
            // validate can pass on by ref.
            ExecutionResult result = ret;
            // Null, empty or whitespace text returns null, which callers treat as 0. Anything else
            // is parsed with currency style, so "$1,250.00" gives 1250.00, and text that is not a
            // number throws.
            Func<string, decimal?> _getNum = str =>
            {
                if (str == null)
                    return null;
                if (String.IsNullOrEmpty((str ?? "").Trim()))
                    return null;
                return decimal.Parse(str, NumberStyles.Currency);
            };

            // Sums the summer field over every W2 and compares the total with the compare field in
            // the W-3's first row. The four state and local names sum all box slots of each W2;
            // any other name is read directly from W2.Values.
            Action<string, string> validate = (summer, compare) =>
            {
                decimal sum = 0;

                foreach (var w2 in w2s)
                {
                    // For example, a W2 with E1StateWages 3,000 and E2StateWages 2,000, plus
                    // another W2 with 4,000, totals 9,000.
                    if (summer == "State Wages")
                    {
                        decimal stateSum = 0;
                        foreach (StateBox box in w2.States)
                        {
                            stateSum += _getNum(box.StateWages) ?? 0;
                        }

                        sum += stateSum;
                    }
                    else if (summer == "State Withheld")
                    {
                        decimal stateWh = 0;
                        foreach (StateBox box in w2.States)
                        {
                            stateWh += _getNum(box.StateWithheld) ?? 0;
                        }

                        sum += stateWh;
                    }
                    else if (summer == "Local Wages")
                    {
                        decimal localSum = 0;
                        foreach (LocalBox box in w2.Locals)
                        {
                            localSum += _getNum(box.LocalWages) ?? 0;
                        }

                        sum += localSum;
                    }
                    else if (summer == "Local Withheld")
                    {
                        decimal localWh = 0;
                        foreach (LocalBox box in w2.Locals)
                        {
                            localWh += _getNum(box.LocalWithheld) ?? 0;
                        }

                        sum += localWh;
                    }
                    else
                    {
                        string rawVal = w2.Values[summer];
                        sum += _getNum(rawVal) ?? 0;
                    }
                }

                // Takes the first form whose name matches "w-3_ssa" ignoring case; a missing or empty
                // one is reported once before these comparisons run.
                Form w3 = null;
                foreach (Form form in forms)
                {
                    if (form.Name.Equals("w-3_ssa", StringComparison.InvariantCultureIgnoreCase))
                    {
                        w3 = form;
                        break;
                    }
                }

                // Only the first W-3 row is compared, and a blank W-3 value counts as 0. Decimal
                // equality ignores trailing zeros, so 1500.00 equals 1500.
                decimal w3val = _getNum(w3.Rows[0][compare].Value) ?? 0;

                // There is no rounding tolerance, so 1500.01 against 1500.00 is reported, with the
                // W-2 total first in the detail text.
                if (w3val != sum)
                {
                    ValidationHelper.AddError(ref result, "" + sum + " != " + w3val, "ERRORMESSAGE", compare + " from W-3_SSA.xml must equal total of all " + summer + " on W-2_SSA.xml", "", -1, true);
                }
            };

            // A false return stops all thirteen comparisons below.
            if (!ValidationHelper.VerifyW3IsPresent(ref ret, forms)) return;

            // Each field has the same name on both forms; apart from the four state and local
            // totals, the name is also the key looked up in W2.Values.
            validate("Federal Wages", "Federal Wages");
            validate("SS Wages", "SS Wages");
            validate("Medi Wages", "Medi Wages");
            validate("Federal Withheld", "Federal Withheld");
            validate("SS Withheld", "SS Withheld");
            validate("SS Tips", "SS Tips");
            validate("Dependent Care Benefits", "Dependent Care Benefits");
            validate("Nonqualified Plans", "Nonqualified Plans");
            validate("State Wages", "State Wages");
            validate("State Withheld", "State Withheld");
            validate("Local Wages", "Local Wages");
            validate("Local Withheld", "Local Withheld");
            validate("Medi Withheld", "Medi Withheld");
        }

        /// <summary>
        /// Company fields are read from the first row with Id 0 and shared by all W-2s; without
        /// that row each is reported blank.
        /// </summary>
        private void ValidateCompanyDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
        {
            // Copied to a local because the lambda below cannot capture the ref parameter.
            var ret = exe;
            // Field names go to Empty as written, including the bracketed zip name. Each blank
            // field adds its own error, tagged with this W2's SSN and starting row index.
            Action<string, string> empty = (field, properField) =>
            {
                if (w2.CompanyValues.Empty(field))
                {
                    ValidationHelper.AddError(ref ret, "", "Company " + properField + " cannot be blank.", field + " Required field", w2.Ssn, w2.EmpIndex, false);
                }
            };

            empty("ein", "EIN (Employer Identification Number)");
            empty("cname", "Name");
            empty("caddress1", "Address");
            empty("ccity", "City");
            empty("cstate", "State");
            empty("czip[xxxxx00000]", "Zip Code");
        }

        private void ValidateCompanyEinMatches(W2 w2, string rein, ref ExecutionResult exe)
        {
            // With no transport EIN there is nothing to compare against, so no error is added.
            if (rein == null)
                return;
            // Hyphens are removed on both sides, so "12-3456789" matches "123456789"; any other
            // formatting difference still counts as a mismatch.
            string realEin = rein.Replace("-", "");
            // Without an EIN column the blank EIN is already reported, so there is nothing to compare.
            if (!w2.CompanyValues.ContainsKey("EIN"))
                return;
            // When CompanyValues comes from _coolateW2s its keys ignore case, so an "ein" column
            // is found here.
            string w2Ein = w2.CompanyValues["EIN"].Replace("-", "");
            if (w2Ein == realEin)
                return;

            // Reported with row index 0 rather than the employee's index, tying the error to the
            // company row.
            ValidationHelper.AddError(ref exe, "RealEIN=" + realEin + " W2Ein=" + w2Ein, "Company EIN mismatch, please contact your payroll or accounting support team.", "Company EIN mismatch, please contact your payroll or accounting support team.", w2.Ssn, 0, false);
        }

        private void ValidateEmployeeDataRequiredFieldsNotEmpty(W2 w2, ref ExecutionResult exe)
        {
            // Copied to a local so the lambda can add errors; the ref parameter cannot be
            // captured.
            var ret = exe;
            // badness is placed before the field label, so a blank city reads "... has a blank
            // City".
            Action<string, string, string> empty = (field, properField, badness) =>
            {
                if (w2.Values.Empty(field))
                {
                    // The label is the first name, then a space and the last name only when one
                    // exists, then ": " and the SSN only when one exists. A first name alone with
                    // no SSN gives just the first name.
                    string employee = w2.Values["ENameF"];
                    if (!String.IsNullOrEmpty(w2.Values["ENameL"]))
                        employee += " " + w2.Values["ENameL"];

                    string ssn = "";
                    if (!String.IsNullOrEmpty(w2.Values["SSN"]))
                        ssn = ": " + w2.Values["SSN"];
                    ValidationHelper.AddError(ref ret, "", "Employee " + employee + ssn + " has " + badness + " " + properField, field + " Required field", w2.Ssn, w2.EmpIndex, false);
                }
            };

            empty("ssn", "SSN", "a blank");
            empty("enamef", "First Name", "a blank");
            empty("enamel", "Last Name", "a blank");
            empty("eaddress1", "Address", "a blank");
            empty("ecity", "City", "a blank");

            string name = w2.Values["ENameF"];
            if (!String.IsNullOrEmpty(w2.Values["ENameL"]))
                name += " " + w2.Values["ENameL"];
            // This SSN text is not blank, so the check above passes it; it is reported here
            // separately as a blank SSN.
            if (w2.Values["SSN"] == "###-##-####")
            {
                ValidationHelper.AddError(ref ret, w2.Values["SSN"], "Employee " + name + " has a blank SSN", "SSN Required field", w2.Ssn, w2.EmpIndex, false);
            }
        }

        private void ValidateWagesGreaterThanWithheld(W2 w2, ref ExecutionResult exe)
        {
            // Pairs each federal, social security and Medicare wage field with its withholding
            // field.
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("federal wages", "federal withheld");
            pairs.Add("ss wages", "ss withheld");
            pairs.Add("medi wages", "medi withheld");

            decimal wages = 0;
            decimal withheld = 0;

            foreach (var kvp in pairs)
            {
                // The pair is compared only when both fields have values.
                if (!w2.Values.Empty(kvp.Key) && !w2.Values.Empty(kvp.Value))
                {
                    wages = 0;
                    withheld = 0;
                    // Currency style, as in the cross-form totals, so "$1,000" reads as 1000.
                    wages = decimal.Parse(w2.Values[kvp.Key], NumberStyles.Currency);
                    withheld = decimal.Parse(w2.Values[kvp.Value], NumberStyles.Currency);
                    // Both amounts at zero are allowed; otherwise wages must be strictly greater.
                    // For example, 100 wages with 100 withheld is reported, as is 0 wages with 5
                    // withheld.
                    if(wages == 0 && withheld == 0)
                        continue;

                    if (wages <= withheld) {
                        ValidationHelper.AddError(ref exe, withheld.ToString() + ">=" + wages.ToString(), "ERRORMESSAGE", kvp.Value + " > " + kvp.Key, w2.Ssn, w2.EmpIndex, true);
                    }
                }
            }

            // The same rule applies to each state box: both amounts must be non-blank, both zero
            // is skipped, and wages must exceed withholding.
            foreach (StateBox state in w2.States)
            {
                wages = 0;
                withheld = 0;
                if (!String.IsNullOrWhiteSpace(state.StateWages) && !String.IsNullOrWhiteSpace(state.StateWithheld))
                {
                    wages = decimal.Parse(state.StateWages, NumberStyles.Currency);
                    withheld = decimal.Parse(state.StateWithheld, NumberStyles.Currency);
                    if(wages == 0 && withheld == 0)
                        continue;
                    if (wages <= withheld) {
                        ValidationHelper.AddError(ref exe, wages.ToString() + " <= " + withheld.ToString() + state.State, "ERRORMESSAGE", "State wages > state withholding", w2.Ssn, w2.EmpIndex, true);
                    }
                }
            }
        }

        private void ValidateEmployeeConditionalRules(W2 w2, ref ExecutionResult ret)
        {
            // The label parts are joined unconditionally, so missing parts leave stray spaces or a
            // trailing ": ".
            string name = w2.Values["ENameF"] + " " + w2.Values["ENameL"] + ": " + w2.Values["SSN"];
            // A blank EState is reported only when ECountry is also blank.
            if (w2.Values.Empty("EState"))
            {
                if (w2.Values.Empty("ECountry"))
                    ValidationHelper.AddError(ref ret, "", "Employee " + name + " address has invalid State.", "EState unless ECountry has a value", w2.Ssn, w2.EmpIndex, false);
            }

            ValidationHelper.VerifyFieldIsValidZip(ref ret, w2.Values, "EZip*[xxxxx00000]", "EZip*[000000xxxx]", w2.Ssn, name, w2.EmpIndex);
            
            ValidationHelper.VerifyExtendedFieldsHaveBothNamesAndValues(ref ret, w2.ExtendedValues, w2.Ssn, w2.EmpIndex);

            foreach (StateBox state in w2.States) {
                // IN boxes are left to ValidateLocalForIndiana. Any other non-empty state must be
                // a valid state and needs both StateID and StateWages.
                if (!String.IsNullOrEmpty(state.State) && !state.State.Equals("in", StringComparison.InvariantCultureIgnoreCase)) {
                    ValidationHelper.VerifyFieldIsValidState(ref ret, "state", state.State, w2.Ssn, w2.EmpIndex);
                    if (String.IsNullOrEmpty(state.StateId)) {
                        ValidationHelper.AddError(ref ret, "State=" + state.State, "ERRORMESSAGE", "StateID must have a value if State has a value ", w2.Ssn, w2.EmpIndex, true);
                    }
                    if (String.IsNullOrEmpty(state.StateWages)) {
                        ValidationHelper.AddError(ref ret, "State=" + state.State, "ERRORMESSAGE", "StateWages must have a value if State has a value ", w2.Ssn, w2.EmpIndex, true);
                    }
                }
            }

            foreach (LocalBox local in w2.Locals) {
                // A locality name without wages is reported; wages without a name are not checked
                // here.
                if (!String.IsNullOrEmpty(local.Local) && String.IsNullOrEmpty(local.LocalWages)) {
                    ValidationHelper.AddError(ref ret, "Local=" + local.Local, "ERRORMESSAGE", "LocalWages must have a value if Local has a value ", w2.Ssn, w2.EmpIndex, true);
                }
            }
        }

        private void ValidateLocalForIndiana(W2 w2, ref ExecutionResult ret)
        {
            // These are the county codes accepted in a local box when the W2 has an IN state;
            // matching ignores case.
            string[] ALLOWED_INDIANA_COUNTIES = new []{"01ADMS","02ALLE","03BART","04BENT","05BLKF","06BOON","07BRWN","08CARR","09CASS","10CLRK","11CLAY","12CLIN","13CRWF","14DAVI","15DEAR","16DECA","17DEKA","18DELA","19DUBO","20ELKH","21FAYE","22FLYD","23FOUN","24FRNK","25FULT","26GIBS","27GRNT","28GREE","29HAMI","30HANC","31HARR","32HEND","33HENR","34HOWR","35HUNT","36JACK","37JASP","38JAY","39JEFF","40JENN","41JOHN","42KNOX","43KOSC","44LAGR","45LAKE","46LAPO","47LAWR","48MADI","49MARI","50MARS","51MART","52MIAM","53MONR","54MONT","55MORG","56NEWT","57NOBL","58OHIO","59ORAN","60OWEN","61PARK","62PERR","63PIKE","64PORT","65POSE","66PULA","67PUTN","68RAND","69RIPL","70RUSH","71STJO","72SCOT","73SHEL","74SPEN","75STAR","76STEU","77SULL","78SWIT","79TIPP","80TIPT","81UNIO","82VAND","83VERM","84VIGO","85WABA","86WARR","87WARR","88WASH","89WAYN","90WELL","91WHIT","92WHTL", "02ALIC"};

            List<LocalBox> locals = w2.Locals;
            
            // A W2 with no state boxes is never checked.
            if (w2.States.Count == 0)
                return;

            // One IN box in any slot is enough to require a listed code in at least one local box.
            // For example, E1State "in" with E2Local "45lake" passes.
            if(w2.States.Any(x=>string.Equals(x.State, "IN", StringComparison.CurrentCultureIgnoreCase))){
                if (!locals.Any(x => ALLOWED_INDIANA_COUNTIES.Contains(x.Local, StringComparer.CurrentCultureIgnoreCase)))
                {
                    ValidationHelper.AddError(ref ret, "SSN=" + w2.Ssn, "Incorrect or missing locality for state with SSN " + w2.Ssn, "If E1State* = IN, E1Local* must have one of the IN County names (seelist)", w2.Ssn, w2.EmpIndex, false);
                }
            }
        }

        /// <summary>
        /// Builds W2 objects from the rows of every W-2_SSA form, sorted by SSN text. OrderBy is
        /// stable, so rows that share an SSN sit together in their original order. The first Id 0
        /// row supplies the company values. Every other row either starts a new W2 or adds boxes
        /// and extended data to the current one.
        /// </summary>
        private List<W2> _coolateW2s(Form[] forms, ref ExecutionResult exe)
        {
            List<KeyValuePair<string, W2>> pairs = new List<KeyValuePair<string, W2>>();
            W2 currentW2 = null;
            var rows = forms
                .Where(x => x.Name != null && x.Name.Equals("W-2_SSA", StringComparison.InvariantCultureIgnoreCase))
                .SelectMany(x => x.Rows)
                .Where(x => x != null)
                .OrderBy(x =>
                {
                    // Rows without an SSN cell sort first, under an empty key.
                    return x.HasCell("SSN") ? x["SSN"].Value : "";
                });

            Dictionary<string, string> companyValues = null;
            int last = 0;
            foreach (var row in rows)
            {
                if(row == null)
                    continue;

                // Only the first Id 0 row is used and later ones are ignored. Cells are read at
                // positions 1 through Length, and a repeated column name makes Add throw.
                if (row.Id == 0)
                {
                    if (companyValues == null)
                    {
                        companyValues = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
                        for (int i = 1; i <= row.Length; i++)
                        {
                            var cell = row[i];
                            companyValues.Add(cell.ColumnName, cell.Value);
                        }
                    }
                }
                else
                {
                    // Rows without an SSN cell, or with an empty SSN, are reported using their
                    // name cells and skipped; they never reach a W2 or move last.
                    if (!row.HasCell("SSN"))
                    {
                        ValidationHelper.AddError(ref exe, "", String.Format("{0} {1} has a blank Social Security Number", row["ENameF"].Value, row["ENameL"].Value), "Required SSN", "", row.Id, false);
                        continue;
                    }

                    string ssn = row["SSN"].Value;
                    if (String.IsNullOrEmpty(ssn))
                    {
                        ValidationHelper.AddError(ref exe, "", String.Format("{0} {1} has a blank Social Security Number", row["ENameF"].Value, row["ENameL"].Value), "Required SSN", "", row.Id, false);
                        continue;
                    }

                    W2 w2 = null;
                    // Only the most recently created W2 can be continued, and only when its Equals
                    // accepts this SSN.
                    if (currentW2 != null && currentW2.Equals(ssn))
                    {
                        w2 = currentW2; 
                    }

                    bool add = false;

                    // A same-SSN row whose Id follows the last accepted row continues that W2.
                    // After a gap in Ids, the row is reported as a duplicate when either
                    // employment code is blank or both match, and starts a separate W2 when the
                    // codes differ. For example, rows 3 and 7 with one SSN and no codes report and
                    // skip row 7. The SSNs 000-00-0000 and 999-99-9999 bypass this test and always
                    // continue.
                    if (w2 != null && row.Id != last + 1 && ssn != "000-00-0000" && ssn != "999-99-9999")
                    {
                        if (String.IsNullOrEmpty(w2.Values["Employment Code"]) || String.IsNullOrEmpty(row["Employment Code"].Value) ||
                            w2.Values["Employment Code"] == row["Employment Code"].Value)
                        {
                            ValidationHelper.AddError(ref exe, "",
                                String.Format("Duplicate SSN's found for {0} {1}: {2} Contact Support at (555) 010-0100.",
                                    w2.Values["ENameF"], w2.Values["ENameL"], ssn), "Noncontingent SSN", ssn, row.Id, false, null);
                            // The skipped row leaves last unchanged, so the next row is still
                            // compared with the last accepted Id.
                            continue;
                        }
                        else
                        {
                            w2 = null;
                        }
                    }



                    if (w2 == null)
                    {
                        // Every new W2 holds a reference to the same company dictionary.
                        w2 = new W2();
                        // Without a company row the W2 keeps its own empty company values.
                        if (companyValues != null)
                            w2.CompanyValues = companyValues;
                        w2.Ssn = ssn;
                        // EmpIndex is the Id of the row that started this W2, and later errors use
                        // it as the index.
                        w2.EmpIndex = row.Id;
                        add = true;
                    }
                    // Records this accepted row so the next row's Id can be tested for a gap.
                    last = row.Id;

                    // Each row gets fresh box pairs: the slot 1 state links to the slot 1 local,
                    // and slot 2 to slot 2.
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

                    var extendedData = new Dictionary<string, ExtendedBox>();

                    for (int i = 1; i <= row.Length; i++)
                    {
                        var cell = row[i];

                        // Non-blank 12 and 14 columns form name/value pairs. A column ending in 1
                        // gives the name, and any other ending gives the value under the same
                        // column ending in 1. For example, 12A1 and 12A2 both fill key 12A1.
                        if (cell.ColumnName.StartsWith("12") || cell.ColumnName.StartsWith("14"))
                        {
                            if (!String.IsNullOrEmpty(cell.Value))
                            {

                            
                            if (cell.ColumnName.EndsWith("1"))
                            {
                                if (!extendedData.ContainsKey(cell.ColumnName))
                                {
                                    extendedData.Add(cell.ColumnName, new ExtendedBox());
                                }
                                extendedData[cell.ColumnName].Name = cell.Value;
                            }
                            else
                            {
                                string newCol = cell.ColumnName.Substring(0, cell.ColumnName.Length - 1) + "1";
                                if (!extendedData.ContainsKey(newCol))
                                {
                                    extendedData.Add(newCol, new ExtendedBox());
                                }
                                extendedData[newCol].Value = cell.Value;
                            }
                            }
                        }
                        else if (cell.ColumnName.StartsWith("E1") || cell.ColumnName.StartsWith("E2"))
                        {
                            // After lowercasing, the second character picks the slot (1, otherwise
                            // 2) and the rest picks the field, so E2StateWages sets the slot 2
                            // state wages; unknown suffixes are ignored.
                            var col = cell.ColumnName.ToLower();
                            int num = int.Parse(col.Substring(1, 1));
                            StateBox cState = num == 1 ? state1 : state2;
                            LocalBox cLocal = num == 1 ? local1 : local2;
                            col = col.Substring(2);

                            switch (col)
                            {
                                case "state":
                                    cState.State = cell.Value;
                                    break;
                                case "stateid":
                                    cState.StateId = cell.Value;
                                    break;
                                case "statewages":
                                    cState.StateWages = cell.Value;
                                    break;
                                case "statewithheld":
                                    cState.StateWithheld = cell.Value;
                                    break;
                                case "local":
                                    cLocal.Local = cell.Value;
                                    break;
                                case "localwages":
                                    cLocal.LocalWages = cell.Value;
                                    break;
                                case "localwithheld":
                                    cLocal.LocalWithheld = cell.Value;
                                    break;
                                default:
                                    break;
                            }
                            
                        }
                        else
                        {
                            // set stuffs
                            if (add)
                            {
                                // Only the row that created the W2 fills Values; continuation rows
                                // add just boxes and extended data, so their plain fields are
                                // dropped.
                                w2.Values.Add(cell.ColumnName, cell.Value);
                            }
                        }
                    }

                    // Boxes are kept only when IsEmpty is false, so a continuation row can give
                    // the W2 a third or fourth state or local box.
                    if (!state1.IsEmpty())
                    {
                        w2.States.Add(state1);
                    }
                    if (!state2.IsEmpty())
                    {
                        w2.States.Add(state2);
                    }
                    if (!local1.IsEmpty())
                    {
                        w2.Locals.Add(local1);
                    }
                    if (!local2.IsEmpty())
                    {
                        w2.Locals.Add(local2);
                    }

                    // Extended entries accumulate as a list per key across all of the W2's rows.
                    foreach (var pair in extendedData)
                    {
                        if (!w2.ExtendedValues.ContainsKey(pair.Key))
                        {
                            w2.ExtendedValues.Add(pair.Key, new List<ExtendedBox>());
                        }
                        w2.ExtendedValues[pair.Key].Add(pair.Value);
                    }

                    // Only new W2s are recorded, and each becomes the one that later rows can
                    // continue.
                    if (add)
                    {
                        pairs.Add(new KeyValuePair<string, W2>(w2.Ssn, w2));
                        currentW2 = w2;
                    }
                }
            }
            // The list keeps creation order, which follows the SSN sort.
            return pairs.Select(x => x.Value).ToList();
        }

        protected override bool ShouldUseProvider(Transport trans)
        {
            // This validator applies only when HasForm finds a w-2_ssa form in the transport.
            return HasForm(trans, "w-2_ssa");
        }
    }
}
