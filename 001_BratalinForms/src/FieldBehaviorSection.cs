/*
 * Holds how a field fills, checks and formats its value as plain get/set properties, with no logic
 * linking them. A FormItem_Field owns one instance through its get-only Behavior property, so
 * editors change its members rather than replace it.
 */
using System.ComponentModel;

namespace Bratalin.Forms
{
	/// <summary>
	/// How a field fills, checks and formats its value. Expandable in a property grid.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class FieldBehaviorSection
	{
		#region Members

		private bool m_bInsertZeroIfBlank;
		private bool m_bInsertZeroIfNegative;
		private bool m_bRecalculateIfChanged;
		/// <summary>
		/// AllowUserChange is the only flag that starts true; every other bool here starts false.
		/// </summary>
		private bool m_bAllowUserChange = true;
		private bool m_bFillOnPageOneOnly;
		/// <summary>
		/// GroupSelection starts at None (file value 0) and RangeCheck at NoCheck (file value 1),
		/// the enums' defaults.
		/// </summary>
		private EnumGroupSelection m_iGroupSelection = EnumGroupSelection.None;
		private EnumRangeCheckType m_iRangeCheck = EnumRangeCheckType.NoCheck;
		/// <summary>
		/// Both range variables start empty rather than null. Their setters accept any string, null
		/// included, which then replaces the empty default.
		/// </summary>
		private string m_sRangeCheckVariable1 = "";
		private string m_sRangeCheckVariable2 = "";
		private bool m_bIsRequired;
		private bool m_bUseTwoDigitChecksumMethod;
		private bool m_bWarnIfChecksumFails;
		/// <summary>
		/// ParenthesesIfNegative and AbsoluteValueIfNegative are independent flags. Nothing here
		/// stops both from being set at once; the same holds for InsertZeroIfNegative.
		/// </summary>
		private bool m_bParenthesesIfNegative;
		private bool m_bAbsoluteValueIfNegative;
		/// <summary>
		/// ZeroFill and ZeroFillToLeft are stored separately. Setting ZeroFillToLeft does not set
		/// ZeroFill.
		/// </summary>
		private bool m_bZeroFill;
		private bool m_bZeroFillToLeft;
		private bool m_bIsSeparatedAlphameric;
		private bool m_bLeftAlignSeparatedField;
		private bool m_bCalculateOnceOnly;

		#endregion

		#region Properties

		/// <summary>
		/// Every setter stores its value as given, without validation, and no property affects
		/// another.
		/// </summary>
		public bool InsertZeroIfBlank { get{ return m_bInsertZeroIfBlank; } set{ m_bInsertZeroIfBlank = value; } }
		public bool InsertZeroIfNegative { get{ return m_bInsertZeroIfNegative; } set{ m_bInsertZeroIfNegative = value; } }
		public bool RecalculateIfChanged { get{ return m_bRecalculateIfChanged; } set{ m_bRecalculateIfChanged = value; } }
		public bool AllowUserChange { get{ return m_bAllowUserChange; } set{ m_bAllowUserChange = value; } }
		public bool FillOnPageOneOnly { get{ return m_bFillOnPageOneOnly; } set{ m_bFillOnPageOneOnly = value; } }
		public EnumGroupSelection GroupSelection { get{ return m_iGroupSelection; } set{ m_iGroupSelection = value; } }
		public EnumRangeCheckType RangeCheck { get{ return m_iRangeCheck; } set{ m_iRangeCheck = value; } }
		public string RangeCheckVariable1 { get{ return m_sRangeCheckVariable1; } set{ m_sRangeCheckVariable1 = value; } }
		public string RangeCheckVariable2 { get{ return m_sRangeCheckVariable2; } set{ m_sRangeCheckVariable2 = value; } }
		public bool IsRequired { get{ return m_bIsRequired; } set{ m_bIsRequired = value; } }
		public bool UseTwoDigitChecksumMethod { get{ return m_bUseTwoDigitChecksumMethod; } set{ m_bUseTwoDigitChecksumMethod = value; } }
		public bool WarnIfChecksumFails { get{ return m_bWarnIfChecksumFails; } set{ m_bWarnIfChecksumFails = value; } }
		public bool ParenthesesIfNegative { get{ return m_bParenthesesIfNegative; } set{ m_bParenthesesIfNegative = value; } }
		public bool AbsoluteValueIfNegative { get{ return m_bAbsoluteValueIfNegative; } set{ m_bAbsoluteValueIfNegative = value; } }
		public bool ZeroFill { get{ return m_bZeroFill; } set{ m_bZeroFill = value; } }
		public bool ZeroFillToLeft { get{ return m_bZeroFillToLeft; } set{ m_bZeroFillToLeft = value; } }
		public bool IsSeparatedAlphameric { get{ return m_bIsSeparatedAlphameric; } set{ m_bIsSeparatedAlphameric = value; } }
		public bool LeftAlignSeparatedField { get{ return m_bLeftAlignSeparatedField; } set{ m_bLeftAlignSeparatedField = value; } }
		public bool CalculateOnceOnly { get{ return m_bCalculateOnceOnly; } set{ m_bCalculateOnceOnly = value; } }

		#endregion
	}
}
