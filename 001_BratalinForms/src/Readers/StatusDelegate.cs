namespace Bratalin.Forms.Readers
{
	/// <summary>
	/// Reports a reader's progress; the value returned is handed back to the reader.
	/// </summary>
	public delegate bool StatusDelegate(string p_sMessage, int p_iValue, int p_iMaximum);
}
