namespace Bratalin.Forms.Readers
{
	/// <summary>
	/// Reads form definitions from a path.
	/// </summary>
	public interface IFormReader
	{
		/// <summary>
		/// Raised to report the reader's progress.
		/// </summary>
		event StatusDelegate OnStatusChange;

		/// <summary>
		/// Reads the form at the path.
		/// </summary>
		Form Load(string p_sLoadPath);

		/// <summary>
		/// Reads every form at the path.
		/// </summary>
		Form[] LoadMultiple(string p_sLoadPath);
	}
}
