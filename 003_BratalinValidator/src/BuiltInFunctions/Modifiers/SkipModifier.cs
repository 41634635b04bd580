/*
 * Modifier named skip that drops the first element of a value: the first item of a sequence, the
 * first row of a Form, or the first character of a string. Any other value gives null, and IsValid
 * returns false for it.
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
    internal class SkipModifier : ModifierBase
    {
        #region Constants

        private const string _name = "skip";

        #endregion

        #region Constructors and Destructors

        public SkipModifier(ScriptLocation location) : base(location)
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

            // IsEnumerable is tested before Form, so a value reported as both is treated as a
            // plain sequence; an empty sequence yields an empty array.
            if (tInfo.IsEnumerable)
                return (val as IEnumerable).Cast<object>().Skip(1).ToArray();

            if (tInfo.Code == TypeCode.Form)
            {
                var tmp = val.As<Form>();
                // The input Form is left unchanged; the rows go into a new Form with the same name
                // and signature.
                var skippedForm = new Form(tmp.Name, tmp.Signature);

                // The first row is skipped while copying; AddRow puts each row at its Id, so slot 0
                // stays empty and the Skip below drops only that slot, moving the rows down one.
                foreach (var tf in tmp.Rows.Skip(1))
                    skippedForm.AddRow(tf);

                skippedForm.Rows = skippedForm.Rows.Skip(1).ToArray();
                return skippedForm;
            }

            if (tInfo.Code == TypeCode.String)
                return string.Concat(val.As<string>().Skip(1));

            return null;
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
