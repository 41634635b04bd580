/*
 * Implements the script function that writes the names of all loaded forms to scope.Out, one per
 * line, between dashed header and footer lines.
 */
using System;
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    internal class ListForms : FunctionCallBase
    {
        private static readonly FunctionSignature[] _signatures;
        private const string _name = "list-forms";

        static ListForms()
        {
            _signatures = new FunctionSignature[] {
                new FunctionSignature(new ParameterInfo[0], "", "Prints a list of forms currently loaded.")
            };
        }

        public ListForms(ScriptLocation location) : base(location) { }

        public override FunctionSignature[] Signatures
        {
            get { return _signatures; }
        }

        public override string Name
        {
            get { return _name; }
        }

        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            scope.Out.WriteLine("---------Forms---------");
            // Names appear in transport order; with no forms, only the header and footer are
            // written. Arguments are ignored and the call returns null.
            foreach(var form in scope.Transport.Forms)
            {
                scope.Out.WriteLine(form.Name);
            }
            scope.Out.WriteLine("-----------------------");
            return null;
        }
    }
}
