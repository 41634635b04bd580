/*
 * Implements the script function that loads a named list through scope.ResourceProvider. Execute
 * requires one non-blank string argument and turns a null result into a "doesn't exist" error. Any
 * other exception from the provider is wrapped in a RuntimeException carrying the call's Location.
 */
using System;
using System.Collections.Generic;

using Bratalin.Validator.Execution;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    class LoadList : FunctionCallBase
    {
        private static readonly FunctionSignature[] _signatures;
        public override FunctionSignature[] Signatures
        {
            get { return _signatures; }
        }

        static LoadList()
        {
            _signatures = new FunctionSignature[] {
                new FunctionSignature(new [] { new ParameterInfo("name", "Name of the list to load.") }, "Item List", "Loads a val list up and returns a list of items")
            };
        }

        public LoadList(ScriptLocation location) : base(location) { }

        private const string _name = "load-list";

        public override string Name
        {
            get { return _name; }
        }

        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            if (args.Length != 1)
                throw new RuntimeException(Location, "There can only be one argument(the list name), there are {0}", args.Length);
            if (args[0].Not<string>())
                throw new RuntimeException(Location, "The first argument must be a string, not a {0}", args[0].GetType().Name);
            var listName = args[0].As<string>();
            // The ?? guard keeps Trim from running on null, so null, "" and "   " all fail with
            // the same message.
            if (string.IsNullOrEmpty((listName ?? "").Trim()))
                throw new RuntimeException(Location, "The list name must not be empty");
            try
            {
                var res = scope.ResourceProvider.LoadList(listName);
                if (res == null)
                    throw new RuntimeException(Location, "List {0} doesn't exist.", listName);
                return res;
            }
            catch (Exception ex) when (ex.Not<RuntimeException>())
            {
                throw new RuntimeException(Location, "Error loading list \n{0}", ex);
            }
        }
    }
}
