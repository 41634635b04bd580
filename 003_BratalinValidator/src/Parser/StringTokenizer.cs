using System;
using System.IO;

namespace Bratalin.Validator.Parser
{
	/// <summary>
	/// String Tokenizer
	/// </summary>
	/// <seealso cref="Bratalin.Validator.Parser.TextReaderTokenizer" />
	[Serializable]
	internal class StringTokenizer : TextReaderTokenizer
	{
		/// <summary>Initializes a new instance of the <see cref="StringTokenizer"/> class.</summary>
		/// <param name="str">The string.</param>
		/// <param name="scriptName">Name of the script.</param>
		public StringTokenizer(string str, string scriptName)
			: base(new StringReader(str), scriptName)
		{
		}
	}
}
