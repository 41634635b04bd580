/*
 * Validates a variable by running stored actions against a scope and reports the first
 * ValidationException.
 */
namespace Bratalin.Validator.BuiltInFunctions.TypeDefinitions
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Execution;

    using Parser;

    #endregion

    [Serializable]
    internal class TypeDefinition : TypeDefinitionBase
    {
        #region Public Properties

        public ExecutionAction[] ExecutionStack { get; set; }

        #endregion

        #region Constructors and Destructors

        public TypeDefinition(ScriptLocation location, string name, IEnumerable<ExecutionAction> actions) : base(location, name)
        {
            ExecutionStack = actions.ToArray();
        }

        #endregion

        #region Public Methods and Operators

        public override IEnumerable<ValidationException> Validate(Scope scope, Variable against)
        {
            // Stack<T> pushes the array in order, so actions pop last-first: an ExecutionStack of
            // A, B, C runs C, then B, then A.
            var exeStack = new Stack<ExecutionAction>(ExecutionStack);
            // Validate is an iterator, so VALUE is set and the actions run only when the caller
            // enumerates the result.
            scope.SetVariableValue("VALUE", against);

            ValidationException ex = null;
            while (exeStack.Count > 0)
            {
                try
                {
                    var action = exeStack.Pop();
                    action.Execute(scope);
                }
                catch (ValidationException e)
                {
                    ex = e;
                }

                if (ex == null)
                    continue;

                // The first failure is yielded and ends the loop; other exception types propagate,
                // and success yields nothing.
                yield return ex;
                break;
            }
        }

        #endregion
    }
}
