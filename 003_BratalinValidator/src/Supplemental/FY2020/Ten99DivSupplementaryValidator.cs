/*
 * Gives Ten99SupplementaryValidator this form's type key, state, state-ID and withholding column
 * names, reports a second state box, and limits IsCheckableState to five exact, case-sensitive
 * codes. ValidateRow runs the base row checks first. It then uses the string they return both as
 * the row identifier and in the message for one added rule: Div Total Dividends must be at least
 * Div Qualified Dividends.
 */
using System;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;
using System.Xml;
using OutputBase = Bratalin.Validator.OutputProviders.OutputBase;

namespace Bratalin.Validator.Supplemental.FY2020
{
    public class Ten99DivSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get { return "div"; }
        }
        public override string State
        {
            get {return "DIV1 State";}
        }
        public override string StateId
        {
            get {return "DIV1 StateID";}
        }
        public override bool HasSecondState
        {
            get {return true;}
        }
        public override string StateWithholding
        {
            get { return "DIV1 State Withheld"; }
        }

        protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
        {
            string rin = base.ValidateRow(row, header, ref ret);
            // A missing RecptName1 cell gives null through ?., which concatenates as empty, so the
            // prefix then starts with ": ".
            string prefix = row["RecptName1"]?.Value + ": " + rin;
            CompareDecimals(row, "Div Total Dividends", "Div Qualified Dividends", ">=", rin, false, ref ret, prefix + " has Total Dividends that are less than the Qualified Dividends. Box 1a must be equal to or greater than Box 1b.");
            return rin;
        }
        
        protected override bool IsCheckableState(string state)
        {
            if (state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT")
                return true;
            return false;
        }
    }
}
