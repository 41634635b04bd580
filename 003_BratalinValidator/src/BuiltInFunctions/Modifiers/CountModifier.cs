/*
 * Modifier named count that hands the value to a CountCall built at the same script location and
 * returns that call's result.
 */
namespace Bratalin.Validator.BuiltInFunctions.Modifiers
{
    #region Using Directives

    using System;

    using Execution;

    using Parser;

    #endregion

    [Serializable]
    internal class CountModifier : ModifierBase
    {
        #region Constants

        private const string _name = "count";

        #endregion

        #region Fields

        private readonly CountCall _call;

        #endregion

        #region Constructors and Destructors

        public CountModifier(ScriptLocation location) : base(location)
        {
            _call = new CountCall(location);

            // Because ModifierBase's static constructor creates an instance of every modifier, an
            // obsolete CountCall makes this throw during that registry build as well as on direct
            // construction.
            if (_call.IsObsolete)
                throw new InvalidOperationException("Function " + _call.Name + " is obsolete.");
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
            // The value is passed as both argument arrays of Execute; IsValid accepts any value.
            return _call.Execute(scope, new[] { val }, new[] { val });
        }

        public override bool IsValid(Scope scope, Variable v, object val)
        {
            return true;
        }

        #endregion
    }
}
