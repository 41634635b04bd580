using System.IO;
using Bratalin.Forms.Readers;

namespace Bratalin.Configuration
{
	/// <summary>
	/// Base of the readers that take a whole file's bytes from memory rather than from a path.
	/// </summary>
	public class BratalinMemoryReaderV2 : BratalinReaderV2
	{
		#region Protected Methods

		/// <summary>
		/// Reads from the given bytes. p_oReader may be null, for plain text.
		/// </summary>
		protected void OpenStream(byte[] p_aBytes, IDecryptReader p_oReader)
		{
			this.OpenStream(new MemoryStream(p_aBytes, false), p_oReader);
		}

		#endregion
	}
}
