/*
 * Modifier named lower that converts a string value to lower case. IsValid admits only values that
 * TypeInfo classifies as String, and DoModification assumes such a value when it converts with
 * As<string>.
 */
namespace Bratalin.Validator.BuiltInFunctions.Modifiers
{
    #region Using Directives

    using Bratalin.Extensions;

    using Execution;

    using Parser;

    using TransportProviders;

    #endregion

    [System.Serializable]
    internal class LowerModifier : ModifierBase
    {
        #region Constants

        private const string _name = "lower";

        #endregion

        #region Constructors and Destructors

        public LowerModifier(ScriptLocation location) : base(location)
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
            return val.As<string>().ToLower();
        }

        public override bool IsValid(Scope scope, Variable v, object val)
        {
            var tInfo = TypeInfo.Get(val);
            return tInfo.Code == TypeCode.String;
        }

        #endregion
    }
}
