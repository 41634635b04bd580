/*
 * Implements the print-obj script function, which writes each argument to scope.Out on its own
 * line. It walks rawArgs, the unevaluated arguments, and expects args to hold the evaluated value
 * at the same index.
 */
using System;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    internal class PrintObjCall : FunctionCallBase
    {
        private static readonly FunctionSignature[] _signatures;

        public override FunctionSignature[] Signatures
        {
            get { return _signatures; }
        }

        static PrintObjCall()
        {
            _signatures = new FunctionSignature[] {
                new FunctionSignature(new [] { new ParameterInfo("object", "Object to print") }, "", "Print multiple objects to the console. Displays different data than using a standard print. It also prints each object as its own line. Can have as many objects as you want.")
            };
        }

        public PrintObjCall(ScriptLocation location) : base(location) { }

        public override string Name
        {
            get { return "print-obj"; }
        }

        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            // A function call argument prints the value it already gave in args.
            for (int i = 0; i < rawArgs.Length; i++)
            {
                var arg = rawArgs[i];
                if (arg is FunctionCall)
                {
                    scope.Out.WriteLine(args[i]);
                }
                else if (arg is Variable)
                {
                    var variable = arg.As<Variable>();
                    if (!variable.Exists(scope))
                        throw new RuntimeException(Location, "Variable `${0}` doesn't exist", (arg as Variable).Name);
                    scope.Out.WriteLine(variable.ToString(scope));
                }
                else
                {
                    // Anything that is neither a call nor a variable is written from rawArgs as it
                    // stands.
                    scope.Out.WriteLine(arg);
                }
            }
            return null;
        }
    }
}
