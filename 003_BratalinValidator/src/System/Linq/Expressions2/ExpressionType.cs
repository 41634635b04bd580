/*
 * Five expression node kinds, numbered 0 to 4 by default.
 */
namespace System.Linq.Expressions2
{
    internal enum ExpressionType
    {
        Constant,

        Call,

        Lambda,

        Parameter,

        MemberAccess
    }
}
