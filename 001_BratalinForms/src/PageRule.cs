/*
 * Holds one next-form rule as plain settable fields. No property checks its value or keeps the
 * others in step, so a continuation rule still carries whatever field, comparison and dialog
 * settings were set on it.
 */
namespace Bratalin.Forms
{
	/// <summary>
	/// Names the form that follows this one: always (a continuation rule, from PGV) or when a field
	/// compares as given (from OPF).
	/// </summary>
	public class PageRule
	{
		#region Members

		private bool m_bIsContinuationRule;
		/// <summary>
		/// Strings start empty rather than null, though the setters accept null.
		/// </summary>
		private string m_sFormName = "";
		private string m_sFieldName = "";
		private string m_sCompareTo = "";
		/// <summary>
		/// A rule whose Comparison is never set compares by NotEqualTo.
		/// </summary>
		private EnumComparison m_iComparison = EnumComparison.NotEqualTo;
		private bool m_bDiscontinueFormPath;
		/// <summary>
		/// A new rule has no dialog and an empty message.
		/// </summary>
		private EnumDialogType m_iDialogType = EnumDialogType.None;
		private string m_sDialogMessage = "";

		#endregion

		#region Properties

		public bool IsContinuationRule { get{ return m_bIsContinuationRule; } set{ m_bIsContinuationRule = value; } }
		public string FormName { get{ return m_sFormName; } set{ m_sFormName = value; } }
		public string FieldName { get{ return m_sFieldName; } set{ m_sFieldName = value; } }
		public string CompareTo { get{ return m_sCompareTo; } set{ m_sCompareTo = value; } }
		public EnumComparison Comparison { get{ return m_iComparison; } set{ m_iComparison = value; } }
		public bool DiscontinueFormPath { get{ return m_bDiscontinueFormPath; } set{ m_bDiscontinueFormPath = value; } }
		public EnumDialogType DialogType { get{ return m_iDialogType; } set{ m_iDialogType = value; } }
		public string DialogMessage { get{ return m_sDialogMessage; } set{ m_sDialogMessage = value; } }

		#endregion
	}
}
