/*
 * Extends the shared 1099 row checks for "r" rows with two amount comparisons. They run after the
 * base checks and use the recipient those checks return. Gross distribution is compared with
 * taxable amount, and then taxable amount is compared with federal withholding.
 */
using System.Xml;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.FY2016;

public class Ten99RSupplementaryValidator : Ten99SupplementaryValidator
{
    public override string Type => "r";
    public override string State => "R1 State";
    public override string StateId => "R StateID1";
    public override bool HasSecondState => true;
    public override string StateWithholding => "R State Withheld1";

    protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
    {
        var recipient = base.ValidateRow(row, header, ref ret);
        // The label used in the first comparison's message joins the first recipient-name column,
        // which may be missing, to the recipient.
        var description = row["RecptName1"]?.Value + ": " + recipient;

        CompareDecimals(
            row, "R Gross Distribution", "R Taxable Amount", ">=", recipient, false, ref ret,
            description + " has Gross Distribution that is less than the Taxable Amount. Box 1 must be equal to or greater than Box 2a.");

        // Unlike the check above, this one uses a strict greater-than, passes true where the first
        // passes false, and supplies an empty message.
        CompareDecimals(row, "R Taxable Amount", "R Federal Withheld", ">", recipient, true, ref ret, "");

        return recipient;
    }
}
