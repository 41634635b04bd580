/*
 * Two identifier kinds, SSN and EIN, numbered 0 and 1 by default.
 */
namespace Bratalin.Validator.Execution
{
    public enum TinType
    {
        SSN,
        EIN
    }
}
