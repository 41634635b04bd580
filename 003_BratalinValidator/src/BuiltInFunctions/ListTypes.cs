/*
 * Implements the script function that writes the Name of each type definition in scope.Types to
 * scope.Out, one per line, and returns null.
 */
using System;
using Bratalin.Validator.BuiltInFunctions.TypeDefinitions;
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    class ListTypes : FunctionCallBase
    {
        /// <summary>
        /// The signature list is built once in the static constructor and shared by every instance.
        /// </summary>
        private static readonly FunctionSignature[] _signatures;

        public override FunctionSignature[] Signatures
        {
            get { return _signatures; }
        }

        static ListTypes()
        {
            _signatures = new FunctionSignature[] {
                new FunctionSignature(new ParameterInfo[0], "Number", "Prints a list of define types built in and created during runtime(Not needed for runtime scripts)")
            };
        }

        public ListTypes(ScriptLocation location) : base(location) { }

        private const string Funcname = "list-types";

        public override string Name
        {
            get { return Funcname; }
        }

        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            // Arguments are ignored, and an empty type list writes nothing at all, not even a
            // heading.
            foreach (var td in scope.Types)
            {
                scope.Out.WriteLine(td.Name);
            }
            return null;
        }
    }
}
