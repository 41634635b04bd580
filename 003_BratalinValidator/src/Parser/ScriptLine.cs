using System;
using System.Collections.Generic;
using System.Linq;

namespace Bratalin.Validator.Parser
{
    /// <summary>
    /// One parsed script line, or one part of a line (a condition, an argument, a value). Each
    /// kind tells with IsMatch whether tokens are of its kind and builds itself with Construct;
    /// the static methods try the kinds in order and give what they build its location and text.
    /// </summary>
    internal abstract class ScriptLine
    {
        /// <summary>
        /// Tried in this order: keyword lines first, the function call (any line starting with a
        /// word) last.
        /// </summary>
        static readonly ScriptLine[] LineTypes =
            {
                new Script_IfStart(),
                new Script_Else(),
                new Script_IfEnd(),
                new Script_LoopStart(),
                new Script_LoopEnd(),
                new Script_LoopFlowControl(),
                new Script_DefineStart(),
                new Script_DefineEnd(),
                new Script_FailDefine(),
                new Script_EndScript(),
                new Include_PreprocessorScriptLine(),
                new Script_Validate(),
                new Script_VariableAsignment(),
                new Script_Condition(),
                new Script_Range(),
                new Script_Equation(),
                new Script_Variable(),
                new Script_ConstantValue(),
                new Script_FunctionCall(),
            };

        string _text;

        public ScriptLocation Location { get; set; }

        public abstract bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack);

        public abstract ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack);

        /// <summary>
        /// The line of the first kind that matches, or null when none does.
        /// </summary>
        public static ScriptLine FromTokenLine(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            return Build(tokens, scopeStack, LineTypes);
        }

        /// <summary>
        /// The line of the first of the allowed kinds that matches, or null.
        /// </summary>
        internal static ScriptLine FromTokenLine(TokenLine tokens, Stack<ScriptLine> scopeStack, params Type[] allowed)
        {
            return Build(tokens, scopeStack, Kinds(allowed));
        }

        public static ScriptLine FromToken(TokenBase token, Stack<ScriptLine> scopeStack, ScriptLocation location)
        {
            return FromTokenLine(new TokenLine(new[] { token }, location), scopeStack);
        }

        /// <summary>
        /// Reads the next element (one token, or a parenthesised group) as one of the allowed
        /// kinds. On no match it returns null and leaves the walker where it was.
        /// </summary>
        internal static ScriptLine MatchFromWalker(TokenWalker walker, Stack<ScriptLine> scopeStack, ScriptLocation location, params Type[] allowed)
        {
            var start = walker.Position;
            var line = ConstructFromWalker(walker, scopeStack, location, allowed);
            if (line == null)
                walker.Position = start;
            return line;
        }

        /// <summary>
        /// Reads the next element (one token, or a parenthesised group) as one of the allowed
        /// kinds; null at the end or when no kind matches. The element is consumed either way.
        /// </summary>
        internal static ScriptLine ConstructFromWalker(TokenWalker walker, Stack<ScriptLine> scopeStack, ScriptLocation location, params Type[] allowed)
        {
            var element = TakeElement(walker, location);
            return element == null ? null : Build(element, scopeStack, Kinds(allowed));
        }

        /// <summary>
        /// The next token, or a whole "(" … ")" group; null at the end.
        /// </summary>
        protected static TokenLine TakeElement(TokenWalker walker, ScriptLocation location)
        {
            var first = walker.TakeAny();
            if (first == null)
                return null;

            var tokens = new List<TokenBase> { first };
            var depth = IsParenthesis(first, "(") ? 1 : 0;
            while (depth > 0)
            {
                var next = walker.TakeAny();
                if (next == null)
                    break;
                tokens.Add(next);
                if (next is ParenthasisToken)
                    depth += next.Token == "(" ? 1 : -1;
            }
            return new TokenLine(tokens, location);
        }

        /// <summary>The tokens of a line without its whitespace.</summary>
        protected static TokenBase[] Parts(IEnumerable<TokenBase> tokens)
        {
            return tokens.Where(x => x.Not<WhitespaceToken>()).ToArray();
        }

        protected static bool IsWord(TokenBase token, string word)
        {
            return token is WordToken && token.Token == word;
        }

        protected static bool IsParenthesis(TokenBase token, string parenthesis)
        {
            return token is ParenthasisToken && token.Token == parenthesis;
        }

        public override string ToString()
        {
            return _text;
        }

        static IEnumerable<ScriptLine> Kinds(Type[] allowed)
        {
            return LineTypes.Where(x => allowed.Contains(x.GetType()));
        }

        static ScriptLine Build(TokenLine tokens, Stack<ScriptLine> scopeStack, IEnumerable<ScriptLine> kinds)
        {
            var kind = kinds.FirstOrDefault(x => x.IsMatch(tokens, scopeStack));
            if (kind == null)
                return null;

            var line = kind.Construct(tokens, scopeStack);
            line.Location = tokens.Location;
            line._text = Text(tokens);
            return line;
        }

        /// <summary>
        /// The source text of tokens for messages, strings quoted again.
        /// </summary>
        protected static string Text(IEnumerable<TokenBase> tokens)
        {
            return string.Join(" ", Parts(tokens).Select(x => x is StringToken ? "\"" + x.Token + "\"" : x.Token).ToArray())
                         .Replace("( ", "(").Replace(" )", ")");
        }
    }
}
