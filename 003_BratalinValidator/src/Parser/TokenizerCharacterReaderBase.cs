/*
 * Turns characters from PeekChar and ReadChar into tokens, one per call to Next. Next picks the
 * first reader that accepts the current character given the previous token. It feeds that reader
 * characters until one is refused or input ends, and EndToken then stamps the token's position and
 * updates the shared line, column and previous-token state.
 */
using System;
using System.Linq;

namespace Bratalin.Validator.Parser
{
	/// <summary>
	/// Tokenizer Character reader base.
	/// </summary>
	/// <seealso cref="Bratalin.Validator.Parser.TokenizerBase" />
	[Serializable]
	internal abstract class TokenizerCharacterReaderBase : TokenizerBase
	{
		/// <summary>
		/// Count of characters consumed overall.
		/// </summary>
		private int _i;
		private TokenBase _previous;
		private int _curLine = 1;
		/// <summary>
		/// Column within the current line. It resets to 0 after each newline token.
		/// </summary>
		private int _lineIndex;
		/// <summary>
		/// Overall index where the current token started.
		/// </summary>
		private int _totalIndex;
		public override int LineCount { get; set; }

		/// <summary>Initializes a new instance of the <see cref="TokenizerCharacterReaderBase"/> class.</summary>
		/// <param name="scriptName">Name of the script.</param>
		protected TokenizerCharacterReaderBase(string scriptName) : base(scriptName)
		{
		}

		public override TokenBase Next()
		{
			TokenReader curReader = null;
			int cur = this.PeekChar();
			if (cur == -1)
				return null;

			int readIn = 255;
			int curTokenLineIndex = 0;
			while (readIn != -1)
			{
				char c = (char)cur;

				if (curReader == null)
				{
					// Readers are tried in array order, so an earlier reader wins when two accept
					// the same character.
					curReader = this.Readers.FirstOrDefault(r => r.IsMatch(this._previous, c));
					if (curReader == null)
						throw new ParserException(new ScriptLocation(this.ScriptName, this._curLine), "Unable to parse " + c);

					curReader.Start();
					curReader.Read(this._previous, c);
					curTokenLineIndex = this._lineIndex;
					this._totalIndex = this._i;
				}
				else if (!curReader.Read(this._previous, c) || this.PeekChar() == -1)
				{
					// The refused character stays unread, so the next call to Next starts with it.
					return this.EndToken(curReader, curTokenLineIndex);
				}

				this._i++;
				this._lineIndex++;
				readIn = this.ReadChar();
				cur = this.PeekChar();
			}

			if (curReader != null)
				return this.EndToken(curReader, curTokenLineIndex);

			return null;
		}

		protected TokenBase EndToken(TokenReader curReader, int curTokenLineIndex)
		{
			var endToken = curReader.End();
			endToken.LineNumber = _curLine;
			endToken.LineStartIndex = curTokenLineIndex;
			endToken.StartIndex = this._totalIndex;
			endToken.FileName = this.ScriptName;

			if (endToken.Not<WhitespaceToken>())
			{
				// Newline tokens reset _previous and the column, so context never carries across
				// lines. A comment stops before the newline that ends its line.
				if (endToken is NewLineToken)
				{
					this._previous = null;
					this._lineIndex = 0;
					this._curLine++;
				}
				else
				{
					// Only non-whitespace tokens become the previous token, so readers never see
					// whitespace as context.
					this._previous = endToken;
				}
			}

			// At end of input the last character is counted even though the loop exited before
			// reaching its increment.
			if (this.PeekChar() == -1)
				this._i++;

			return endToken;
		}

		protected abstract int ReadChar();
		protected abstract int PeekChar();
	}
}
