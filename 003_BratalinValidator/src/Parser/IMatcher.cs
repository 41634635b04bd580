/*
 * Contract for reading a sequence of ParserObject values from a TokenWalker with the help of a
 * Parser.
 */
namespace Bratalin.Validator.Parser
{
    #region Using Directives

    using System.Collections.Generic;
    #endregion

    internal interface IMatcher
    {
        #region Public Methods and Operators

        IEnumerable<ParserObject> Read(Parser parser, TokenWalker tokens);

        #endregion
    }
}
