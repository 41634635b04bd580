/*
 * Configures the shared Ten99SupplementaryValidator for the r form with its R column names and two
 * state slots. It adds two distribution amount comparisons after the base row checks.
 */
using System.Xml;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2023
{
    public class Ten99RSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type => "r";
        public override string State => "R1 State";
        public override string StateId => "R StateID1";
        public override string StateWithholding => "R State Withheld1";
        public override bool HasSecondState => true;
        protected override bool IsCheckableState(string state)
        {
            if (state == "WI" || state == "LA" || state == "VT" || state == "MT") // Checkable States
                return true;
            return false;
        }

        /// <summary>
        /// Base row checks run first; their returned string is both the locator for the comparisons
        /// and the tail of the message prefix after RecptName1.
        /// </summary>
        protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
        {
            var rin = base.ValidateRow(row, header, ref ret);
            string fileLoc = row["RecptName1"]?.Value + ": " + rin;

            // Uses ">=", so equal gross and taxable amounts pass, while 800 gross against 1,000
            // taxable gets the Box 1/2a message.
            CompareDecimals(row, "R Gross Distribution", "R Taxable Amount", ">=", rin, false, ref ret, fileLoc + " has Gross Distribution that is less than the Taxable Amount. Box 1 must be equal to or greater than Box 2a.");
            // Uses a strict ">", so equal amounts such as 50 and 50 do not satisfy it; unlike the
            // call above it passes true and an empty message.
            CompareDecimals(row, "R Taxable Amount", "R Federal Withheld", ">", rin, true, ref ret, "");

            return rin;
        }
    }
}
