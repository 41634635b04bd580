/*
 * Implements get-at, which returns the element at a zero-based index from a sequence or from a
 * form's rows. The index argument is turned into an int, and Resolve turns the first argument into
 * an IEnumerable. The enumerator is then advanced index+1 times. A single character comes back as
 * a string, and every failure surfaces as a RuntimeException at this call's location.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;
using Exception = System.Exception;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    class GetAt : FunctionCallBase
    {
        private const string _name = "get-at";

        static readonly FunctionSignature[] _signatures
        = {
              new FunctionSignature(
                          param:new []
                          {
                              new ParameterInfo("object-list","List of objects to check. Can be a Form or a String")
                          },
                          returnType:"object",
                          description:"Grabs the Nth object from a list of objects. If it's a from, it'll return the Nth item from a form.")
          };
        public override FunctionSignature[] Signatures => _signatures;

        public GetAt(ScriptLocation location) : base(location)
        {
        }

        public override string Name => _name;

        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            if (args.Length != 2)
            {
                throw new RuntimeException(Location, "There can only be 2 arguments, not {0}.", args.Length);
            }

            // Script numbers arrive as decimal, and the cast drops the fraction, so 2.9 becomes 2.
            // args is a fresh array built by FunctionCall.Execute, so writing to it leaves the
            // stored parameters unchanged.
            if(args[1] is decimal)
            {
                args[1] = (int)(decimal)args[1];
            }
            if (args[1].Not<int>())
            {
                throw new RuntimeException(Location, "The only valid argument is a number.");
            }

            var list = Resolve(scope, args[0]);
            var num = args[1].As<int>();
            // Index 0 is the first element, so only negative values are refused here.
            if (num < 0)
            {
                throw new RuntimeException(Location, "The index can't be less than 0, not {0}.", num);
            }
            
            var enumerator = list.GetEnumerator();
            int i = 0;
            object retVal = null;
            try
            {
                // The loop runs num+1 times so that Current ends on index num. For example, "abc"
                // with index 1 stops on 'b', which is returned as "b".
                for(i = 0; i <= num; ++i)
                {
                    // Past the end MoveNext returns false, whatever the enumerator's Current does.
                    if (!enumerator.MoveNext())
                    {
                        // When MoveNext fails, i equals the number of elements already read, which
                        // is the length of the sequence.
                        throw new RuntimeException(Location, "There are only {0} items in the list.", i);
                    }
                    retVal = enumerator.Current;
                }
                if(retVal is char)
                {
                    retVal = ((char)retVal).ToString();
                }
                return retVal;
            }
            catch(Exception e)
            {
                // An enumerator that throws with this exact text gives the count message; any other
                // exception, the count message thrown above included, keeps its own message.
                if(e.Message == "Enumeration already finished.")
                {
                    throw new RuntimeException(Location, "There are only {0} items in the list.", i);
                }
                throw new RuntimeException(Location, e.Message);
            }
        }

        /// <summary>
        /// IEnumerable is tested first, so a string yields its characters. The Form branch, which
        /// uses Rows, is reached only for a form that is not itself enumerable.
        /// </summary>
        private IEnumerable Resolve(Scope s, object o)
        {
            if(o is IEnumerable)
            {
                return o.As<IEnumerable>();
            }else if(o is Form)
            {
                return o.As<Form>().Rows;
            }
            throw new RuntimeException(Location, "The first argument must be a list, not a {0}", o.GetType().Name);
        }
    }
}
