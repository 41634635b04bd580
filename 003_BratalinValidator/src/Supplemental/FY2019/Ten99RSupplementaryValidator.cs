/*
 * Specializes Ten99SupplementaryValidator for distribution rows. It sets fixed state, state ID and
 * withholding column names and a true second-state flag, and extends the inherited row validation
 * with two amount comparisons between gross, taxable and federally withheld amounts.
 */
namespace Bratalin.Validator.Supplemental.FY2019
{
    using Bratalin.Validator.Execution;
    using Bratalin.Validator.TransportProviders;
    using System;
    using System.Xml;

    public class Ten99RSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get
            {
                return "r";
            }
        }
        public override string State
        {
            get
            {
                return "R1 State";
            }
        }
        public override string StateId
        {
            get
            {
                return "R StateID1";
            }
        }
        public override bool HasSecondState
        {
            get
            {
                return true;
            }
        }
        public override string StateWithholding
        {
            get
            {
                return "R State Withheld1";
            }
        }
        /// <summary>
        /// Case-sensitive match on five exact codes; null and lowercase codes return false.
        /// </summary>
        protected override bool IsCheckableState(string state)
        {
            if (state == "WI") return true;
            if (state == "LA") return true;
            if (state == "NC") return true;
            if (state == "VT") return true;
            if (state == "MT") return true;
            return false;
        }
        /// <summary>
        /// Runs the inherited row validation first. Its returned string labels both comparisons and
        /// is returned unchanged.
        /// </summary>
        protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
        {
            string rin = base.ValidateRow(row, header, ref ret);
            string name = row["RecptName1"]?.Value + ": " + rin;
            // Box 1 versus Box 2a: the gross distribution is passed with ">=" against the taxable
            // amount, with a message naming the recipient.
            this.CompareDecimals(row, "R Gross Distribution", "R Taxable Amount", ">=", rin, false, ref ret, name + " has Gross Distribution that is less than the Taxable Amount. Box 1 must be equal to or greater than Box 2a.");
            // A second comparison, taxable amount ">" federal withheld, passes true and an empty
            // message, unlike the first.
            this.CompareDecimals(row, "R Taxable Amount", "R Federal Withheld", ">", rin, true, ref ret, "");
            return rin;
        }
    }
}
