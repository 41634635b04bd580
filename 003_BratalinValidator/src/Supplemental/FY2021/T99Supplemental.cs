/*
 * Provides one Ten99SupplementaryValidator subclass for each of the DIV, INT, K, MISC, NEC, PATR,
 * R, S and W-2G forms. Each subclass supplies the type key and column names the base class reads,
 * says whether a second state applies, and sets which states IsCheckableState accepts. Every
 * subclass accepts the same five state codes. DIV and R also override ValidateRow: they run the
 * base row validation first, then add amount comparisons between boxes through CompareDecimals.
 * Errors go into the ExecutionResult passed by ref, and the base result is returned unchanged.
 */
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;
using System;
using System.Xml;

namespace Bratalin.Validator.Supplemental.FY2021
{
    /// <summary>
    /// DIV variant; its column names carry the "DIV1" prefix, and it adds a Box 1a versus Box 1b
    /// check to row validation.
    /// </summary>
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

        /// <summary>
        /// Like INT, K, MISC, NEC and R, this form reports a second state; PATR, S and W-2G do not.
        /// </summary>
        public override bool HasSecondState => true;

        public override string StateWithholding
        {
            get
            {
                return "DIV1 State Withheld";
            }
        }

        /// <summary>
        /// Extends the base row check; the value returned by base.ValidateRow is kept as rin,
        /// passed to CompareDecimals, used in the message prefix and returned as is.
        /// </summary>
        protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
        {
            string rin = base.ValidateRow(row, header, ref ret);
            // The prefix is the RecptName1 value, then ": " and rin; if the row has no RecptName1
            // cell, the ?. yields null, which concatenates as empty, so the prefix starts with ":
            // ".
            string postfix = row["RecptName1"]?.Value + ": " + rin;
            // Compares Div Total Dividends with Div Qualified Dividends using ">="; the message
            // given covers a row such as 100 total against 120 qualified.
            CompareDecimals(row, "Div Total Dividends", "Div Qualified Dividends", ">=", rin, false, ref ret, postfix + " has Total Dividends that are less than the Qualified Dividends. Box 1a must be equal to or greater than Box 1b.");
            return rin;
        }

        /// <summary>
        /// Same five ordinal, case-sensitive codes as every variant here; a lower-case or null
        /// state is not checkable.
        /// </summary>
        protected override bool IsCheckableState(string state)
        {
            return state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT";
        }
    }
}

namespace Bratalin.Validator.Supplemental.FY2021
{
  /// <summary>
  /// INT variant: only column names and state settings, with no extra row checks.
  /// </summary>
  public class Ten99IntSupplementaryValidator : Ten99SupplementaryValidator
  {
    public override string Type
    {
      get
      {
        return "int";
      }
    }

    public override string State
    {
      get
      {
        return "INT1 State";
      }
    }

    public override string StateId
    {
      get
      {
        return "INT1 StateID";
      }
    }

    public override bool HasSecondState => true;

    public override string StateWithholding => "INT1 State Withheld";

    protected override bool IsCheckableState(string state)
    {
      return state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT";
    }
  }
}

namespace Bratalin.Validator.Supplemental.FY2021
{
    /// <summary>
    /// K variant; its state ID column is "K1 State ID" with a space, while INT uses "INT1 StateID",
    /// so names cannot be built from one shared pattern.
    /// </summary>
    public class Ten99KSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get
            {
                return "k";
            }
        }

        public override string State
        {
            get
            {
                return "K1 State";
            }
        }

        public override string StateId
        {
            get
            {
                return "K1 State ID";
            }
        }

        public override bool HasSecondState => true;

        public override string StateWithholding
        {
            get
            {
                return "K1 State WH";
            }
        }

        protected override bool IsCheckableState(string state)
        {
            return state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT";
        }
    }
}

namespace Bratalin.Validator.Supplemental.FY2021
{
    /// <summary>
    /// MISC variant; its strings use the same "State ID" and "State WH" spelling as K and NEC.
    /// </summary>
    public class Ten99MiscSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get
            {
                return "misc";
            }
        }

        public override string State
        {
            get
            {
                return "Misc1 State";
            }
        }

        public override string StateId
        {
            get
            {
                return "Misc1 State ID";
            }
        }

        public override bool HasSecondState => true;

        public override string StateWithholding
        {
            get
            {
                return "Misc1 State WH";
            }
        }

        protected override bool IsCheckableState(string state)
        {
            return state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT";
        }
    }
}

namespace Bratalin.Validator.Supplemental.FY2021
{
    /// <summary>
    /// NEC variant with the "Nec1" prefix and a second state.
    /// </summary>
    public class Ten99NecSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get
            {
                return "nec";
            }
        }

        public override string State
        {
            get
            {
                return "Nec1 State";
            }
        }

        public override string StateId
        {
            get
            {
                return "Nec1 State ID";
            }
        }

        public override bool HasSecondState => true;

        public override string StateWithholding
        {
            get
            {
                return "Nec1 State WH";
            }
        }

        protected override bool IsCheckableState(string state)
        {
            return state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT";
        }
    }
}

namespace Bratalin.Validator.Supplemental.FY2021
{
    /// <summary>
    /// PATR variant; the state column is "PATR D State" while the ID and withholding columns lack
    /// the D, and there is no second state.
    /// </summary>
    public class Ten99PATRSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get
            {
                return "patr";
            }
        }

        public override string State
        {
            get
            {
                return "PATR D State";
            }
        }

        public override string StateId
        {
            get
            {
                return "PATR StateID";
            }
        }

        public override bool HasSecondState => false;

        public override string StateWithholding
        {
            get
            {
                return "PATR State Withheld";
            }
        }

        protected override bool IsCheckableState(string state)
        {
            return state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT";
        }
    }
}

namespace Bratalin.Validator.Supplemental.FY2021
{
    /// <summary>
    /// R variant; its ID and withholding columns put the 1 at the end ("R StateID1"), while the
    /// state column puts it after the R.
    /// </summary>
    public class Ten99RSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get
            {
                return "r";
            }
        }

        public override string State
        {
            get
            {
                return "R1 State";
            }
        }

        public override string StateId
        {
            get
            {
                return "R StateID1";
            }
        }

        public override bool HasSecondState => true;

        public override string StateWithholding
        {
            get
            {
                return "R State Withheld1";
            }
        }

        protected override bool IsCheckableState(string state)
        {
            return state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT";
        }

        /// <summary>
        /// Adds two amount checks after the base row validation, reusing its result the same way
        /// the DIV override does.
        /// </summary>
        protected override string ValidateRow(FormRow row, XmlDocument header, ref ExecutionResult ret)
        {
            string rin = base.ValidateRow(row, header, ref ret);
            string postfix = row["RecptName1"]?.Value + ": " + rin;
            // Compares R Gross Distribution with R Taxable Amount using ">="; the message fits a
            // row such as gross 500 with taxable 600 and names Box 1 and Box 2a.
            CompareDecimals(row, "R Gross Distribution", "R Taxable Amount", ">=", rin, false, ref ret, postfix + " has Gross Distribution that is less than the Taxable Amount. Box 1 must be equal to or greater than Box 2a.");
            // Compares R Taxable Amount with R Federal Withheld using ">"; unlike the call above,
            // it passes true and an empty message string.
            CompareDecimals(row, "R Taxable Amount", "R Federal Withheld", ">", rin, true, ref ret, "");
            return rin;
        }
    }
}

namespace Bratalin.Validator.Supplemental.FY2021
{
    /// <summary>
    /// S variant: no second state, an empty StateId, and its own recipient address column.
    /// </summary>
    public class Ten99SSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get
            {
                return "s";
            }
        }

        public override string State
        {
            get
            {
                return "1099S State";
            }
        }

        public override string StateId
        {
            get
            {
                return "";
            }
        }

        public override bool HasSecondState => false;

        /// <summary>
        /// Overrides the base recipient address column; among the classes in this namespace block,
        /// only S does so.
        /// </summary>
        public override string RecptAddressString => "RecptAddress1";

        public override string StateWithholding
        {
            get
            {
                return "S1 State Withheld";
            }
        }

        protected override bool IsCheckableState(string state)
        {
            return state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT";
        }
    }
}

namespace Bratalin.Validator.Supplemental.FY2021
{
    /// <summary>
    /// W-2G variant, handled through the same base as the 1099 forms, with a single state.
    /// </summary>
    public class Ten99W2gSupplementaryValidator : Ten99SupplementaryValidator
    {
        public override string Type
        {
            get
            {
                return "w2g";
            }
        }

        public override string State
        {
            get
            {
                return "G State State";
            }
        }

        public override string StateId
        {
            get
            {
                return "G StateID";
            }
        }

        public override bool HasSecondState => false;

        public override string StateWithholding
        {
            get
            {
                return "G State Withheld";
            }
        }

        protected override bool IsCheckableState(string state)
        {
            return state == "WI" || state == "LA" || state == "NC" || state == "VT" || state == "MT";
        }
    }
}
