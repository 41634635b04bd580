using System;
using System.IO;

namespace Bratalin.Validator.Parser
{
	/// <summary>
	/// Text reader tokenizer
	/// </summary>
	/// <seealso cref="Bratalin.Validator.Parser.TokenizerCharacterReaderBase" />
	[Serializable]
	internal class TextReaderTokenizer : TokenizerCharacterReaderBase
	{
		private readonly TextReader _reader;

		/// <summary>Initializes a new instance of the <see cref="TextReaderTokenizer"/> class.</summary>
		/// <param name="reader">The reader.</param>
		/// <param name="scriptName">Name of the script.</param>
		public TextReaderTokenizer(TextReader reader, string scriptName) : base(scriptName)
		{
			this._reader = reader;
		}

		/// <inheritdoc/>
		protected override int ReadChar()
		{
			return this._reader.Read();
		}

		/// <inheritdoc/>
		protected override int PeekChar()
		{
			// Peek gives -1 at end of input, which is how Next knows to stop.
			return this._reader.Peek();
		}

		/// <inheritdoc/>
		public override void Dispose()
		{
			// Disposing the tokenizer also disposes the reader it was given.
			this._reader.Dispose();
		}
	}
}
