/*
 * Implements the obsolete script function that checks whether every name given belongs to a loaded
 * form.
 */
using System;
using System.Linq;
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    [Obsolete]
    internal class HasFormsFunctionCall : FunctionCallBase
    {
        private static readonly FunctionSignature[] _signatures;

        public override FunctionSignature[] Signatures
        {
            get { return _signatures; }
        }

        static HasFormsFunctionCall()
        {
            _signatures = new FunctionSignature[] {
                new FunctionSignature(new [] { new ParameterInfo("name", "Name of the form to check for") }, "Number", "Checks to see if each name listed is a form that is loaded. Return 1 if all of the form names are loaded, otherwise it returns 0")
            };
        }

        public HasFormsFunctionCall(ScriptLocation location) : base(location) { }

        private const string FuncName = "has-forms";

        public override string Name
        {
            get { return FuncName; }
        }

        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            // Any number of names is accepted; with none, the loop never runs and the result is
            // true.
            foreach (var formNameObj in args)
            {
                var formName = formNameObj as string;
                if (formName == null)
                    throw new RuntimeException(Location, "`{0}` isn't a form name");
                // The != comparison is ordinal and case-sensitive, so "Form1" does not match a
                // loaded "form1". The first missing name returns false at once, and later
                // arguments are not checked.
                if (scope.Transport.Forms.All(x => x.Name != formName))
                    return false;
            }
            return true;
        }

    }
}
