/*
 * Three error modes, Warn, Fatal and Error, numbered 0 to 2 by default.
 */
namespace Bratalin.Validator.Execution
{
    public enum ErrorModeEnum
    {
        Warn,

        Fatal,

        Error
    }
}
