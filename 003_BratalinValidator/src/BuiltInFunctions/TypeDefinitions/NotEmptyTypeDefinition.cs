/*
 * Implements the not-empty validation type, which reports one error when a variable's value is
 * null or only whitespace.
 */
using System;
using System.Collections.Generic;
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.BuiltInFunctions.TypeDefinitions
{
    [Serializable]
    class NotEmptyTypeDefinition : TypeDefinitionBase
    {
        public NotEmptyTypeDefinition(ScriptLocation location) : base(location, "not-empty") { }

        public override IEnumerable<ValidationException> Validate(Scope scope, Variable against)
        {
            var val = against.Get(scope);
            // Both branches yield the same message, naming the variable rather than its value; "
            // " fails after Trim.
            if (val == null)
                yield return new ValidationException(Location, "`{0}` should not be empty", against);
            else if (string.IsNullOrEmpty(val.ToString().Trim()))
                yield return new ValidationException(Location, "`{0}` should not be empty", against);
        }
    }
}
