/*
 * Gives the shared Ten99 checks the r column names. After the base row checks, it adds two amount
 * comparisons per row, and the value the base returns is passed through unchanged.
 */
using System;
using System.Xml;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2015
{
    public class Ten99RSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type { get { return "r"; } }
        public override string State { get { return "R1 State"; } }
        public override string StateId { get { return "R StateID1"; } }
        public override bool HasSecondState { get { return true; } }
        public override string StateWithholding { get { return "R State Withheld1"; } }
        /// <summary>
        /// The base checks run first, and rin prefixes the first message. The second comparison,
        /// taxable &gt; federal withheld, passes true and an empty message, where the first passes
        /// false and its own text.
        /// </summary>
        protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
        {
            string rin = base.ValidateRow(row, header, ref ret);

            string rowError = row["RecptName1"]?.Value + ": " + rin;

            this.CompareDecimals(row, "R Gross Distribution", "R Taxable Amount", ">=", rin, false, ref ret, rowError + " has Gross Distribution that is less than the Taxable Amount. Box 1 must be equal to or greater than Box 2a.");
            this.CompareDecimals(row, "R Taxable Amount", "R Federal Withheld", ">", rin, true, ref ret, "");
                     
            return rin;
        }
    }
}
