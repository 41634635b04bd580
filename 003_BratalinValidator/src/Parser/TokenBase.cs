using System;
using System.Diagnostics;
using System.Linq;

namespace Bratalin.Validator.Parser
{
	/// <summary>
	/// Token base
	/// </summary>
	[Serializable]
	public abstract class TokenBase
	{
		/// <summary>Gets or sets the token.</summary>
		/// <value>The token.</value>
		public string Token { get; set; }

		/// <summary>Gets or sets the index of the start.</summary>
		/// <value>The index of the start.</value>
		public int StartIndex { get; set; }

		/// <summary>Gets or sets the index of the line start.</summary>
		/// <value>The index of the line start.</value>
		public int LineStartIndex { get; set; }

		/// <summary>Gets or sets the length.</summary>
		/// <value>The length.</value>
		public int Length { get; set; }

		/// <summary>Gets or sets the number of the line.</summary>
		/// <value>The number of the line.</value>
		public int LineNumber { get; set; }

		/// <summary>Gets or sets the name of the file.</summary>
		/// <value>The name of the file.</value>
		public string FileName { get; set; }

		/// <summary>Gets the match chars.</summary>
		/// <value>The match chars.</value>
		protected abstract char[] MatchChars { get; }

		/// <summary>Determines whether the specified previous is match.</summary>
		/// <param name="prev">The previous.</param>
		/// <param name="c">The c.</param>
		/// <returns>True or False</returns>
		public virtual bool IsMatch(TokenBase prev, char c)
		{
			// By default only the current char decides; overrides can use prev to decide by
			// context.
			return MatchChars.Any(i => i == c);
		}

		/// <summary>Called when [reader read].</summary>
		/// <param name="prev">The previous.</param>
		/// <param name="c">The c.</param>
		/// <param name="skip">if set to <c>true</c> [skip].</param>
		/// <returns>True or False</returns>
		public abstract bool OnReaderRead(TokenBase prev, char c, ref bool skip);

		/// <summary>Initializes a new instance of the <see cref="TokenBase"/> class.</summary>
		[DebuggerStepThrough]
		protected TokenBase()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="TokenBase"/> class.</summary>
		/// <param name="token">The token.</param>
		protected TokenBase(string token)
		{
			this.Token = token;
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String" /> that represents this instance.</returns>
		public override string ToString()
		{
			// A token formats as its raw source text, which is what error messages show.
			return Token;
		}
	}
}
