/*
 * Supplies the column names that the 1099 base validator reads for DIV rows, with a second state
 * entry enabled. It adds one row check: Total Dividends must not be below Qualified Dividends.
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
    public class Ten99DivSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get { return "div"; }
        }

        public override string State
        {
            get { return "DIV1 State"; }
        }

        public override string StateId
        {
            get { return "DIV1 StateID"; }
        }

        public override bool HasSecondState
        {
            get { return true; }
        }

        public override string RecptAddressString
        {
            get { return "RecptAddress"; }
        }

        public override string StateWithholding
        {
            get { return "DIV1 State Withheld"; }
        }

        protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
        {
            // The inherited row checks run first. Their returned rin is used again below, both in
            // the message prefix and as the CompareDecimals argument.
            var rin = base.ValidateRow(row, header, ref ret);

            // If the RecptName1 cell is missing, the name is empty and the prefix is just ": "
            // followed by rin.
            var rn = row["RecptName1"]?.Value + ": " + rin;

            CompareDecimals(row, "Div Total Dividends", "Div Qualified Dividends", ">=", rin, false, ref ret, rn + " has Total Dividends that are less than the Qualified Dividends. Box 1a must be equal to or greater than Box 1b.");

            return rin;
        }
    }
}
