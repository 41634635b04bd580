using System;
using System.Collections.Generic;
using System.Xml;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Preparer;
using Bratalin.Validator.TransportProviders;
using Bratalin.Validator.Utils;

namespace Bratalin.Validator.Supplemental
{
    /// <summary>
    /// Implements common code between all the 1099 Supplementary Validators
    /// </summary>
    public abstract class Ten99SupplementaryValidator : SupplementaryValidator
    {
        /// <summary>
        /// The type of 1099 this supplementary validator is for
        /// </summary>
        public abstract string Type { get; }

        /// <summary>
        /// The state of this supplementary validator
        /// </summary>
        public abstract string State { get; }

        /// <summary>
        /// The state ID of this supplementary validator
        /// </summary>
        public abstract string StateId { get; }

        /// <summary>
        /// Does this supplementary validator use a second state?
        /// </summary>
        public abstract bool HasSecondState { get; }

        /// <summary>
        /// The state withholding for the state of this validator
        /// </summary>
        public abstract string StateWithholding { get; }

        /// <summary>
        /// Override this in child classes if they are special like NY.
        /// </summary>
        public virtual string RecptAddressString
        {
            get
            {
                // Recipient address cell name used by ValidateRow; derived validators may name a
                // different cell.
                return "RecptAddress1";
            }
        }

        /// <summary>
        /// Executes the Supplementary Validator
        /// </summary>
        /// <param name="trans">The transport to enumerate</param>
        /// <param name="output">The output stream to write to</param>
        /// <returns>The errors that were found by the Supplementary Validator</returns>
        public override ExecutionResult Run(TransportProvider trans, OutputBase output)
        {
            ExecutionResult ret = new ExecutionResult();

            // supplementry validators give no mapping errors
            ret.NoMapping = false;
            // Clears the no-transport flag, as with NoMapping.
            ret.NoTransport = false;

            // Get the 1099 form out of the transport file so we can analyze it
            List<Form> myFCs = new List<Form>();
            Transport tran = trans.Load();

            if (tran.Header == null)
            {
                // A missing header is only reported, and rows are still checked; ValidateRow then
                // skips the state and agency checks.
                output.WriteLine("Cannot find header");
            }

            foreach (Form form in tran.Forms)
            {
                // Only forms named "1099-" plus Type are checked, in any letter case, e.g.
                // "1099-nec" for Type "NEC".
                if (form.Name.Equals("1099-" + Type, StringComparison.InvariantCultureIgnoreCase))
                {
                    myFCs.Add(form);
                }
            }
            // Only the first row of the first matching form is validated as the payer row. Row 0
            // of any later form is neither payer-checked nor recipient-checked.
            bool firstRow = false;
            // Do the Common things for every 1099 and then the specific things for 1099 MISC/NEC/INT
            foreach (Form fc in myFCs)
            {
                for (int k = 0; k < fc.Rows.Length; k++)
                {
                    FormRow row = fc.Rows[k];

                    // Check this first row to see if we have an Employer Company row with an EIN
                    if (k == 0 && !firstRow)
                    {
                        this.ValidateCompanyRow(row, trans.Ein, ref ret);
                        firstRow = true;
                    }
                    else if (k > 0 && row != null)
                    {
                        // Every later non-null row is treated as a recipient row.
                        this.ValidateRow(row, tran.Header, ref ret);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Validate the company row
        /// </summary>
        /// <param name="row">The row to validate</param>
        /// <param name="ein">The EIN of the transport</param>
        /// <param name="ret">The result to add errors to</param>
        protected virtual void ValidateCompanyRow(FormRow row, string ein, ref ExecutionResult ret)
        {
            if (!row.HasCell("PayerName1") || string.IsNullOrEmpty(row["PayerName1"].Value ?? ""))
            {
                ValidationHelper.AddError(ref ret, "", "Payer Name cannot be blank.", "Field PayerName1 is required", "", row.Id, false);
            }
            if (!row.HasCell("PayerAddress1") || string.IsNullOrEmpty(row["PayerAddress1"].Value ?? ""))
            {
                ValidationHelper.AddError(ref ret, "", "Payer Address cannot be blank.", "Field PayerAddress1 is required", "", row.Id, false);
            }
            if (!row.HasCell("PayerCity") || string.IsNullOrEmpty(row["PayerCity"].Value ?? ""))
            {
                ValidationHelper.AddError(ref ret, "", "Payer City cannot be blank.", "Field PayerCity is required", "", row.Id, false);
            }
            if (!row.HasCell("PayerEIN") || string.IsNullOrEmpty(row["PayerEIN"].Value ?? ""))
            {
                ValidationHelper.AddError(ref ret, "", "Payer TIN (Tax Identification Number) cannot be blank.", "Field PayerEIN is required", "", row.Id, false);
            }
            else if (ein != null && !string.IsNullOrEmpty(ein.Trim()) && row["PayerEIN"].Value != ein)
            {
                // When the raw strings differ, both EINs are compared again without dashes, so
                // "12-3456789" matches "123456789" and no mismatch is reported.
                string realEin = ein.Replace("-", "");
                string payerEin = row["PayerEIN"].Value.Replace("-", "");
                if (payerEin != realEin)
                {
                    ValidationHelper.AddError(ref ret, "RealEIN=" + realEin + " PayerEin=" + payerEin, "Payer EIN mismatch, please contact your payroll or accounting support team.", "Payer EIN mismatch, please contact your payroll or accounting support team.", "", row.Id, false);
                }
            }
            // Payer state and zip are required only for a blank or missing country, or "UNITED
            // STATES" in any case; other countries skip both checks.
            if (!row.HasCell("PayerCountry") || string.IsNullOrEmpty(row["PayerCountry"].Value ?? "") || string.Equals(row["PayerCountry"].Value, "UNITED STATES", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!row.HasCell("PayerState") || string.IsNullOrEmpty(row["PayerState"].Value ?? ""))
                {
                    ValidationHelper.AddError(ref ret, "", "Payer State cannot be blank.", "PayerState unless PayerCountry has a value", "", row.Id, false);
                }
                if (!row.HasCell("PayerZip[xxxxx00000]") || string.IsNullOrEmpty(row["PayerZip[xxxxx00000]"].Value ?? ""))
                {
                    ValidationHelper.AddError(ref ret, "", "Payer Zip cannot be blank.", "PayerZip[xxxxx00000] is required if no PayerCountry defined.", "", row.Id, false);
                }
            }
        }

        protected virtual string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
        {
            // get rin first
            string rin = row["RIN"]?.Value ?? "";
            // Dashes are removed only for the blank test, so "--" counts as a blank TIN.
            string rinNoDashes = rin.Replace("-", "");

            string empName = row["RecptName1"]?.Value ?? "";

            if (!row.HasCell("RIN") || string.IsNullOrEmpty(rinNoDashes))
            {
                ValidationHelper.AddError(ref ret, "", "Recipient " + empName + " TIN (Tax Identification Number) cannot be blank.", "Field RIN is required", rin, row.Id, false);
            }
            else if (rin == "###-##-####" || rin == "##-#######")
            {
                ValidationHelper.AddError(ref ret, rin, "Recipient " + empName + " TIN (Tax Identification Number) cannot be blank.", "Field RIN is required", rin, row.Id, false);
            }

            if (!row.HasCell("RecptName1") || string.IsNullOrEmpty(row["RecptName1"].Value ?? ""))
            {
                ValidationHelper.AddError(ref ret, "", "Recipient with the TIN (Tax Identification Number) " + rin + " has a blank Name.", "Field RecptName1 is required.", rin, row.Id, false);
            }
            // Uses the overridable cell name, so the required address field can differ per
            // validator.
            if (!row.HasCell(this.RecptAddressString) || string.IsNullOrEmpty(row[this.RecptAddressString].Value ?? ""))
            {
                ValidationHelper.AddError(ref ret, "", "Recipient " + empName + ": " + rin + " has a blank Address.", "Field " + this.RecptAddressString + " is required.", rin, row.Id, false);
            }
            // City and zip are required only when no recipient country is given.
            if (!row.HasCell("RecptCountry") || string.IsNullOrEmpty(row["RecptCountry"].Value ?? ""))
            {
                if (!row.HasCell("RecptCity") || string.IsNullOrEmpty(row["RecptCity"].Value ?? ""))
                {
                    ValidationHelper.AddError(ref ret, "", "Recipient " + empName + ": " + rin + " has a blank City.", "RecptCity is required if no RecptCountry defined.", rin, row.Id, false);
                }
                if (!row.HasCell("RecptZip[xxxxx00000]") || string.IsNullOrEmpty(row["RecptZip[xxxxx00000]"].Value ?? ""))
                {
                    ValidationHelper.AddError(ref ret, "", "Recipient " + empName + ": " + rin + " has a blank Zip Code.", "RecptZip[xxxxx00000] is required if no RecptCountry defined.", rin, row.Id, false);
                }
            }
            // This is reported only when the EntityId cell exists but is empty; a row without the
            // cell passes.
            if (row.HasCell("EntityId") && string.IsNullOrEmpty(row["EntityId"].Value))
            {
                ValidationHelper.AddError(ref ret, "", "We are unable to accept your filing due to an error. Please contact support at (555) 010-0100 M-F 8-5 central time for assistance with resolving this error.", "EntityId is required to not be blank.", rin, row.Id, false);
            }
            // determine if this row has state/local data
            if (header != null)
            {
                ValidateState(row, header, this.State, this.StateId, rin, ref ret);
                if (this.HasSecondState)
                {
                    // The second state's cell names come from replacing every "1" with "2", e.g.
                    // "State1"/"StateId1" become "State2"/"StateId2".
                    ValidateState(row, header, this.State.Replace("1", "2"), this.StateId.Replace("1", "2"), rin, ref ret);
                }
            }

            // The withholding check runs even without a header, because it needs only the row.
            this.ValidateStateWithheld(row, this.StateWithholding, this.StateId, rin, empName, ref ret);
            if (this.HasSecondState)
            {
                this.ValidateStateWithheld(row, this.StateWithholding.Replace("1", "2"), this.StateId.Replace("1", "2"), rin, empName, ref ret);
            }
            return rin;
        }

        protected virtual bool IsCheckableState(string state)
        {
            // we "Check" the states that implement the "Check on Required State ID logic.  For those states, if....
            //   an agency exists for the state
            //   then there must be a state account number
            if (state == "WI" || state == "VT")
            {
                return true;
            }
            return false;
        }

        protected virtual void ValidateState(FormRow row, XmlDocument header, string stateName, string stateIdName, string rin, ref ExecutionResult ret)
        {
            if (row.HasCell(stateName))
            {
                if (!string.IsNullOrEmpty(row[stateName].Value ?? ""))
                {
                    string curState = row[stateName].Value;

                    // An invalid state code is still checked against the agency rule below.
                    ValidationHelper.VerifyFieldIsValidState(ref ret, stateName, row[stateName].Value, rin, row.Id);

                    if (this.IsCheckableState(curState))
                    {
                        // need to see if agency exists...
                        if (header.SelectSingleNode("//ExtendedName[text()[normalize-space(.)='" + curState + "_EMPCOUNT']]") == null)
                        {
                            // ok, no need to check it.
                            return;
                        }

                        // ok, now need to check state Id
                        if (!row.HasCell(stateIdName) || string.IsNullOrEmpty(row[stateIdName].Value ?? ""))
                        {
                            ValidationHelper.AddError(ref ret, "", "State Account Number for " + curState + " is blank.", stateName + " = " + curState + " then " + stateIdName + " must have a value.", rin, row.Id, false);
                        }
                    }
                }
            }
        }

        protected void ValidateStateWithheld(FormRow row, string withheldName, string stateIdName, string rin, string rname, ref ExecutionResult ret)
        {
            // A missing state ID is reported only for positive numeric withholding, and only when
            // the state ID cell exists. Zero, negative or non-numeric amounts are never reported.
            if (row.HasCell(withheldName) && !string.IsNullOrEmpty(row[withheldName].Value ?? "") && decimal.TryParse(row[withheldName].Value, out var withheld) && withheld > decimal.Zero && row.HasCell(stateIdName))
            {
                if (string.IsNullOrEmpty(row[stateIdName].Value ?? ""))
                {
                    ValidationHelper.AddError(ref ret, "", "Recipient " + rname + " has State Withholding reported, but no State ID", "Missing State ID", rin, row.Id, false);
                }
            }
        }

        protected void CompareDecimals(FormRow row, string left, string right, string op, string rin, bool hide, ref ExecutionResult ret, string errorMessage)
        {
            // A null value becomes "0", while an empty or whitespace value becomes "" and is set
            // to zero below. A missing side alone is therefore compared as zero.
            string myLeft = (row[left]?.Value ?? "0").Trim();
            string myRight = (row[right]?.Value ?? "0").Trim();

            // Both sides blank counts as nothing reported, so there is no comparison.
            if (string.IsNullOrEmpty(myLeft) && string.IsNullOrEmpty(myRight))
            {
                return;
            }
            if (string.IsNullOrEmpty(myLeft))
            {
                myLeft = "0";
            }
            if (string.IsNullOrEmpty(myRight))
            {
                myRight = "0";
            }

            // Amounts may carry the culture's currency symbol and separators; one that is still not
            // a number is not compared, as non-numeric withholding is not in ValidateStateWithheld.
            if (!decimal.TryParse(myLeft, System.Globalization.NumberStyles.Currency, null, out decimal lefty)
                || !decimal.TryParse(myRight, System.Globalization.NumberStyles.Currency, null, out decimal righty))
            {
                return;
            }

            // if both are zero then we are ok
            if (lefty == decimal.Zero && righty == decimal.Zero)
            {
                return;
            }

            bool err = false;
            // Only these four operators are checked; any other op string never reports an error.
            switch (op)
            {
                case "<":
                    if (lefty >= righty)
                    {
                        err = true;
                    }
                    break;
                case ">":
                    if (lefty <= righty)
                    {
                        err = true;
                    }
                    break;
                case "<=":
                    if (lefty > righty)
                    {
                        err = true;
                    }
                    break;
                case ">=":
                    if (lefty < righty)
                    {
                        err = true;
                    }
                    break;
            }

            if (err)
            {
                // The first argument holds the parsed numbers, e.g. "5 < 3", and the rule text
                // holds the cell names.
                ValidationHelper.AddError(ref ret, lefty.ToString() + " " + op + " " + righty.ToString(), errorMessage, string.Format("{0} {1} {2}", left, op, right), rin, row.Id, hide);
            }
        }

        /// <summary>
        /// Determines if this supplementary validator should be applied to the given transport
        /// </summary>
        /// <param name="trans">The transport</param>
        /// <returns>True if this supplementary validator applies, false otherwise</returns>
        protected override bool ShouldUseProvider(Transport trans)
        {
            // The validator runs only when the transport has a form for this 1099 type.
            return this.HasForm(trans, "1099-" + this.Type);
        }
    }

}
