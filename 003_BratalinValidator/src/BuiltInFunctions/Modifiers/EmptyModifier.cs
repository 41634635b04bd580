/*
 * Modifier named empty that forwards the value to an Empty check created at the same script
 * location and returns whatever EmptyCheck produces.
 */
namespace Bratalin.Validator.BuiltInFunctions.Modifiers
{
    #region Using Directives

    using System;

    using Execution;

    using Parser;

    #endregion

    [Serializable]
    internal class EmptyModifier : ModifierBase
    {
        #region Constants

        private const string _name = "empty";

        #endregion

        #region Fields

        private readonly Empty _check;

        #endregion

        #region Constructors and Destructors

        public EmptyModifier(ScriptLocation location) : base(location)
        {
            _check = new Empty(location);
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
            // The Empty instance is built once per modifier and reused for every call.
            return _check.EmptyCheck(scope, val);
        }

        public override bool IsValid(Scope scope, Variable v, object val)
        {
            // Accepts any value, so type handling is left entirely to EmptyCheck.
            return true;
        }

        #endregion
    }
}
