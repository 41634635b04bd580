/*
 * Implements the script function that returns the name of the form at a one-based position in the
 * transport's form list.
 */
using System;
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    internal class GetFormNameFunctionCall : FunctionCallBase
    {
        private static readonly FunctionSignature[] _signatures;

        public override FunctionSignature[] Signatures
        {
            get { return _signatures; }
        }

        static GetFormNameFunctionCall()
        {
            _signatures = new FunctionSignature[] {
                new FunctionSignature(new [] { new ParameterInfo("form-index", "Index of the form") }, "String", "Grabs the name of the Nth form in the form list.")
            };
        }

        public GetFormNameFunctionCall(ScriptLocation location) : base(location) { }

        public override string Name
        {
            get { return "get-form-name"; }
        }

        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            // Unboxing requires args[0] to be a boxed decimal; any other type, such as a boxed
            // int, throws InvalidCastException. The value 1 maps to index 0.
            var formIndex = (int)((decimal)args[0]) - 1;
            // Only the upper bound is checked here. With two forms loaded, 3 becomes index 2 and
            // raises this error.
            if (formIndex >= scope.Transport.Forms.Length) throw new RuntimeException(Location, "Can't get form `{0}`, there are only {1} forms.", formIndex, scope.Transport.Forms.Length);
            return scope.Transport.Forms[formIndex].Name;
        }
    }
}
