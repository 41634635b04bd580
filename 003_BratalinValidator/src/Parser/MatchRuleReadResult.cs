namespace Bratalin.Validator.Parser
{
    /// <summary>
    /// Three-way outcome while a rule consumes tokens.
    /// </summary>
    public enum MatchRuleReadResult
    {
        Continue, // Not enough to decide

        NoMatch, // The input is not this rule.

        Match // The input matched this rule.
    }
}
