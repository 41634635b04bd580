/*
 * Turns one script line, or one piece of a line, into a node. Each class pairs an IsMatch test
 * with a Construct that builds the node, and both work on the line's tokens with whitespace
 * removed. ScriptLine's static helpers try the classes in the fixed order of LineTypes. Expression
 * kinds (variables, constants, calls, assignments) build their inner parts by asking those helpers
 * for a restricted set of kinds, which is how an argument can itself be a call in parentheses.
 * Loop start and end loop share the scope stack: the start pushes itself, and the end pops it only
 * when it is the innermost entry. Any malformed line is thrown as a ParserException that carries
 * the line's location.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bratalin.Validator.BuiltInFunctions.Modifiers;

namespace Bratalin.Validator.Parser
{
    /// <summary>
    /// A variable: <c>$name</c>, or <c>($name modifier …)</c> whose modifiers apply left to right.
    /// A name starting with <c>F_</c> is a form variable.
    /// </summary>
    internal class Script_Variable : ScriptLine
    {
        public string VariableName { get; set; }

        public bool IsFormVariable { get; set; }

        /// <summary>
        /// One modifier per word, in the order the words appear. The list is empty for a plain
        /// `$name`.
        /// </summary>
        public IEnumerable<ModifierBase> Mods { get; set; }

        public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            // Either a lone variable token, or "(", a variable, only words, then ")". For `( $x
            // upper )` the four parts give Skip(2).Take(1) = [upper]. For `( $x )` the middle is
            // empty, so All is true and a parenthesised variable without modifiers also matches.
            var parts = Parts(tokens);
            if (parts.Length == 1)
                return parts[0] is VariableToken;

            return parts.Length > 2 && IsParenthesis(parts[0], "(") && parts[1] is VariableToken && IsParenthesis(parts.Last(), ")")
                   && parts.Skip(2).Take(parts.Length - 3).All(x => x is WordToken);
        }

        public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            var parts = Parts(tokens);
            var name = parts.OfType<VariableToken>().First().Token;
            var mods = new List<ModifierBase>();
            foreach (var word in parts.OfType<WordToken>())
            {
                // An unknown word makes Get return null, and the line then fails when it is
                // parsed, not when it runs.
                var mod = ModifierBase.Get(tokens.Location, word.Token);
                if (mod == null)
                    throw new ParserException(tokens.Location, "`{0}` isn't a modifier", word.Token);
                mods.Add(mod);
            }

            // The F_ test ignores any leading `$` on the token.
            return new Script_Variable { VariableName = name, IsFormVariable = name.TrimStart('$').StartsWith("F_"), Mods = mods };
        }
    }

    /// <summary>
    /// A constant: a string in double quotes, or a number (a decimal).
    /// </summary>
    internal class Script_ConstantValue : ScriptLine
    {
        public object Value { get; set; }

        public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            var parts = Parts(tokens);
            return parts.Length == 1 && (parts[0] is StringToken || parts[0] is NumberToken);
        }

        public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            var token = Parts(tokens)[0];
            // Numbers are read with the invariant culture, so `1.5` means the same on every
            // machine; strings keep the token text.
            return new Script_ConstantValue { Value = token is NumberToken ? decimal.Parse(token.Token, CultureInfo.InvariantCulture) : (object)token.Token };
        }
    }

    /// <summary>
    /// A call: <c>name argument …</c>, the arguments separated by spaces. An argument is a
    /// constant, a variable, a bare name (a call without arguments) or a call in parentheses,
    /// <c>(name argument …)</c>.
    /// </summary>
    internal class Script_FunctionCall : ScriptLine
    {
        public string FunctionName { get; set; }

        public IEnumerable<ScriptLine> Params { get; set; }

        public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            // A call wrapped whole in one pair of parentheses is judged by its inside. The parts
            // after the name may only be strings, numbers, variables, words or parentheses, so an
            // operator rejects the line. A ")" with no open "(" rejects at once, and a group left
            // open ends with depth above 0 and is rejected too. For `sum $a (len $b)` the depth
            // goes 0, 1, 0 and the line matches. An empty line fails the Length check.
            var parts = Inner(Parts(tokens));
            var depth = 0;
            foreach (var part in parts.Skip(1))
            {
                if (part is ParenthasisToken)
                    depth += part.Token == "(" ? 1 : -1;
                else if (part.Not<StringToken>() && part.Not<NumberToken>() && part.Not<VariableToken>() && part.Not<WordToken>())
                    return false;
                if (depth < 0)
                    return false;
            }
            return parts.Length > 0 && parts[0] is WordToken && depth == 0;
        }

        public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            var parts = Inner(Parts(tokens));
            // Each argument is one token or a whole parenthesised group, taken by TakeElement.
            var walker = new TokenWalker(parts.Skip(1));
            var args = new List<ScriptLine>();
            for (var element = TakeElement(walker, tokens.Location); element != null; element = TakeElement(walker, tokens.Location))
            {
                // The order of the given types doesn't matter, because Kinds keeps LineTypes'
                // order. `(len $b)` fails Script_Variable, since its second part is a word, and is
                // then built as a call. A bare word matches Script_FunctionCall as a call without
                // arguments.
                var arg = FromTokenLine(element, scopeStack, typeof(Script_Variable), typeof(Script_FunctionCall), typeof(Script_ConstantValue));
                if (arg == null)
                    throw new ParserException(tokens.Location, "`{0}` isn't valid as an argument", Text(element));
                args.Add(arg);
            }

            // parts has already been through Inner, so `(name arg)` still yields `name`.
            return new Script_FunctionCall { FunctionName = parts[0].Token, Params = args };
        }

        /// <summary>
        /// The tokens inside the parentheses when one pair encloses them all.
        /// </summary>
        static TokenBase[] Inner(TokenBase[] parts)
        {
            if (parts.Length < 2 || !IsParenthesis(parts[0], "(") || !IsParenthesis(parts.Last(), ")"))
                return parts;

            // The depth is checked on every token except the last. If it falls to 0 earlier, the
            // first "(" closed before the end, as in `(a) (b)`, and the tokens are returned
            // unchanged. For `(a (b))` the depth never reaches 0 before the last token, so `a ( b
            // )` is returned. `( )` gives an empty array.
            var depth = 0;
            for (var i = 0; i < parts.Length - 1; i++)
            {
                if (parts[i] is ParenthasisToken)
                    depth += parts[i].Token == "(" ? 1 : -1;
                if (depth == 0)
                    return parts;
            }
            return parts.Skip(1).Take(parts.Length - 2).ToArray();
        }
    }

    /// <summary>
    /// An assignment: <c>$name = value</c>, the value a constant, a variable, a call or arithmetic.
    /// </summary>
    internal class Script_VariableAsignment : ScriptLine
    {
        public string VariableName { get; set; }

        public ScriptLine Value { get; set; }

        public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            var parts = Parts(tokens);
            return parts.Length > 1 && parts[0] is VariableToken && parts[1] is OperatorToken && parts[1].Token == "=";
        }

        public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            var parts = Parts(tokens);
            // The value is every part after the `=`.
            var valueTokens = new TokenLine(parts.Skip(2), tokens.Location);
            // The value is read as arithmetic, a variable, a constant or a call, tried in
            // LineTypes' order. If none of these kinds matches, the line is a parse error instead
            // of a null value.
            var value = FromTokenLine(valueTokens, scopeStack, typeof(Script_Equation), typeof(Script_Variable), typeof(Script_ConstantValue), typeof(Script_FunctionCall));
            if (value == null)
                throw new ParserException(tokens.Location, "Can't figure out `{0}`", Text(valueTokens));

            return new Script_VariableAsignment { VariableName = parts[0].Token, Value = value };
        }
    }

    /// <summary>
    /// <c>loop source … as $item</c>: runs the lines up to <c>end loop</c> for each item of each
    /// source, a variable (a form's rows, a list, a string's characters) or a range
    /// <c>from to to</c>.
    /// </summary>
    internal class Script_LoopStart : ScriptLine
    {
        public ScriptLine[] Array { get; set; }

        public string AsVariableName { get; set; }

        public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            var parts = Parts(tokens);
            return parts.Length > 0 && IsWord(parts[0], "loop");
        }

        public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            var walker = new TokenWalker(Parts(tokens).Skip(1));
            var sources = new List<ScriptLine>();
            // Sources are read until `as` or the end of the line, so `loop $a $b as $x` has two
            // sources.
            while (walker.Peek() != null && !IsWord(walker.Peek(), "as"))
            {
                // A source that starts with a number takes exactly three tokens, as in `1 to 10`,
                // and must parse as a range. Missing tokens at the end of the line come back null
                // and are dropped. Any other source is one element read as a variable.
                var source = walker.Peek() is NumberToken
                    ? FromTokenLine(new TokenLine(walker.TakeCount(3).Where(x => x != null).ToArray(), tokens.Location), scopeStack, typeof(Script_Range))
                    : ConstructFromWalker(walker, scopeStack, tokens.Location, typeof(Script_Variable));
                if (source == null)
                    break;
                sources.Add(source);
            }

            // Consumes the token after the sources, which in a valid line is `as`.
            walker.TakeAny();
            var item = walker.TakeAny() as VariableToken;
            // A valid line needs at least one source, then a variable after `as`, and nothing
            // after that variable.
            if (sources.Count == 0 || item == null || walker.Peek() != null)
                throw new ParserException(tokens.Location, "`{0}` isn't valid, use `loop $list as $item` or `loop 1 to 10 as $item`", Text(tokens));

            var start = new Script_LoopStart { Array = sources.ToArray(), AsVariableName = item.Token };
            // The start is pushed only after the line has been checked, so a rejected loop leaves
            // the stack as it was.
            scopeStack.Push(start);
            return start;
        }
    }

    /// <summary>
    /// <c>end loop</c>.
    /// </summary>
    internal class Script_LoopEnd : ScriptLine
    {
        public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            var parts = Parts(tokens);
            return parts.Length > 1 && IsWord(parts[0], "end") && IsWord(parts[1], "loop");
        }

        public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            // Extra tokens are reported before nesting is checked.
            if (Parts(tokens).Length > 2)
                throw new ParserException(tokens.Location, "Can't have anything after `end loop`.");
            // The innermost open scope must be a loop. An empty stack means there is no loop to
            // end.
            if (scopeStack.Count == 0 || scopeStack.Peek().Not<Script_LoopStart>())
                throw new ParserException(tokens.Location, "Can't have end loop without matching loop.");

            scopeStack.Pop();
            return new Script_LoopEnd();
        }
    }

    /// <summary>
    /// <c>continue</c> or <c>break</c> inside a loop.
    /// </summary>
    internal class Script_LoopFlowControl : ScriptLine
    {
        public enum ControlType
        {
            Continue,
            Break
        }

        public ControlType Mode { get; set; }

        public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            var parts = Parts(tokens);
            // Only the bare word matches. `break x` falls through to the later kinds and can end
            // up matching as a call.
            return parts.Length == 1 && (IsWord(parts[0], "continue") || IsWord(parts[0], "break"));
        }

        public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            // IsMatch allows only the two words, so anything that isn't `break` is `continue`.
            return new Script_LoopFlowControl { Mode = IsWord(Parts(tokens)[0], "break") ? ControlType.Break : ControlType.Continue };
        }
    }

    /// <summary>
    /// <c>define type-name</c>: the lines up to <c>end define</c> check <c>$VALUE</c> when a
    /// validate names the type; <c>fail</c> rejects it.
    /// </summary>
    internal class Script_DefineStart : ScriptLine
    {
        public string TypeName { get; set; }

        public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            var parts = Parts(tokens);
            return parts.Length > 0 && IsWord(parts[0], "define");
        }

        public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            var parts = Parts(tokens);
            // Exactly one word must follow, so a bare `define`, or a quoted name, is rejected.
            if (parts.Length != 2 || parts[1].Not<WordToken>())
                throw new ParserException(tokens.Location, "`{0}` isn't valid, use `define type-name`", Text(tokens));

            return new Script_DefineStart { TypeName = parts[1].Token };
        }
    }

    /// <summary>
    /// <c>end define</c>.
    /// </summary>
    internal class Script_DefineEnd : ScriptLine
    {
        public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            var parts = Parts(tokens);
            return parts.Length > 1 && IsWord(parts[0], "end") && IsWord(parts[1], "define");
        }

        public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            if (Parts(tokens).Length > 2)
                throw new ParserException(tokens.Location, "Can't have anything after `end define`.");
            return new Script_DefineEnd();
        }
    }

    /// <summary>
    /// <c>fail</c>: inside a define, rejects the value being validated.
    /// </summary>
    internal class Script_FailDefine : ScriptLine
    {
        public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            var parts = Parts(tokens);
            // Like `break`, only a bare `fail` matches; `fail x` is left to the later kinds.
            return parts.Length == 1 && IsWord(parts[0], "fail");
        }

        public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            return new Script_FailDefine();
        }
    }

    /// <summary>
    /// <c>end script</c>: stops the run.
    /// </summary>
    internal class Script_EndScript : ScriptLine
    {
        public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            var parts = Parts(tokens);
            // Matches on the first two words so that Construct can reject anything that follows
            // them.
            return parts.Length > 1 && IsWord(parts[0], "end") && IsWord(parts[1], "script");
        }

        public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            if (Parts(tokens).Length > 2)
                throw new ParserException(tokens.Location, "Can't have anything after `end script`.");
            return new Script_EndScript();
        }
    }

    /// <summary>
    /// <c>@include "script-name"</c>: the named script's lines are compiled in place of this one.
    /// </summary>
    internal class Include_PreprocessorScriptLine : ScriptLine
    {
        public string ScriptName { get; set; }

        public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            var parts = Parts(tokens);
            // The line must start with `@` followed by the word `include`.
            return parts.Length > 1 && parts[0] is AtSymbolToken && IsWord(parts[1], "include");
        }

        public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
        {
            var parts = Parts(tokens);
            // The name must be the third and last part, written as a string or a bare word. A
            // string token holds its text without quotes, so ScriptName is the bare name either
            // way.
            if (parts.Length != 3 || (parts[2].Not<StringToken>() && parts[2].Not<WordToken>()))
                throw new ParserException(tokens.Location, "`{0}` isn't valid, use `@include \"script-name\"`", Text(tokens));

            return new Include_PreprocessorScriptLine { ScriptName = parts[2].Token };
        }
    }
}
