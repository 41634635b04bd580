/*
 * Configures Ten99SupplementaryValidator with this form's type key, state, state-ID and
 * withholding column names, a second state box and five checkable state codes. ValidateRow runs
 * the base row checks first and keeps the string they return as the row identifier. It then adds
 * two amount comparisons: R Gross Distribution must be at least R Taxable Amount, and R Taxable
 * Amount is compared with R Federal Withheld using a strict greater-than.
 */
using System;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;
using System.Xml;
using OutputBase = Bratalin.Validator.OutputProviders.OutputBase;

namespace Bratalin.Validator.Supplemental.FY2020
{
    public class Ten99RSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get {return "r";}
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

        protected override bool IsCheckableState(string state)
        {
            if (state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT")
                return true;
            return false;
        }

        protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
        {
            string rin = base.ValidateRow(row, header, ref ret);
            string prefix = row["RecptName1"]?.Value + ": " + rin;
            CompareDecimals(row, "R Gross Distribution", "R Taxable Amount", ">=", rin, false, ref ret, prefix + " has Gross Distribution that is less than the Taxable Amount. Box 1 must be equal to or greater than Box 2a.");
            // Unlike the first comparison, this one passes true and an empty message, so no
            // message text is built here.
            CompareDecimals(row, "R Taxable Amount", "R Federal Withheld", ">", rin, true, ref ret, "");
            return rin;
        }
    }
}
