/*
 * Implements the print script function: it joins all arguments into one line with no separator,
 * writes it to scope.Out and returns null.
 */
using System;
using System.Text;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    internal class PrintCall : FunctionCallBase
    {
        private static readonly FunctionSignature[] _signatures;

        public override FunctionSignature[] Signatures
        {
            get
            {
                return _signatures;
            }
        }

        static PrintCall()
        {
            _signatures = new FunctionSignature[] {
                new FunctionSignature(new [] { new ParameterInfo("object", "Object to add to the string") }, "", "Combines multiple objects and strings together into one string. It then prints the string to the console. Can have as many objects as you want.")
            };
        }

        public PrintCall(ScriptLocation location) : base(location) { }

        public override string Name
        {
            get { return "print"; }
        }

        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            var sb = new StringBuilder();
            foreach (var arg in args)
            {
                // A form is shown as "Form: " followed by its name. Other values go through
                // StringBuilder.Append(object), which uses ToString and appends nothing for null.
                // Arguments "a", 1 and a form named F print "a1Form: F".
                if (arg is Form)
                {
                    sb.Append("Form: " + arg.As<Form>().Name);
                }
                else
                {
                    sb.Append(arg);
                }
            }
            scope.Out.WriteLine(sb.ToString());
            return null;
        }
    }
}
