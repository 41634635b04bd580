namespace Bratalin.Validator.OutputProviders
{
    /// <summary>
    /// Where a script's printed lines go (print, print-obj, list-forms, list-types and the
    /// supplementary validators).
    /// </summary>
    public abstract class OutputBase
    {
        public abstract void WriteLine(object value);
    }
}
