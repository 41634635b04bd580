using System.Collections.Generic;

namespace Bratalin.Forms.History
{
	/// <summary>
	/// One page of entered data in a history file: where its items start, how many it holds, the
	/// form it belongs to and its data fields.
	/// </summary>
	public class DataPage
	{
		#region Members

		private HistoryFile m_oHistoryFile = null;
		/// <summary>
		/// Zero-based; the global page is page 0.
		/// </summary>
		private int m_iPageNumber;
		private int m_iFirstItemNumber;
		private int m_iItemCount;
		/// <summary>
		/// Zero-based index of the page's form in HistoryFile.Forms.
		/// </summary>
		private int m_iFormIndex;
		/// <summary>
		/// The fields, keyed by DataName and ItemIndex ("Box 1:0").
		/// </summary>
		private Dictionary<string, DataField> m_oDataFields = new Dictionary<string, DataField>();

		#endregion

		#region Properties

		/// <summary>
		/// Get/set to the HistoryFile that holds this page
		/// </summary>
		public HistoryFile HistoryFile { get{ return m_oHistoryFile; } set{ m_oHistoryFile = value; } }
		public int PageNumber { get{ return m_iPageNumber; } set{ m_iPageNumber = value; } }
		public int FirstItemNumber { get{ return m_iFirstItemNumber; } set{ m_iFirstItemNumber = value; } }
		public int ItemCount { get{ return m_iItemCount; } set{ m_iItemCount = value; } }
		public int FormIndex { get{ return m_iFormIndex; } set{ m_iFormIndex = value; } }

		/// <summary>
		/// Gets the page's fields, keyed by DataName and ItemIndex ("Box 1:0").
		/// </summary>
		public Dictionary<string, DataField> DataFields { get{ return m_oDataFields; } }

		#endregion

		#region Public Methods

		/// <summary>
		/// Adds a field to the page and makes this its DataPage. A second field with the same
		/// DataName and ItemIndex throws ArgumentException.
		/// </summary>
		public void AddDataField(DataField p_oDataField)
		{
			p_oDataField.DataPage = this;
			m_oDataFields.Add(p_oDataField.DataName + ":" + p_oDataField.ItemIndex, p_oDataField);
		}

		#endregion
	}
}
