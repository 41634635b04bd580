/*
 * Implements empty, which reports whether its single argument is empty and returns the answer as a
 * bool. EmptyCheck holds the rule and answers true, false or null. Execute turns a null answer
 * into a RuntimeException naming the argument.
 */
using System;
using System.Linq;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    class Empty : FunctionCallBase
    {
        private const string _name = "empty";

        static readonly FunctionSignature[] _signatures
        = {
              new FunctionSignature(
                          param:new []
                          {
                              new ParameterInfo("object","Object to check if empty")
                          },
                          returnType:"number",
                          description:"If an object is empty or only filled with white space it will return a 0, otherwise it will return a 1")
          };
        public override FunctionSignature[] Signatures => _signatures;

        public Empty(ScriptLocation location) : base(location)
        {
        }

        public override string Name => _name;

        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            if (args.Length != 1)
            {
                throw new RuntimeException(Location, "{0} requires 1 arguments `object`", _name);
            }
            
            var result = EmptyCheck(scope, args[0]);
            if (result == null)
            {
                throw new RuntimeException(Location, "`{0}` is unexpected here", args[0]);
            }
            
            return result.Value;
        }
        
        /// <summary>
        /// Checks run in order: null, then anything TypeInfo marks as enumerable, then numbers,
        /// strings, forms and rows, and the first match decides. A type none of them cover gives
        /// null, so callers can tell an unsupported value from a non-empty one.
        /// </summary>
        public bool? EmptyCheck(Scope scope, object rval)
        {
            if (rval == null)
            {
                return true;
            }

            var value = rval;
            var ti = TypeInfo.Get(value);
            if (ti.IsEnumerable)
            {
                // Cast and Any stop after the first element, so a long sequence is not walked in
                // full.
                return !(value as System.Collections.IEnumerable).Cast<object>().Any();
            }
            
            if (ti.Code == TypeCode.Number)
            {
                // Any number, zero included, counts as not empty.
                return false;
            }
            
            if (ti.Code == TypeCode.String)
            {
                // A whitespace-only string counts as empty, e.g. "  " gives true.
                return string.IsNullOrEmpty((value as string ?? "").Trim());
            }

            if(ti.Code == TypeCode.Form)
            {
                // A form whose rows are all null still counts as not empty, because Length counts
                // those entries.
                return (value as Form).Rows.Length == 0;
            }

            if(ti.Code == TypeCode.FormRow)
            {
                return (value as FormRow).IsEmpty;
            }

            return null;
        }
    }
}
