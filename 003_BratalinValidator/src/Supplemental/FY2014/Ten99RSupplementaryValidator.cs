/*
 * Sets the 1099 base validator up for R rows with two state entries. It adds two row comparisons:
 * Gross Distribution against Taxable Amount, and Taxable Amount against Federal Withheld.
 */
using System;

using Bratalin.Forms;
using Bratalin.Forms.History;
using Bratalin.Validator.Chaining;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Filing;
using Bratalin.Validator.Supplemental;

using Bratalin.Validator.TransportProviders;

using System.Xml;

namespace Bratalin.Validator.Supplemental.FY2014
{
    public class Ten99RSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get { return "r"; }
        }

        public override string State
        {
            get { return "R1 State"; }
        }

        public override string StateId
        {
            get { return "R StateID1"; }
        }

        public override bool HasSecondState
        {
            get { return true; }
        }

        public override string StateWithholding
        {
            get { return "R State Withheld1"; }
        }

        protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
        {
            // The inherited row checks run first, and their returned rin is passed to both
            // comparisons below.
            var rin = base.ValidateRow(row, header, ref ret);

            var rn = row["RecptName1"]?.Value + ": " + rin;

            CompareDecimals(row, "R Gross Distribution", "R Taxable Amount", ">=", rin, false, ref ret, rn + " has Gross Distribution that is less than the Taxable Amount. Box 1 must be equal to or greater than Box 2a.");
            // Unlike the check above, this call uses ">", passes true for the flag and supplies an
            // empty message.
            CompareDecimals(row, "R Taxable Amount", "R Federal Withheld", ">", rin, true, ref ret, "");

            return rin;
        }
    }
}
