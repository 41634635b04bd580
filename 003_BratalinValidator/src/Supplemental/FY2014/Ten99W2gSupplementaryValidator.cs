/*
 * Sets the 1099 base validator up for W-2G rows with one state entry and the RecptAddress column.
 * It narrows the checkable states to a single code.
 */
using System;

using Bratalin.Forms;
using Bratalin.Forms.History;
using Bratalin.Validator.Chaining;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Filing;
using Bratalin.Validator.Supplemental;

using Bratalin.Validator.TransportProviders;


namespace Bratalin.Validator.Supplemental.FY2014
{
    public class Ten99W2gSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get { return "w2g"; }
        }

        public override string State
        {
            get { return "G State State"; }
        }

        public override string StateId
        {
            get { return "G StateID"; }
        }

        public override bool HasSecondState
        {
            get { return false; }
        }

        public override string RecptAddressString
        {
            get { return "RecptAddress"; }
        }

        public override string StateWithholding
        {
            get { return "G State Withheld"; }
        }

        /// <summary>
        /// Only the exact text "LA" qualifies. Lowercase "la" and null both return false.
        /// </summary>
        protected override bool IsCheckableState(string state)
        {
            return state == "LA";
        }
    }
}
