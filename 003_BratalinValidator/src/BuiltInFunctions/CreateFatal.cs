/*
 * Implements create-fatal, which records a fatal validation error and lets the script carry on
 * rather than throwing. Both arguments must be strings: a help link and the message. The record is
 * appended to the execution's Errors list with this call's location and ErrorModeEnum.Fatal. The
 * function returns null.
 */
using System;
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    class CreateFatal : FunctionCallBase
    {
        private const string _name = "create-fatal";

        static readonly FunctionSignature[] _signatures
        = {
              new FunctionSignature(
                          param:new []
                          {
                              new ParameterInfo("help-url","Url for help"),
                              new ParameterInfo("error-message","Fatal message to display")
                          },
                          returnType:"",
                          description:"Throws a fatal error. A validation will not succeed if this happens.")
          };
        public override FunctionSignature[] Signatures => _signatures;

        public CreateFatal(ScriptLocation location) : base(location)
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

            var helpUrl = args[0].ToString();
            var message = args[1].ToString();

            // Unlike create-error, no SourceFormFields are passed, only the location, link,
            // message and the Fatal mode.
            scope.AsExecution().Errors.Add(new ValidationError(Location, helpUrl, message, ErrorModeEnum.Fatal));

            return null;
        }
    }
}
