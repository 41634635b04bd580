/*
 * Describes one way to call a built-in function: its parameters, the name of its return type and a
 * description.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    class FunctionSignature
    {
        public ParameterInfo[] Parameters { get; private set; }

        public string ReturnType { get; set; }

        public string Description { get; set; }

        public FunctionSignature(IEnumerable<ParameterInfo> param,
                                string returnType, string description)
        {
            // The sequence is copied into an array once; a null sequence makes ToArray throw
            // ArgumentNullException.
            Parameters = param.ToArray();
            ReturnType = returnType;
            Description = description;
        }
    }
}
