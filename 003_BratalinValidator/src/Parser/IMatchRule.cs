namespace Bratalin.Validator.Parser
{
    internal interface IMatchRule
    {
        #region Public Properties

        /// <summary>
        /// When true, a failed Read fails the enclosing match.
        /// </summary>
        bool Required { get; }

        #endregion

        #region Public Methods and Operators

        /// <returns>
        /// True if read and valid, otherwise false.
        /// </returns>
        bool Read<TParserObject>(ref TParserObject obj, TokenWalker t) where TParserObject : ParserObject
        ;

        #endregion
    }
}
