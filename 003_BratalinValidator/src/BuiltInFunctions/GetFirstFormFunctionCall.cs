/*
 * Implements the script function that returns the first loaded form whose name matches the
 * argument, comparing names with the invariant culture and ignoring case.
 */
using System;
using System.Linq;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    internal class GetFirstFormFunctionCall : FunctionCallBase
    {
        private static readonly FunctionSignature[] _signatures;

        public override FunctionSignature[] Signatures
        {
            get { return _signatures; }
        }

        static GetFirstFormFunctionCall()
        {
            _signatures = new FunctionSignature[] {
                new FunctionSignature(new [] { new ParameterInfo("form-name", "Name of the form to grab") }, "Form", "Grabs the first form with the specified name in the report.")
            };
        }

        public GetFirstFormFunctionCall(ScriptLocation location) : base(location) { }

        public override string Name
        {
            get { return "get-first-form"; }
        }

        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            // The argument is cast straight to string, so a non-string argument throws
            // InvalidCastException here.
            var name = (string)args[0];
            var ret = scope.Transport.Forms.Where(x => x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            // When no form matches, this returns an empty form carrying the requested name and an
            // empty signature, so callers get a form instead of null.
            if (ret == null) ret = new Form(name, "");
            return ret;
        }
    }
}
