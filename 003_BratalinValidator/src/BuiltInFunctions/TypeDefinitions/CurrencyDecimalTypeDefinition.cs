using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.BuiltInFunctions.TypeDefinitions
{
    [Serializable]
    class CurrencyDecimalTypeDefinition : TypeDefinitionBase
    {
        public CurrencyDecimalTypeDefinition(ScriptLocation location) : base(location, "decimal-currency") { }

        /// <summary>
        /// Expects the data variable to be equal to a decimal point currency AMOUNT
        /// </summary>
        public override IEnumerable<ValidationException> Validate(Scope scope, Variable against)
        {
            var val = against.Get(scope);
            // A null value, such as an absent field, is checked as empty text and so fails.
            if (!Regex.IsMatch((val ?? "").ToString(), @"^\d+[\.]{1}\d{2,2}$"))
                yield return new ValidationException(Location, "{0} is not a valid currency", val);

        }
    }
}
