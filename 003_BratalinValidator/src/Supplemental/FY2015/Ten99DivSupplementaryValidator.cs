/*
 * Supplies the div column names and settings to the shared Ten99 supplementary checks. It also
 * adds one rule per row: total dividends must be at least the qualified dividends.
 */
using System;
using System.Xml;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2015
{
    public class Ten99DivSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type { get { return "div"; } }
        public override string State { get { return "DIV1 State"; } }
        public override string StateId { get { return "DIV1 StateID"; } }
        public override bool HasSecondState { get { return true; } }
        public override string StateWithholding { get { return "DIV1 State Withheld"; } }
        /// <summary>
        /// The base checks run first. Their return value rin prefixes the message, is passed to
        /// CompareDecimals, and is returned unchanged.
        /// </summary>
        protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
        {
            string rin = base.ValidateRow(row, header, ref ret);

            // When the RecptName1 lookup yields null, the prefix starts with ": ".
            var rowError = row["RecptName1"]?.Value + ": " + rin;
            
            this.CompareDecimals(row, "Div Total Dividends", "Div Qualified Dividends", ">=", rin, false, ref ret, rowError + " has Total Dividends that are less than the Qualified Dividends. Box 1a must be equal to or greater than Box 1b.");            
            
            return rin;
        }
    }
}
