/*
 * Recognizes and builds the script lines for if, else and else if, end if, comparison conditions,
 * integer ranges and arithmetic equations. Each class pairs IsMatch, which tests the shape of a
 * token line without building anything, with Construct, which builds the node, reads tokens
 * without re-checking what IsMatch tested, and throws ParserException on bad input. If and else
 * lines push themselves on the shared scope stack and end if pops back through them, so nesting
 * rests on that stack's order. Conditions and equations parse their parts by handing token
 * sub-lines back to ScriptLine.FromTokenLine, and MathOperation evaluates the resulting tree
 * recursively.
 */
using System.Collections.Generic;
using System.Linq;

namespace Bratalin.Validator.Parser
{
	/// <summary>
	/// If start script line
	/// </summary>
	/// <seealso cref="Bratalin.Validator.Parser.ScriptLine" />
	internal class Script_IfStart : ScriptLine
	{
		/// <summary>Gets or sets the bool statement.</summary>
		/// <value>The bool statement.</value>
		public ScriptLine BoolStatement { get; set; }

		/// <inheritdoc/>
		public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
		{
			// Whitespace is skipped by the walker, so `if   $x` and `if $x` match alike.
			TokenWalker tokenWalker = new TokenWalker(tokens).IgnoreAll<WhitespaceToken>();

			// The null check makes a line whose first token is not a word no match at all.
			WordToken ifToken = tokenWalker.Take<WordToken>();
			if (ifToken == null)
				return false;

			if(ifToken.Token != "if")
				return false;

			// The token after `if` must be able to start a value: a word, variable, string, number
			// or parenthesis.
			TokenBase valueToken = tokenWalker.TakeAny();
			if (valueToken.Not<WordToken>() && valueToken.Not<VariableToken>() && valueToken.Not<StringToken>() && valueToken.Not<NumberToken>() && valueToken.Not<ParenthasisToken>())
				return false;

			return true;
		}

		/// <inheritdoc/>
		public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
		{
			Script_IfStart start = new Script_IfStart();
			TokenWalker tokenWalker = new TokenWalker(tokens).IgnoreAll<WhitespaceToken>();

			// IsMatch already confirmed the first meaningful token is `if`, so it is dropped
			// without checking.
			tokenWalker.TakeAny(); //Take out the if word.

			// Everything after `if` is parsed as one script line against the same scope stack.
			TokenLine boolTokens = new TokenLine(tokenWalker.TakeRest().ToArray(), tokens.Location);
			ScriptLine boolStatement = ScriptLine.FromTokenLine(boolTokens, scopeStack);

			if (boolStatement == null)
			{
				// A test that no script line recognizes is reported with its own tokens in the
				// message.
				throw new ParserException(tokens.Location, "Can't figure out `{0}`", boolTokens);
			}
			else if (boolStatement.Not<Script_Variable>() && boolStatement.Not<Script_FunctionCall>() && boolStatement.Not<Script_Condition>())
			{
				// Only a variable, function call or condition is accepted as the test, and any
				// other kind of parsed line is rejected.
				throw new ParserException(tokens.Location, "'{0}' is not valid here", boolStatement);
			}

			start.BoolStatement = boolStatement;

			// Pushing the if makes it the enclosing scope for the lines that follow until end if
			// pops it.
			scopeStack.Push(start);

			return start;
		}
	}

	/// <summary>
	/// Else script line
	/// </summary>
	/// <seealso cref="Bratalin.Validator.Parser.ScriptLine" />
	internal class Script_Else : ScriptLine
	{
		/// <summary>Gets or sets the bool statement.</summary>
		/// <value>The bool statement.</value>
		public ScriptLine BoolStatement { get; set; }

		/// <inheritdoc/>
		public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
		{
			// Same whitespace-skipping walk as the if line, so the keyword check sees only
			// meaningful tokens.
			TokenWalker tokenWalker = new TokenWalker(tokens).IgnoreAll<WhitespaceToken>();

			WordToken elseToken = tokenWalker.Take<WordToken>();
			if (elseToken == null)
				return false;

			if (elseToken.Token != "else")
				return false;

			// A bare `else` passes with nothing after it. Otherwise the next token must be a word
			// or variable, and Construct then narrows this to `if`.
			TokenBase ifToken = tokenWalker.TakeAny();
			if (ifToken != null && ifToken.Not<WordToken>() && ifToken.Not<VariableToken>())
				return false;

			return true;
		}

		/// <inheritdoc/>
		public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
		{
			// One class covers both `else` and `else if`. BoolStatement stays null for a plain
			// else.
			Script_Else start = new Script_Else();

			TokenWalker tokenWalker = new TokenWalker(tokens).IgnoreAll<WhitespaceToken>();

			tokenWalker.SkipCount(1);   // skip else keyword.

			// Peek looks at the token after `else` without consuming it, so the if test can decide
			// the branch first.
			TokenBase ifToken = tokenWalker.Peek();
			if (ifToken is WordToken && ifToken.As<WordToken>().Token == "if")
			{
				// Drops the `if` word so only the condition tokens remain for parsing.
				tokenWalker.TakeAny();  //skip else if.
				TokenLine boolTokens = new TokenLine(tokenWalker.TakeRest().ToArray(), tokens.Location);
				ScriptLine boolStatement = ScriptLine.FromTokenLine(boolTokens, scopeStack);

				if (boolStatement == null)
				{
					throw new ParserException(tokens.Location, "Can't figure out `{0}`", boolTokens);
				}
				else if (boolStatement.Not<Script_Variable>() && boolStatement.Not<Script_FunctionCall>() && boolStatement.Not<Script_Condition>())
				{
					// The same rule as an if line: the test must be a variable, function call or
					// condition.
					throw new ParserException(tokens.Location, "'{0}' is not valid here", boolStatement);
				}

				start.BoolStatement = boolStatement;
			}
			else if (tokenWalker.Peek() != null)
			{
				// Anything after `else` other than `if` is an error, for example `else $x`.
				throw new ParserException(tokens.Location, "`{0}` is not valid here", tokenWalker.Peek());
			}

			// An else is pushed on top of its if rather than replacing it, so the stack holds the
			// if plus every else after it until end if.
			scopeStack.Push(start);

			return start;
		}
	}

	/// <summary>
	/// End if script line.
	/// </summary>
	/// <seealso cref="Bratalin.Validator.Parser.ScriptLine" />
	internal class Script_IfEnd : ScriptLine
	{
		/// <inheritdoc/>
		public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
		{
			//We only match if theres a `if start` or `else` atop the stack.
			if (scopeStack.Count == 0 || scopeStack.Peek().Not<Script_IfStart>() && scopeStack.Peek().Not<Script_Else>())
				return false;

			//make sure we're `end if`
			TokenWalker tokenWalker = new TokenWalker(tokens).IgnoreAll<WhitespaceToken>();
			// Both of the first two meaningful tokens must be words, `end` then `if`. A null from
			// either take means no match.
			WordToken endToken = tokenWalker.Take<WordToken>();
			WordToken ifToken = tokenWalker.Take<WordToken>();

			if (endToken == null || endToken.Token != "end")
				return false;

			if (ifToken == null || ifToken.Token != "if")
				return false;

			return true;
		}

		/// <inheritdoc/>
		public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
		{
			TokenWalker tokenWalker = new TokenWalker(tokens).IgnoreAll<WhitespaceToken>();

			tokenWalker.Take<WordToken>();
			tokenWalker.Take<WordToken>();

			// `end if` must stand alone on its line. Any leftover token raises an error.
			if (tokenWalker.TakeRest().ToArray().Length > 0)
				throw new ParserException(tokens.Location, "Can't have anything after `end if`.");

			//keep popping the scope until we find an if start.
			bool foundStart = false;
			// Pops every else above the if and then the if itself. For example, a stack of loop,
			// if, else, else loses else, else and if, which leaves the loop on top.
			while (scopeStack.Count > 0)
			{
				ScriptLine item = scopeStack.Pop();

				if (item is Script_IfStart)
				{
					foundStart = true;
					break;
				}
			}

			// Reached only when the stack empties without finding an if start.
			if (!foundStart)
				throw new ParserException(tokens.Location, "Can't have end if Without matching if statement.");

			// The end marker is returned but not pushed, because it closes a scope rather than
			// opening one.
			return new Script_IfEnd();
		}
	}

	/// <summary>
	/// Condition script line.
	/// </summary>
	/// <seealso cref="Bratalin.Validator.Parser.ScriptLine" />
	internal class Script_Condition : ScriptLine
	{
		/// <summary>Gets or sets the operator.</summary>
		/// <value>The operator.</value>
		public ConditionOperator Operator { get; set; }

		/// <summary>Gets or sets the left side of the comparison.</summary>
		/// <value>The left.</value>
		public ScriptLine Left { get; set; }
		/// <summary>Gets or sets the right side of the comparison.</summary>
		/// <value>The right.</value>
		public ScriptLine Right { get; set; }

		/// <inheritdoc/>
		public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
		{
			// The left side must match as a constant value or variable before the `is` keyword is
			// looked for.
			TokenWalker tokenWalker = new TokenWalker(tokens).IgnoreAll<WhitespaceToken>();

			if (ScriptLine.MatchFromWalker(tokenWalker, scopeStack, tokens.Location, typeof(Script_ConstantValue), typeof(Script_Variable)) == null)
				return false;

			WordToken isToken = tokenWalker.Take<WordToken>();
			if (isToken == null)
				return false;

			if (isToken.Token != "is")
				return false;

			// Operator words are taken up to the first token that can start the right-hand value:
			// a variable, string, number or parenthesis.
			var operatorTokens = tokenWalker.TakeWhile(x => x.Not<VariableToken>() && x.Not<StringToken>() && x.Not<NumberToken>() && x.Not<ParenthasisToken>());
			// An operator text that ParseOperator does not know makes the whole line no match,
			// rather than an error.
			ConditionOperator? parsedOperator = ParseOperator(operatorTokens, tokens.Location);
			if (parsedOperator == null)
				return false;

			if (ScriptLine.MatchFromWalker(tokenWalker, scopeStack, tokens.Location, typeof(Script_ConstantValue), typeof(Script_Variable)) == null)
				return false;

			return true;
		}

		/// <inheritdoc/>
		public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
		{
			TokenWalker tokenWalker = new TokenWalker(tokens).IgnoreAll<WhitespaceToken>();
			
			// The left side is every token before the first `is` word. In `$a is lessthan 10` that
			// is just `$a`.
			TokenLine leftTokens = new TokenLine(tokenWalker.TakeWhile(x => x.Not<WordToken>() || (x is WordToken && x.As<WordToken>().Token != "is")).ToArray(), tokens.Location);
			// TakeWhile stopped in front of `is`, so this removes it.
			tokenWalker.TakeAny(); //take is out.

			// Here the operator is every consecutive word token after `is`, and the right side is
			// whatever follows.
			var operatorTokens = tokenWalker.TakeWhile(x => x is WordToken);
			ConditionOperator? parsedOperator = ParseOperator(operatorTokens, tokens.Location);
			TokenLine rightTokens = new TokenLine(tokenWalker.TakeRest().ToArray(), tokens.Location);

			Script_Condition condition = new Script_Condition();

			// Reading .Value is only sound because IsMatch already rejected lines whose operator
			// does not parse.
			condition.Operator = parsedOperator.Value;
			// The right side is parsed before the left. Both must yield a script line, or the
			// matching error is thrown.
			condition.Right = ScriptLine.FromTokenLine(rightTokens, scopeStack);
			condition.Left = ScriptLine.FromTokenLine(leftTokens, scopeStack);

			if (condition.Left == null)
			{
				throw new ParserException(tokens.Location, "`{0}` isn't valid", leftTokens);
			}

			if (condition.Right == null)
			{
				throw new ParserException(tokens.Location, "`{0}` isn't valid", rightTokens);
			}

			return condition;
		}

		/// <summary>
		/// Maps the operator's text to a ConditionOperator by exact string comparison. It returns
		/// null for anything else, and IsMatch takes that null as no match.
		/// </summary>
		private ConditionOperator? ParseOperator(IEnumerable<TokenBase> tokens, ScriptLocation location)
		{
			string oper = new TokenLine(tokens, location).ToString();
			switch (oper)
			{
				case "equalto":
					return ConditionOperator.Equals;
				case "notequalto":
					return ConditionOperator.NotEquals;
				case "greaterthan":
					return ConditionOperator.GreaterThan;
				case "lessthan":
					return ConditionOperator.LessThan;
				case "greaterthanorequalto":
					return ConditionOperator.GreaterThanOrEqual;
				case "lessthanorequalto":
					return ConditionOperator.LessThanOrEqual;
				case "like":
					return ConditionOperator.Like;
				case "notlike":
					return ConditionOperator.NotLike;
				case "rxequalto":
					return ConditionOperator.RegexEquals;
				case "notrxequalto":
					return ConditionOperator.RegexNotEquals;

				//Support new List comparisons.
				case "equaltoanyof":
					return ConditionOperator.ListEqualAny;
				case "notequaltoanyof":
					return ConditionOperator.ListNotEqualAny;
				default:
					return null;
			}
		}
	}

	/// <summary>
	/// Range script line.
	/// </summary>
	/// <seealso cref="Bratalin.Validator.Parser.ScriptLine" />
	internal class Script_Range : ScriptLine
	{
		/// <summary>Gets or sets the start value.</summary>
		/// <value>The start.</value>
		public int Start { get; set; }

		/// <summary>Gets or sets the end value.</summary>
		/// <value>The end.</value>
		public int End { get; set; }

		/// <inheritdoc/>
		public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
		{
			// A range is exactly three meaningful tokens, such as `1 to 10`. More or fewer fails
			// before any token is examined.
			if (tokens.Where(x => x.Not<WhitespaceToken>()).Count() != 3)
				return false;

			TokenWalker tokenWalker = new TokenWalker(tokens).IgnoreAll<WhitespaceToken>();

			NumberToken start = tokenWalker.Take<NumberToken>();
			if (start == null)
				return false;

			WordToken toToken = tokenWalker.Take<WordToken>();
			if (toToken == null)
				return false;

			if (toToken.Token != "to")
				return false;

			NumberToken end = tokenWalker.Take<NumberToken>();
			if (end == null)
				return false;

			return true;
		}

		/// <inheritdoc/>
		public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
		{
			Script_Range range = new Script_Range();

			TokenWalker tokenWalker = new TokenWalker(tokens).IgnoreAll<WhitespaceToken>();

			NumberToken start = tokenWalker.Take<NumberToken>();
			tokenWalker.SkipCount(1); // take to out.
			NumberToken end = tokenWalker.Take<NumberToken>();

			// Both bounds must be whole numbers, so `1.5 to 3` is rejected here.
			if (start.IsDecimal)
				throw new ParserException(tokens.Location, "`{0}` must be an integer, not a decimal value.", start.Token);

			if (end.IsDecimal)
				throw new ParserException(tokens.Location, "`{0}` must be an integer, not a decimal value.", end.Token);

			// For `1 to 10` this gives Start 1 and End 10. int.Parse throws OverflowException for
			// a value outside the int range, such as 3000000000.
			range.Start = int.Parse(start.Token);
			range.End = int.Parse(end.Token);

			return range;
		}
	}

	/// <summary>
	/// Equation script line
	/// </summary>
	/// <seealso cref="Bratalin.Validator.Parser.ScriptLine" />
	internal class Script_Equation : ScriptLine
	{
		/// <summary>Gets or sets the operation.</summary>
		/// <value>The operation.</value>
		public MathOperation Operation { get; set; }

		/// <inheritdoc/>
		public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
		{
			// This walker keeps whitespace, so StartCount also counts whitespace tokens. `1+2`
			// with no spaces still reaches the three it needs.
			TokenWalker tokenWalker = new TokenWalker(tokens);

			if (tokenWalker.StartCount < 3) //need at least 3 tokens
				return false;

			// Any operator token anywhere in the line is enough to claim it as an equation.
			if (tokenWalker.TakeRest().Any(x => x is OperatorToken))
				return true;

			return false;
		}

		/// <inheritdoc/>
		public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
		{
			// Commas, strings and words are rejected anywhere in the expression, before any
			// parsing starts.
			TokenBase badToken = tokens.FirstOrDefault(x => x is CommaToken || x is StringToken || x is WordToken);
			if (badToken != null)
				throw new ParserException(tokens.Location, "{0} is not valid here", badToken);

			Script_Equation start = new Script_Equation();
			TokenWalker tokenWalker = new TokenWalker(tokens).IgnoreAll<WhitespaceToken>();

			TokenBase peeked = tokenWalker.Peek();

			//use this object to chain the operations from left to right.
			MathOperation curOper = new MathOperation(null, null, null);

			// Operands fill Left and then Right. An operator that arrives once Right is filled
			// wraps the current operation as the Left of a new one, so evaluation runs strictly
			// left to right with no precedence. For example, `1 + 2 * 3` becomes (1 + 2) * 3,
			// which is 9.
			while (peeked != null)
			{
				ScriptLine newScript = null;

				if (peeked is ParenthasisToken)
				{
					if (peeked.Token != "(")
						throw new ParserException(tokens.Location, "Unexpected `)`");

					// pnum counts open parentheses. TakeWhile stops in front of the `)` that
					// brings it back to zero, so `(1 + (2 * 3))` yields the inner tokens `1 + (2 *
					// 3)`.
					int pnum = 1;

					tokenWalker.TakeAny(); //take the open.
					peeked = tokenWalker.Peek();

					//find the next close
					TokenLine subeq = new TokenLine(tokenWalker.TakeWhile(x =>
											{
												if (x is ParenthasisToken)
												{
													ParenthasisToken p = x.As<ParenthasisToken>();
													if (p.Token == "(")
														pnum += 1;
													else if (p.Token == ")")
														pnum -= 1;
												}

												if (pnum == 0)
													return false;

												return true;
											}).ToArray(), tokens.Location);

					//then copy the script lines inside the ( ).
					newScript = ScriptLine.FromTokenLine(subeq, scopeStack);
				}
				else if (peeked is VariableToken || peeked is NumberToken)
				{
					// A single variable or number becomes an operand through FromToken.
					newScript = ScriptLine.FromToken(peeked, scopeStack, tokens.Location);
				}
				else if (peeked is OperatorToken)
				{
					// If Right is filled, the operator starts a new operation chained onto the old
					// one. If only the operator is set, two operators in a row are an error.
					// Otherwise the operator fills the empty slot.
					if (curOper.Right != null)
						curOper = new MathOperation(curOper, null, peeked.As<OperatorToken>().Token);
					else if (curOper.Operator != null) // we shouldn't have 2 operators back to back.
						throw new ParserException(tokens.Location, "Unexpected `{0}`", peeked);
					else
						curOper.Operator = peeked.As<OperatorToken>().Token;
				}

				// A token that produced no script line and is not an operator cannot take part in
				// the expression.
				if (newScript == null && !(peeked is OperatorToken))
					throw new ParserException(tokens.Location, "Unexpected `{0}`", peeked);

				//fill the left side first, then the right side.
				if (curOper.Left == null)
					curOper.Left = newScript;
				else if (curOper.Right == null)
					curOper.Right = newScript;

				// After a parenthesized group this consumes the closing `)` left behind by
				// TakeWhile. Otherwise it consumes the token just handled.
				tokenWalker.TakeAny();
				peeked = tokenWalker.Peek();
			}

			// A line that is one parenthesized group, such as `(1 + 2)`, leaves only Left set to
			// the inner equation. That inner operation is taken as the result.
			if (curOper.Operator == null && curOper.Left != null && curOper.Left is Script_Equation)
				curOper = (curOper.Left as Script_Equation).Operation;

			start.Operation = curOper;

			return start;
		}

		/// <summary>
		/// Math operation
		/// </summary>
		/// <seealso cref="Bratalin.Validator.Parser.ScriptLine" />
		public class MathOperation : ScriptLine
		{
			/// <summary>Initializes a new instance of the <see cref="MathOperation"/> class.</summary>
			public MathOperation()
			{
			}

			/// <summary>Initializes a new instance of the <see cref="MathOperation"/> class.</summary>
			/// <param name="left">The left.</param>
			/// <param name="right">The right.</param>
			/// <param name="op">The op.</param>
			public MathOperation(ScriptLine left, ScriptLine right, string op)
			{
				// Script_Equation builds operations with an empty side or operator and fills them
				// as tokens arrive.
				this.Left = left;
				this.Right = right;
				this.Operator = op;
			}

			/// <summary>Gets or sets the left.</summary>
			/// <value>The left.</value>
			public ScriptLine Left { get; set; }

			/// <summary>Gets or sets the right.</summary>
			/// <value>The right.</value>
			public ScriptLine Right { get; set; }

			/// <summary>Gets or sets the operator.</summary>
			/// <value>The operator.</value>
			public string Operator { get; set; }

			/// <inheritdoc/>
			public override bool IsMatch(TokenLine tokens, Stack<ScriptLine> scopeStack)
			{
				// MathOperation is never matched from tokens directly. Only Script_Equation builds
				// it.
				return false;
			}

			/// <inheritdoc/>
			public override ScriptLine Construct(TokenLine tokens, Stack<ScriptLine> scopeStack)
			{
				return null;
			}

			/// <summary>Executes this instance.</summary>
			/// <exception cref="ParserException">Something went wrong?</exception>
			/// <returns>A decimal value.</returns>
			public decimal Execute()
			{
				// Both sides are evaluated first, each recursively through GetValue, before the
				// operator is applied.
				decimal leftValue = this.GetValue(Left);
				decimal rightValue = this.GetValue(Right);

				switch (Operator)
				{
					case "+":
						return leftValue + rightValue;
					case "-":
						return leftValue - rightValue;
					case "/":
						// Decimal division by a zero right side throws DivideByZeroException.
						return leftValue / rightValue;
					case "*":
						return leftValue * rightValue;

					default:
						// Any operator text other than + - / * ends up here.
						throw new ParserException(this.Location, "Something went wrong?");
				}
			}

			/// <summary>
			/// Constants are cast to decimal, and nested operations and equations are executed
			/// recursively. Any other line, including a variable, counts as 0.
			/// </summary>
			private decimal GetValue(ScriptLine obj)
			{
				if (obj is Script_ConstantValue)
					return (decimal)obj.As<Script_ConstantValue>().Value;

				if (obj is MathOperation)
					return obj.As<MathOperation>().Execute();

				if (obj is Script_Equation)
					return obj.As<Script_Equation>().Operation.Execute();

				return 0;
			}
		}
	}
}
