/*
 * Implements the obsolete script function that returns every loaded form whose name matches the
 * argument, ignoring case under the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
	[Obsolete]
    internal class GetFormsFunctionCall : FunctionCallBase
    {
        private static readonly FunctionSignature[] _signatures;

        public override FunctionSignature[] Signatures
        {
            get { return _signatures; }
        }

        static GetFormsFunctionCall()
        {
            _signatures = new FunctionSignature[] {
                new FunctionSignature(new [] { new ParameterInfo("form-name", "Name of the form to grab") }, "Form List", "Grabs all forms with the specified name in the report.")
            };
        }

        public GetFormsFunctionCall(ScriptLocation location) : base(location) { }

        public override string Name
        {
            get { return "get-forms"; }
        }

        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            var name = (string)args[0];
            // ToArray gives a new array in transport order. With no match it is empty rather than
            // null, and a non-string argument fails at the cast above with InvalidCastException.
            var ret = scope.Transport.Forms.Where(x => x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)).ToArray();
            return ret;
        }
    }
}
