/*
 * Base class for every built-in function: each subclass supplies its Name, Signatures and Execute.
 * The constructor sets IsObsolete and ObsoleteMessage from an ObsoleteAttribute declared directly
 * on the concrete class. FunctionCall uses these to reject the function when a script is compiled.
 */
using System;
using System.Linq;
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    abstract class FunctionCallBase
    {
        protected FunctionCallBase(ScriptLocation location)
        {
            Location = location;

            var obsolete = GetType().GetCustomAttributes(false)
                                    .OfType<ObsoleteAttribute>()
                                    .FirstOrDefault();
            if(obsolete != null)
            {
                IsObsolete = true;
                ObsoleteMessage = obsolete.Message;
            }
        }

        public ScriptLocation Location { get; set; }

        public abstract FunctionSignature[] Signatures { get; }

        public bool IsObsolete { get; private set; }
        public string ObsoleteMessage { get; private set; }
        public abstract string Name { get; }

        /// <summary>
        /// args holds the resolved values and rawArgs the unevaluated parameters, in the same
        /// order.
        /// </summary>
        public abstract object Execute(Scope scope, object[] args, object[] rawArgs);
    }
}
