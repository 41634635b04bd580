/*
 * Implements str-combine, which concatenates the text of every argument, in order, into one
 * string. It uses no separator and does not check how many arguments it gets.
 */
using System;
using System.Text;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    class CombineStrings : FunctionCallBase
    {
        static readonly FunctionSignature[] _signatures
        = {
              new FunctionSignature(
                          param:new []
                          {
                              new ParameterInfo("object","Object to add to the string")
                          },
                          returnType:"string",
                          description:"Combines multiple objects and strings together into one string. Can have as many objects as you want.")
          };
        public override FunctionSignature[] Signatures => _signatures;

        public CombineStrings(ScriptLocation location) : base(location)
        {
        }
        public override string Name => "str-combine";
        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            StringBuilder retVal = new StringBuilder();

            // Append(object) adds each argument's ToString text and nothing for null. For example,
            // "a", 1 and "b" give "a1b", and a call with no arguments gives an empty string.
            foreach(var arg in args)
            {
                retVal.Append(arg);
            }

            return retVal.ToString();
        }
    }
}
