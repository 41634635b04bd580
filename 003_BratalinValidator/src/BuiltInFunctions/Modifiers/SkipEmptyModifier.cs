/*
 * Modifier named skip-empty that removes blank entries: empty rows from a Form, and null or
 * whitespace-only items from other sequences. IsValid accepts sequences, Forms and strings, and
 * refuses any other value.
 */
namespace Bratalin.Validator.BuiltInFunctions.Modifiers
{
    #region Using Directives

    using System.Collections;
    using System.Linq;

    using Bratalin.Extensions;

    using Execution;

    using Parser;

    using TransportProviders;

    #endregion

    [System.Serializable]
    internal class SkipEmptyModifier : ModifierBase
    {
        #region Constants

        private const string _name = "skip-empty";

        #endregion

        #region Constructors and Destructors

        public SkipEmptyModifier(ScriptLocation location) : base(location)
        {
        }

        #endregion

        #region Public Properties

        public override string Name
        {
            get
            {
                return _name;
            }
        }

        #endregion

        #region Public Methods and Operators

        public override object DoModification(Scope scope, Variable v, object val)
        {
            var tInfo = TypeInfo.Get(val);

            // Form is tested before IsEnumerable, so a Form takes the row-copying path whatever
            // IsEnumerable reports for it.
            if (tInfo.Code == TypeCode.Form)
            {
                var tmp = val.As<Form>();
                // A new Form with the same name and signature is built, so the input is left
                // untouched.
                var nonEmptyRows = new Form(tmp.Name, tmp.Signature);
                foreach (var tf in tmp.Rows.Where(x => x != null &&
                            !x.IsEmpty))
                    nonEmptyRows.AddRow(tf);

                // Filtering again after AddRow drops any null or empty slots left in Rows and
                // packs the array.
                nonEmptyRows.Rows = nonEmptyRows.Rows.Where(x => x != null &&
                        !x.IsEmpty).ToArray();

                return nonEmptyRows;
            }

            if (tInfo.IsEnumerable)
            {
                // A string counts as blank when it is null, or empty or whitespace after Trim; any
                // other item is dropped only when it is null. Example: "a", " ", null, 3 gives an
                // object array of "a" and 3.
                var result = (val as IEnumerable).Cast<object>()
                                    .Where(x =>
                                    {
                                        if (x is string)
                                            return !string.IsNullOrEmpty((x as string ?? string.Empty).Trim());

                                        return (x != null);
                                    })
                                    .ToArray();

                return result;
            }

            // Plain strings pass IsValid and reach this line; they are returned as they are.
            return val;
        }

        public override bool IsValid(Scope scope, Variable v, object val)
        {
            var tInfo = TypeInfo.Get(val);
            if (tInfo.IsEnumerable)
                return true;

            if (tInfo.Code == TypeCode.Form)
                return true;

            if (tInfo.Code == TypeCode.String)
                return true;

            return false;
        }

        #endregion
    }
}
