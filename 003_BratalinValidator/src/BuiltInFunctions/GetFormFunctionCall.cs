/*
 * Implements the obsolete script function that picks a loaded form by its one-based position in
 * the transport's form list.
 */
using System;
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
	[Obsolete]
    internal class GetFormFunctionCall : FunctionCallBase
    {
        private static readonly FunctionSignature[] _signatures;

        public override FunctionSignature[] Signatures
        {
            get { return _signatures; }
        }

        static GetFormFunctionCall()
        {
            _signatures = new FunctionSignature[] {
                new FunctionSignature(new [] { new ParameterInfo("form-index", "Index of the form") }, "Form", "Grabs the Nth form in the report. Most reports only have 1 form, so a simple get-form 1 should suffice.")
            };
        }

        public GetFormFunctionCall(ScriptLocation location) : base(location) { }

        public override string Name
        {
            get { return "get-form"; }
        }

        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            // Accepts decimal or int; both are converted to decimal below.
            if (args[0] == null || (args[0].Not<decimal>() && args[0].Not<int>()))
                throw new RuntimeException(Location, "Argument {0} is not valid here", args[0]);
            // An int or decimal argument is converted to decimal, the cast truncates toward zero,
            // and then one is subtracted. So 1 selects Forms[0], and 2.7 becomes 2 and selects
            // Forms[1].
            var formIndex = (int)Convert.ToDecimal(args[0]) - 1;
            // An argument of 0 or below gives a negative index and is rejected here. A value past
            // the count, such as 3 when two forms are loaded, is rejected by the next check.
            if (formIndex < 0) throw new RuntimeException(Location, "Can't get form `{0}`, number must be greater than or equal to 0", formIndex);
            if (formIndex >= scope.Transport.Forms.Length) throw new RuntimeException(Location, "Can't get form `{0}`, there are only {1} forms.", formIndex, scope.Transport.Forms.Length);
            return scope.Transport.Forms[formIndex];
        }
    }
}
