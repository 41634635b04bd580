using System.IO;

namespace Bratalin.Forms.Readers
{
	/// <summary>
	/// Turns the encrypted body of a file into plain lines for a reader.
	/// </summary>
	public interface IDecryptReader
	{
		/// <summary>
		/// Returns the next plain line read from the stream, or null at its end.
		/// </summary>
		string ReadLine(Stream p_oStream, ref int p_iPosition);
	}
}
