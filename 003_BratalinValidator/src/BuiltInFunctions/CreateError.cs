/*
 * Implements create-error, which records a validation error and lets the script carry on rather
 * than throwing. Both arguments must be strings: a help link and the message. The record is
 * appended to the execution's Errors list with this call's location, ErrorModeEnum.Error and the
 * scope's SourceFormFields. The function returns null.
 */
using System;
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    class CreateError : FunctionCallBase
    {
        private const string _name = "create-error";

        static readonly FunctionSignature[] _signatures
        = {
              new FunctionSignature(
                          param:new []
                          {
                              new ParameterInfo("help-url","Url for help"),
                              new ParameterInfo("error-message","Error message to display")
                          },
                          returnType:"",
                          description:"Throws a editble error. A validation will not succeed if this happens.")
          };
        public override FunctionSignature[] Signatures => _signatures;

        public CreateError(ScriptLocation location) : base(location)
        {
        }

        public override string Name => _name;

        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            // The count is checked before the types, so a call with one argument reports the count
            // even if that argument is not a string.
            if (args.Length != 2)
            {
                throw new RuntimeException(Location, "{0} requires 2 arguments `help-url` `error-message`", _name);
            }

            if (args[0].Not<string>())
            {
                throw new RuntimeException(Location, "`{0}` is unexpected here", args[0]);
            }

            if (args[1].Not<string>())
            {
                throw new RuntimeException(Location, "`{0}` is unexpected here", args[1]);
            }

            // ToString runs only after both Not<string> checks have passed, so these are the
            // argument strings themselves.
            var helpUrl = args[0].ToString();
            var message = args[1].ToString();

            // This is the only one of the three create functions that passes
            // scope.SourceFormFields along with the error.
            scope.AsExecution().Errors.Add(new ValidationError(Location, helpUrl, message, ErrorModeEnum.Error, scope.SourceFormFields));

            return null;
        }
    }
}
