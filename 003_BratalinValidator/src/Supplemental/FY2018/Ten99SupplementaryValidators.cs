/*
 * Each class fits the shared 1099 row checks of Ten99SupplementaryValidator to one form type by
 * overriding a Type key, the column names for state, state ID and state withholding, and whether
 * the form has a second state. IsCheckableState gives the state codes for which a form counts as
 * checkable, and all eight classes return true for the same five codes. The DIV and R classes also
 * override ValidateRow. Each calls the base first, takes the recipient TIN it returns, and adds
 * box comparisons through CompareDecimals with a message prefix built from RecptName1 and that
 * TIN.
 */
namespace Bratalin.Validator.Supplemental.FY2018
{
    using Bratalin.Validator.Execution;
    using Bratalin.Validator.TransportProviders;
    using System;
    using System.Xml;

    /// <summary>
    /// Configures the shared checks for 1099-DIV rows and adds a Box 1a against Box 1b comparison
    /// on top of them.
    /// </summary>
    public class Ten99DivSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type => "div";
        public override string State => "DIV1 State";
        public override string StateId => "DIV1 StateID";
        public override bool HasSecondState => true;
        public override string StateWithholding => "DIV1 State Withheld";

        /// <summary>
        /// Runs the shared row checks first and uses the recipient TIN they return in its own
        /// message.
        /// </summary>
        protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
        {
            var rin = base.ValidateRow(row, header, ref ret);

            // The message prefix leads with the recipient name.
            var prefix = row["RecptName1"]?.Value + ": " + rin;

            // Box 1a must be at least Box 1b. For example, Total Dividends of 100 with Qualified
            // Dividends of 120 fails the ">=" test, and this message is the one passed, prefixed
            // with the name and TIN.
            CompareDecimals(row, "Div Total Dividends", "Div Qualified Dividends", ">=", rin, false, ref ret, prefix + " has Total Dividends that are less than the Qualified Dividends. Box 1a must be equal to or greater than Box 1b.");

            // Returns the base's TIN unchanged, so callers get the same value whether or not the
            // extra check ran.
            return rin;
        }

        /// <summary>
        /// The switch is exact and case-sensitive: "WI" is checkable, but "wi" or " WI" is not, and
        /// null falls to default and returns false.
        /// </summary>
        protected override bool IsCheckableState(string state)
        {
            switch (state)
            {
                case "WI":
                case "LA":
                case "NC":
                case "VT":
                case "MT":
                    return true;
                default:
                    break;
            }

            return false;
        }
    }

    public class Ten99IntSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type => "int";
        public override string State => "INT1 State";
        public override string StateId => "INT1 StateID";
        public override bool HasSecondState => true;
        public override string StateWithholding => "INT1 State Withheld";

        /// <summary>
        /// Same five state codes as the DIV validator.
        /// </summary>
        protected override bool IsCheckableState(string state)
        {
            switch (state)
            {
                case "WI":
                case "LA":
                case "NC":
                case "VT":
                case "MT":
                    return true;
                default:
                    break;
            }

            return false;
        }
    }

    public class Ten99MiscSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type => "misc";
        public override string State => "Misc1 State";
        public override string StateId => "Misc1 State ID";
        public override bool HasSecondState => true;
        public override string StateWithholding => "Misc1 State WH";

        protected override bool IsCheckableState(string state)
        {
            switch (state)
            {
                case "WI":
                case "LA":
                case "NC":
                case "VT":
                case "MT":
                    return true;
                default:
                    break;
            }

            return false;
        }
    }

    public class Ten99NecSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type => "nec";
        public override string State => "Nec1 State";
        public override string StateId => "Nec1 State ID";
        public override bool HasSecondState => true;
        public override string StateWithholding => "Nec1 State WH";

        protected override bool IsCheckableState(string state)
        {
            switch (state)
            {
                case "WI":
                case "LA":
                case "NC":
                case "VT":
                case "MT":
                    return true;
                default:
                    break;
            }

            return false;
        }
    }

    public class Ten99PATRSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type => "patr";
        public override string State => "PATR D State";
        public override string StateId => "PATR StateID";
        /// <summary>
        /// PATR has only one set of state columns, so HasSecondState is false, and its state column
        /// is named "PATR D State".
        /// </summary>
        public override bool HasSecondState => false;
        public override string StateWithholding => "PATR State Withheld";

        protected override bool IsCheckableState(string state)
        {
            switch (state)
            {
                case "WI":
                case "LA":
                case "NC":
                case "VT":
                case "MT":
                    return true;
                default:
                    break;
            }

            return false;
        }
    }

    /// <summary>
    /// Configures the shared checks for 1099-R rows and adds two box comparisons on the
    /// distribution amounts.
    /// </summary>
    public class Ten99RSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type => "r";
        public override string State => "R1 State";
        /// <summary>
        /// The R form puts a trailing 1 on its state ID and withholding column names ("R
        /// StateID1"), unlike its "R1 State" column.
        /// </summary>
        public override string StateId => "R StateID1";
        public override bool HasSecondState => true;
        public override string StateWithholding => "R State Withheld1";

        protected override bool IsCheckableState(string state)
        {
            switch (state)
            {
                case "WI":
                case "LA":
                case "NC":
                case "VT":
                case "MT":
                    return true;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Adds the R box rules on top of the base checks, using the recipient TIN that the base
        /// returns.
        /// </summary>
        protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
        {
            var rin = base.ValidateRow(row, header, ref ret);

            // When the RecptName1 cell or its value is missing, ?. and string concatenation give
            // an empty name, so the prefix starts with ": ".
            var prefix = row["RecptName1"]?.Value + ": " + rin;

            // Box 1 must be at least Box 2a. For example, Gross 500 with Taxable 600 fails ">="
            // and produces this message.
            CompareDecimals(row, "R Gross Distribution", "R Taxable Amount", ">=", rin, false, ref ret, prefix + " has Gross Distribution that is less than the Taxable Amount. Box 1 must be equal to or greater than Box 2a.");
            // Compares Taxable Amount with Federal Withheld using a strict ">" and the flag set to
            // true, and passes an empty message instead of a prefixed one.
            CompareDecimals(row, "R Taxable Amount", "R Federal Withheld", ">", rin, true, ref ret, "");

            return rin;
        }
    }

    public class Ten99SSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type => "s";
        public override string State => "1099S State";
        /// <summary>
        /// The S form has no state ID column, so StateId is the empty string, and it is the only
        /// class here that overrides RecptAddressString.
        /// </summary>
        public override string StateId => "";
        public override bool HasSecondState => false;
        public override string RecptAddressString => "RecptAddress1";
        public override string StateWithholding => "S1 State Withheld";

        protected override bool IsCheckableState(string state)
        {
            switch (state)
            {
                case "WI":
                case "LA":
                case "NC":
                case "VT":
                case "MT":
                    return true;
                default:
                    break;
            }

            return false;
        }
    }

    public class Ten99W2gSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type => "w2g";
        /// <summary>
        /// The W-2G state column is named "G State State" exactly as written.
        /// </summary>
        public override string State => "G State State";
        public override string StateId => "G StateID";
        public override bool HasSecondState => false;
        public override string StateWithholding => "G State Withheld";

        protected override bool IsCheckableState(string state)
        {
            switch (state)
            {
                case "WI":
                case "LA":
                case "NC":
                case "VT":
                case "MT":
                    return true;
                default:
                    break;
            }

            return false;
        }
    }
}
