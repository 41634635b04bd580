/*
 * Adds one amount rule to the shared 1099 row checks for "div" rows and supplies the column names
 * those checks read for state, state ID and state withholding. After the base checks pass back the
 * recipient, total dividends are compared with qualified dividends.
 */
using System.Xml;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2016;

public class Ten99DivSupplementaryValidator : Ten99SupplementaryValidator
{
    public override string Type => "div";
    public override string State => "DIV1 State";
    public override string StateId => "DIV1 StateID";
    public override bool HasSecondState => true;
    public override string StateWithholding => "DIV1 State Withheld";

    protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
    {
        // The base checks run first, and the recipient they return is combined with the first
        // recipient-name column to label any error from this rule.
        var recipient = base.ValidateRow(row, header, ref ret);
        var description = row["RecptName1"]?.Value + ": " + recipient;

        CompareDecimals(
            row, "Div Total Dividends", "Div Qualified Dividends", ">=", recipient, false, ref ret,
            description + " has Total Dividends that are less than the Qualified Dividends. Box 1a must be equal to or greater than Box 1b.");

        return recipient;
    }
}
