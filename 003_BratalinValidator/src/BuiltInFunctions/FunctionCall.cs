/*
 * Binds a named call in a script to a built-in function and runs it. A static registry, built by
 * reflection, maps each function's Name to a sample instance. The constructor looks the name up at
 * compile time, creates a fresh instance of that type carrying the call's location, and rejects
 * unknown or obsolete functions. At run time Execute resolves each stored parameter, evaluating
 * variables and nested calls, and passes both the resolved and the raw parameters to the function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bratalin.Validator.Compiler;
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    sealed class FunctionCall : ExecutionAction
    {
        /// <summary>
        /// Every non-abstract subclass of FunctionCallBase in the Validator assembly is created
        /// once with ScriptLocation("", -1), so each one needs a constructor taking a single
        /// ScriptLocation. Two classes with the same Name make ToDictionary throw while this type
        /// initializes.
        /// </summary>
        public static readonly Dictionary<string, FunctionCallBase> BuiltInFunctionCalls =
                    Assembly.GetAssembly(typeof(Validator))
                     .GetModules()
                     .SelectMany(x => x.GetTypes())
                     .Where(x => x.IsSubclassOf(typeof(FunctionCallBase)))
                     .Where(x => x.IsAbstract == false)
                     .Select(x => Activator.CreateInstance(x, new ScriptLocation("", -1)))
                     .Cast<FunctionCallBase>()
                     .ToDictionary(x => x.Name, y => y);

        public string Name { get; private set; }
        public object[] Parameters { get; private set; }
        public FunctionCallBase Function { get; private set; }
        
        public static bool TryCreateFunction(string name, ScriptLocation location, out FunctionCallBase function)
        {
            // The registered instance only supplies the type. A new instance is built so that its
            // Location points at this call.
            if(BuiltInFunctionCalls.TryGetValue(name, out var functionRetVal))
            {
                var type = functionRetVal.GetType();
                function = Activator.CreateInstance(type, location) as FunctionCallBase;
                return true;
            }
            function = null;
            return false;
        }

        public FunctionCall(ScriptLocation location, string name, IEnumerable<object> args) : base(location)
        {
            Name = name;
            // A null argument list becomes an empty array, so ToString and Execute can use
            // Parameters without a null check.
            Parameters = args == null ? new object[] { }
                                        : args.ToArray();
            if(!TryCreateFunction(name, location, out var function))
            {
                throw new CompilerException(Location, "Function " + Name + " doesn't exist.");
            }
            if(function.IsObsolete)
            {
                throw new CompilerException(location, "Function " + name + " is Obsolete. " + function.ObsoleteMessage);
            }
            Function = function;
        }
        
        public override string ToString()
        {
            return Name + "(" + string.Join(",", Parameters.Select(x => (x ?? "").ToString()).ToArray()) + ")";
        }

        public override object Execute(Scope scope)
        {
            // Parameters are resolved left to right into a new array, so a function that writes
            // into args leaves Parameters unchanged.
            var args = Parameters.Select(x => Resolve(Location, scope, x)).ToArray();
            return Function.Execute(scope, args, Parameters);
        }

        /// <summary>
        /// Recursion continues until the value is neither a Variable nor a FunctionCall. A variable
        /// that holds a call or another variable therefore yields its final value.
        /// </summary>
        internal static object Resolve(ScriptLocation location, Scope s, object o)
        {
            if (o is Variable)
            {
                var v = (o as Variable);
                if(!v.Exists(s))
                {
                    throw new RuntimeException(location, "Variable `${0}` doesn't exist", (o as Variable).Name);
                }
                return Resolve(location, s, v.Get(s));
            }
            else if (o is FunctionCall) return Resolve(location, s, ((FunctionCall)o).Execute(s));

            return o;
        }
    }
}
