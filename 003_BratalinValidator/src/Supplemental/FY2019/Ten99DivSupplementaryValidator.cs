/*
 * Specializes Ten99SupplementaryValidator for dividend rows. It sets fixed column names for state,
 * state ID and state withholding, a true second-state flag and the same five-code state filter,
 * and adds one row check on top of the inherited row validation.
 */
namespace Bratalin.Validator.Supplemental.FY2019
{
    using Bratalin.Validator.Execution;
    using Bratalin.Validator.TransportProviders;
    using System;
    using System.Xml;

    public class Ten99DivSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get
            {
                return "div";
            }
        }
        public override string State
        {
            get
            {
                return "DIV1 State";
            }
        }
        public override string StateId
        {
            get
            {
                return "DIV1 StateID";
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
                return "DIV1 State Withheld";
            }
        }

        /// <summary>
        /// Runs the inherited row checks first and reuses the string they return in two places: in
        /// the message and as an argument to CompareDecimals. It then adds the Box 1a versus Box 1b
        /// comparison and returns that same string to the caller.
        /// </summary>
        protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
        {
            string rin = base.ValidateRow(row, header, ref ret);
            string name = row["RecptName1"]?.Value + ": " + rin;
            this.CompareDecimals(row, "Div Total Dividends", "Div Qualified Dividends", ">=", rin, false, ref ret, name + " has Total Dividends that are less than the Qualified Dividends. Box 1a must be equal to or greater than Box 1b.");
            return rin;
        }
        /// <summary>
        /// Case-sensitive: only these five exact codes pass.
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
    }
}
