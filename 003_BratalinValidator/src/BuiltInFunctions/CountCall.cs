/*
 * Implements count, which takes exactly one resolved argument and returns its size as an int.
 * Process measures that size differently for strings, numbers, forms and arrays.
 */
using System;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    class CountCall : FunctionCallBase
    {

        private const string FuncName = "count";

        static readonly FunctionSignature[] _signatures
        = {
              new FunctionSignature(
                          param:new []
                          {
                              new ParameterInfo("object","Object to count")
                          },
                          returnType:"number",
                          description:"Returns back the number of items in a String, Number, Form or a Report")
          };
        public override FunctionSignature[] Signatures => _signatures;

        public CountCall(ScriptLocation location) : base(location)
        {
        }
        public override string Name => FuncName;
        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            if (args.Length != 1)
            {
                throw new RuntimeException(Location, "`count` can only have 1 argument, there are {0}.", args.Length);
            }
            var val = args[0];
            return Process(scope, val);
        }

        /// <summary>
        /// Types are checked in order, and anything unmatched throws. Null also throws, because
        /// null fails every is test.
        /// </summary>
        private object Process(Scope scope, object obj)
        {
            if (obj is string)
            {
                return obj.As<string>().Length;
            }else if(obj is decimal)
            {
                // A number counts the characters of its ToString text, so 12.50m gives 5 and -3
                // gives 2. The sign and the current culture's decimal separator both count.
                return obj.As<decimal>().ToString().Length;
            }
            else if(obj is Form)
            {
                // A form counts its rows, including null entries, because the array's Length is
                // taken directly.
                return obj.As<Form>().Rows.Length;
            }else if(obj is Form[])
            {
                return obj.As<Form[]>().Length;
            }
            else if(obj is Array)
            {
                // Any other array counts its elements.
                return (obj as Array).Length;
            }
            throw new RuntimeException(Location, "`{0}` is not a valid argument", obj);
        }
    }
}
