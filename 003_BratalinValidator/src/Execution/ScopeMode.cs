/*
 * Two scope modes, Compiler and Execution, numbered 0 and 1 by default.
 */
namespace Bratalin.Validator.Execution
{
    public enum ScopeMode
    {

        Compiler,
        Execution

    }
}
