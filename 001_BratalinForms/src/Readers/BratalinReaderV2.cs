using System.IO;

namespace Bratalin.Forms.Readers
{
	/// <summary>
	/// Base of the readers of line-based files. It opens the file and hands out its lines, either
	/// as plain text from the stream's current position on or through an IDecryptReader.
	/// </summary>
	public class BratalinReaderV2
	{
		#region Members

		private Stream m_oStream;
		private StreamReader m_oLineReader;
		private IDecryptReader m_oDecryptReader;
		/// <summary>
		/// Handed by reference to the IDecryptReader on every line.
		/// </summary>
		private int m_iFilePos;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the open stream; a reader may seek it before the first ReadLine.
		/// </summary>
		protected Stream Stream
		{
			get{ return m_oStream; }
		}

		/// <summary>
		/// Gets or sets the position handed to the IDecryptReader.
		/// </summary>
		protected int FilePos
		{
			get{ return m_iFilePos; }
			set{ m_iFilePos = value; }
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Opens the file for reading. p_oReader may be null, for plain text.
		/// </summary>
		protected void OpenStream(string p_sPath, IDecryptReader p_oReader)
		{
			this.OpenStream(new FileStream(p_sPath, FileMode.Open, FileAccess.Read, FileShare.Read), p_oReader);
		}

		/// <summary>
		/// Reads from the given stream. p_oReader may be null, for plain text.
		/// </summary>
		protected void OpenStream(Stream p_oStream, IDecryptReader p_oReader)
		{
			m_oStream = p_oStream;
			m_oDecryptReader = p_oReader;
			m_oLineReader = null;
			m_iFilePos = 0;
		}

		/// <summary>
		/// Returns the next line without its line break, or null at the end. Plain text is read as
		/// UTF-8 (or as its byte order mark says), with CR, LF or CRLF line breaks.
		/// </summary>
		protected string ReadLine()
		{
			if(m_oDecryptReader != null)
				return m_oDecryptReader.ReadLine(m_oStream, ref m_iFilePos);

			// Made on the first line, so that a seek after OpenStream is honoured.
			if(m_oLineReader == null)
				m_oLineReader = new StreamReader(m_oStream);

			return m_oLineReader.ReadLine();
		}

		/// <summary>
		/// Closes the stream.
		/// </summary>
		protected void CloseStream()
		{
			if(m_oStream != null)
				m_oStream.Close();

			m_oStream = null;
			m_oLineReader = null;
			m_oDecryptReader = null;
		}

		#endregion
	}
}
