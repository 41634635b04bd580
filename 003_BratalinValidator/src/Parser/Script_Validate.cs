/*
 * Recognizes and builds a `validate` line of the form `validate $var is type mode helpurl
 * message`. It records the variable name, the type word, the error mode and two value lines for
 * the help URL and the message. The line is allowed only at top level or directly inside a loop,
 * if or else scope, judged by the top of the shared scope stack. It does not push anything onto
 * that stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Bratalin.Validator.Execution;

namespace Bratalin.Validator.Parser
{
	/// <summary>
	/// Validate script line.
	/// </summary>
	internal class Script_Validate : ScriptLine
	{
		/// <summary>Gets or sets the name of the variable.</summary>
		/// <value>The name of the variable.</value>
		public string VariableName { get; set; }

		/// <summary>Gets or sets the type.</summary>
		/// <value>The type.</value>
		public string Type { get; set; }

		/// <summary>Gets or sets the error mode.</summary>
		/// <value>The error mode.</value>
		public ErrorModeEnum ErrorMode { get; set; }

		/// <summary>Gets or sets the help URL.</summary>
		/// <value>The help URL.</value>
		public ScriptLine HelpUrl { get; set; }

		/// <summary>Gets or sets the message.</summary>
		/// <value>The message.</value>
		public ScriptLine Message { get; set; }

		/// <inheritdoc/>
		public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
		{
			//only match at the top level, or within loops, ifs and elses.
			if (scopeStack.Count > 0 && scopeStack.Peek().Not<Script_LoopStart>() && scopeStack.Peek().Not<Script_IfStart>() && scopeStack.Peek().Not<Script_Else>())
				return false;

			// Whitespace is filtered before the walker is built, so StartCount counts only
			// meaningful tokens. Seven covers validate, variable, is, type and mode, plus at least
			// one token each for the help URL and the message.
			TokenWalker tokenWalker = new TokenWalker(tokens.Where(x => x.Not<WhitespaceToken>()));

			if (tokenWalker.StartCount < 7)
				return false;

			WordToken cmdToken = tokenWalker.Take<WordToken>();
			if (cmdToken == null || cmdToken.Token != "validate")
				return false;

			VariableToken varToken = tokenWalker.Take<VariableToken>();
			if (varToken == null)
				return false;

			WordToken isToken = tokenWalker.Take<WordToken>();
			if (isToken == null || isToken.Token != "is")
				return false;

			WordToken typeToken = tokenWalker.Take<WordToken>();
			if (typeToken == null)
				return false;

			WordToken errorModeToken = tokenWalker.Take<WordToken>();
			if (errorModeToken == null)
				return false;

			return true;
		}

		/// <inheritdoc/>
		public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
		{
			Script_Validate script = new Script_Validate();

			TokenWalker tokenWalker = new TokenWalker(tokens).IgnoreAll<WhitespaceToken>();

			// Skips the `validate` keyword that IsMatch confirmed.
			tokenWalker.Skip<WordToken>();
			VariableToken varToken = tokenWalker.Take<VariableToken>();
			script.VariableName = varToken.Token;
			tokenWalker.Take<WordToken>();
			WordToken typeToken = tokenWalker.Take<WordToken>();
			script.Type = typeToken.Token;
			WordToken errorMode = tokenWalker.Take<WordToken>();

			// Only `warn`, `fatal` and `error` are accepted as modes. Any other word raises a
			// ParserException.
			if (errorMode.Token == "warn")
				script.ErrorMode = ErrorModeEnum.Warn;
			else if (errorMode.Token == "fatal")
				script.ErrorMode = ErrorModeEnum.Fatal;
			else if (errorMode.Token == "error")
				script.ErrorMode = ErrorModeEnum.Error;
			else
				throw new ParserException(tokens.Location, "`{0}` isn't a valid error mode", errorMode);

			// The help URL and then the message are each built from the next tokens as a variable,
			// function call or constant. A null result means the required part is absent.
			script.HelpUrl = ScriptLine.ConstructFromWalker(tokenWalker, scopeStack, tokens.Location, typeof(Script_Variable), typeof(Script_FunctionCall), typeof(Script_ConstantValue));
			if (script.HelpUrl == null)
				throw new ParserException(tokens.Location, "Requires a help url");

			script.Message = ScriptLine.ConstructFromWalker(tokenWalker, scopeStack, tokens.Location, typeof(Script_Variable), typeof(Script_FunctionCall), typeof(Script_ConstantValue));
			if (script.Message == null)
				throw new ParserException(tokens.Location, "Requires a message");

			// Tokens left after the message are an error, for example a third value.
			if (tokenWalker.Peek() != null)
				throw new ParserException(tokens.Location, "Trailing `{0}` is invalid here", new TokenLine(tokenWalker.TakeRest(), tokens.Location));

			return script;
		}
	}
}
