namespace Bratalin.Validator
{
    /// <summary>
    /// Marks the validator's assembly: the built-in functions and modifiers are found by scanning
    /// the assembly that holds this type.
    /// </summary>
    public static class Validator
    {
    }
}
