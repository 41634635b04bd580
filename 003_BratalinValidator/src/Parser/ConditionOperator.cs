/*
 * Comparison operators a script condition can use; the trailing comments give the symbols for the
 * two regex forms.
 */
namespace Bratalin.Validator.Parser
{
    internal enum ConditionOperator
    {
        Equals,

        NotEquals,

        LessThan,

        LessThanOrEqual,

        GreaterThan,

        GreaterThanOrEqual,

        Like,

        NotLike,

        RegexEquals, // =~

        RegexNotEquals, // !~
        ListEqualAny,
        ListNotEqualAny
    }
}
