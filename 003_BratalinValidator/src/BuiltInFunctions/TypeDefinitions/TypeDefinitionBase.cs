/*
 * Base for named validation types: each subclass passes its name to the constructor and implements
 * Validate, yielding one ValidationException per failure and nothing when the value passes.
 */
using System;
using System.Collections.Generic;
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.BuiltInFunctions.TypeDefinitions
{
    [Serializable]
    internal abstract class TypeDefinitionBase
    {
        public abstract IEnumerable<ValidationException> Validate(Scope scope, Variable against);

        public string Name { get; set; }

        public ScriptLocation Location { get; set; }

        protected TypeDefinitionBase(ScriptLocation location, string name)
        {
            Name = name;
            Location = location;
        }
    }
}
