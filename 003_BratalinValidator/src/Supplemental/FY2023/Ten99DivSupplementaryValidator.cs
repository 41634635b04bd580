/*
 * Configures the shared Ten99SupplementaryValidator for the div form with its DIV1 column names
 * and two state slots. It adds one dividend comparison on top of the base row checks.
 */
using System.Xml;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2023
{
    public class Ten99DivSupplementaryValidator: Ten99SupplementaryValidator
    {
        public override string Type => "div";
        public override string State => "DIV1 State";
        public override string StateId => "DIV1 StateID";
        public override string StateWithholding => "DIV1 State Withheld";
        public override bool HasSecondState => true;

        /// <summary>
        /// Runs the base row checks first. It reuses their returned string as the locator for
        /// CompareDecimals and, after the RecptName1 value, as the start of the message; a null
        /// cell leaves the name part empty.
        /// </summary>
        protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
        {
            var rin = base.ValidateRow(row, header, ref ret);
            string fileLoc = row["RecptName1"]?.Value + ": " + rin;

            // Checks total against qualified dividends with ">="; the message is worded for a
            // total below the qualified amount, such as 100 against 120.
            CompareDecimals(row, "Div Total Dividends", "Div Qualified Dividends", ">=", rin, false, ref ret, fileLoc + " has Total Dividends that are less than the Qualified Dividends. Box 1a must be equal to or greater than Box 1b.");

            return rin;
        }
        protected override bool IsCheckableState(string state)
        {
            if (state == "WI" || state == "LA" || state == "VT" || state == "MT") // Checkable States
                return true;
            return false;
        }
    }
}
