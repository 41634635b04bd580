/*
 * Implements the str-split script function, which splits the first argument's text on one or more
 * delimiter strings. Every argument is resolved through GetValue, which runs function calls and
 * reads variables until it reaches a plain value, then turns that value into text.
 */
using System;
using System.Linq;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    internal class StrSplit : FunctionCallBase
    {
        private static readonly FunctionSignature[] _signatures;

        public override FunctionSignature[] Signatures
        {
            get
            {
                return _signatures;
            }
        }

        static StrSplit()
        {
            _signatures = new FunctionSignature[] {
                new FunctionSignature(new [] { new ParameterInfo("String", "String to split"), new ParameterInfo("String", "Delimeter") }, "Strings", "Splits a string into an array based on the delimeter specified")
            };
        }

        public StrSplit(ScriptLocation location) : base(location) { }

        public override string Name
        {
            get { return "str-split"; }
        }

        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            
            if(args.Length < 2)
            {
                throw new RuntimeException(Location, "You need at least two arguments to run `str-split`. `str-split $string $delimeter`");
            }

            var fst = GetValue(scope, args[0]) as string;

            if(fst == null)
            {
                fst = string.Empty;
            }

            // Every argument after the first is a delimiter, so "a,b;c" with "," and ";" gives a,
            // b and c.
            var restvalues = args.Skip(1).Select(x => GetValue(scope, x)).Cast<string>().ToArray();

            
            // StringSplitOptions.None keeps empty pieces, so "a,,b" split on "," gives "a", "" and
            // "b".
            return fst.Split(restvalues, StringSplitOptions.None);
        }

        /// <summary>
        /// Resolves recursively: a call's result or a variable's value is passed back through
        /// GetValue. The final value becomes its ToString text, and null gives an empty string.
        /// </summary>
        private object GetValue(Bratalin.Validator.Execution.Scope scope, object value) {
            if (value is FunctionCall) {
                object r = (value as FunctionCall).Execute(scope);
                return GetValue(scope, r);
            }
            if (value is Variable) {
                Variable variable = (Variable)value;
                // A missing variable raises a RuntimeException at this call's Location.
                if (!variable.Exists(scope)) {
                    throw new Bratalin.Validator.Execution.RuntimeException(Location, "Variable `${0}` doesn't exist", variable.Name);
                }
                return GetValue(scope, variable.Get(scope));
            }

            string text = "";
            if (value != null) {
                text = value.ToString();
            }
            return text;
        }
    }
}
