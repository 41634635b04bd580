using System;
using System.Collections.Generic;
using System.Linq;

namespace Bratalin.Validator.Parser
{
	/// <summary>
	/// Tokenizer Base. Uses Readers to handle parsing the tokens and assigning them to the right class.
	/// </summary>
	/// <seealso cref="System.IDisposable" />
	[Serializable]
	public abstract class TokenizerBase : IDisposable
	{
		/// <summary>Gets the name of the script.</summary>
		/// <value>The name of the script.</value>
		public string ScriptName { get; private set; }

		/// <summary>
		/// Order matters: the first reader whose IsMatch accepts the char wins, so earlier readers
		/// take priority when several accept it.
		/// </summary>
		internal TokenReader[] Readers =
			{
				TokenReader.Create<WhitespaceToken>(),
				TokenReader.Create<VariableToken>(),
				TokenReader.Create<OperatorToken>(),
				TokenReader.Create<StringToken>(),
				TokenReader.Create<WordToken>(),
				TokenReader.Create<ParenthasisToken>(),
				TokenReader.Create<NumberToken>(),
				TokenReader.Create<NewLineToken>(),
				TokenReader.Create<LineCommentToken>(),
				TokenReader.Create<AtSymbolToken>(),
			};

		/// <summary>Initializes a new instance of the <see cref="TokenizerBase"/> class.</summary>
		/// <param name="scriptName">Name of the script.</param>
		protected TokenizerBase(string scriptName)
		{
			this.ScriptName = scriptName;
		}

		/// <summary>Gets or sets the line count.</summary>
		/// <value>The line count.</value>
		public abstract int LineCount { get; set; }

		/// <summary>Nexts this instance.</summary>
		/// <returns>A TokenBase.</returns>
		public abstract TokenBase Next();

		/// <summary>Reads the lines.</summary>
		/// <exception cref="Exception">Line {0} has too many tokens, shorten up the line.</exception>
		/// <returns>An enumerator that allows foreach to be used to process read lines in this collection.</returns>
		public IEnumerable<TokenLine> ReadLines()
		{
			// This is an iterator, so nothing is read until the result is enumerated, and it reads
			// lazily after that.
			this.LineCount = 1;
			TokenBase token = this.Next();
			// Fixed buffer per line; reaching 1024 throws, so a line holds at most 1023 stored
			// tokens.
			TokenBase[] list = new TokenBase[1024];
			int index = 0;
			// Stays true while a line has only whitespace, so blank lines are skipped. Comment
			// tokens are never stored and leave it as it is, so a comment-only line is skipped
			// too, indented or not.
			bool isComment = true;

			while (token != null)
			{
				if (token is NewLineToken)
				{
					if (!isComment && index > 0)
						yield return new TokenLine(list.Take(index).ToArray(), new ScriptLocation(this.ScriptName, this.LineCount));

					// Counts every newline, including skipped lines, so reported line numbers
					// match the source.
					this.LineCount++;
					isComment = true;
					Array.Clear(list, 0, index);
					index = 0;
				}
				else if (token is LineCommentToken)
				{
				}
				else
				{
					if (token.Not<WhitespaceToken>())
						isComment = false;

					// true and false become number tokens 1 and 0 here, so later stages treat them
					// as numbers.
					if (token is WordToken)
					{
						if (token.Token == "true")
							token = new NumberToken() { Length = token.Length, LineNumber = token.LineNumber, LineStartIndex = token.LineStartIndex, StartIndex = token.StartIndex, Token = "1", FileName = this.ScriptName };
						else if (token.Token == "false")
							token = new NumberToken() { Length = token.Length, LineNumber = token.LineNumber, LineStartIndex = token.LineStartIndex, StartIndex = token.StartIndex, Token = "0", FileName = this.ScriptName };
					}

					list[index] = token;
					index++;
					if (index == 1024)
						throw new Exception(string.Format("Line {0} has too many tokens, shorten up the line.", this.LineCount));
				}

				token = this.Next();
			}

			// Emits the last line when the text does not end with a newline.
			if (!isComment && index > 0)
				yield return new TokenLine(list.Take(index).ToArray(), new ScriptLocation(this.ScriptName, this.LineCount));
		}

		/// <summary>Releases the resources used by this tokenizer.</summary>
		public abstract void Dispose();
	}
}
