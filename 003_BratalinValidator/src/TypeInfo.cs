using System.Collections;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator
{
    /// <summary>
    /// The kind of a script value as the built-ins and modifiers see it. A string is a String, not
    /// an enumerable; decimals and ints are Numbers; null is None.
    /// </summary>
    internal class TypeInfo
    {
        public TypeCode Code { get; private set; }

        public bool IsEnumerable { get; private set; }

        public static TypeInfo Get(object value)
        {
            var info = new TypeInfo { IsEnumerable = value is IEnumerable && !(value is string) };
            if (value is string)
                info.Code = TypeCode.String;
            else if (value is Form)
                info.Code = TypeCode.Form;
            else if (value is FormRow)
                info.Code = TypeCode.FormRow;
            else if (value is decimal || value is int)
                info.Code = TypeCode.Number;
            return info;
        }
    }
}
