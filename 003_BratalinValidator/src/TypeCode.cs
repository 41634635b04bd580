/*
 * Value categories that TypeInfo reports; Number, which has no comment, takes 4 by default.
 */
namespace Bratalin.Validator
{
    public enum TypeCode
    {
        None, // 0
        String, // 1
        Form, // 2
        FormRow, // 3
        Number
    }
}
