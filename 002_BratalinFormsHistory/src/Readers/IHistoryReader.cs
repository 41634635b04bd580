using Bratalin.Forms.Readers;

namespace Bratalin.Forms.History.Readers
{
	/// <summary>
	/// Reads a history file (its forms and entered data) from a path.
	/// </summary>
	public interface IHistoryReader
	{
		/// <summary>
		/// Raised to report the reader's progress.
		/// </summary>
		event StatusDelegate OnStatusChange;

		/// <summary>
		/// Reads the history file at the path. p_oReader, when given, decrypts the file's body.
		/// </summary>
		HistoryFile Load(string p_sLoadPath, IDecryptReader p_oReader = null);
	}
}
