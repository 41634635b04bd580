/*
 * Holds one conditional rule of a field: the field compared, the comparison and its operand, and a
 * method and value for each of the then and else branches. These entries share a FormItem_Field's
 * FieldRules list with Concatenation entries, so code reading that list must test each entry's
 * type.
 */
namespace Bratalin.Forms
{
	/// <summary>
	/// Sets a field from the then or else value, depending on how another field compares.
	/// </summary>
	public class FieldRule
	{
		#region Members

		private string m_sFieldName = "";
		/// <summary>
		/// Defaults are the file values 0 (NotEqualTo) and 1 (ValueConstant) for both branches, and
		/// every string starts empty rather than null.
		/// </summary>
		private EnumComparison m_iComparison = EnumComparison.NotEqualTo;
		private string m_sCompareTo = "";
		private EnumRuleMethod m_iThenMethod = EnumRuleMethod.ValueConstant;
		private string m_sThenValue = "";
		private EnumRuleMethod m_iElseMethod = EnumRuleMethod.ValueConstant;
		private string m_sElseValue = "";

		#endregion

		#region Properties

		public string FieldName { get{ return m_sFieldName; } set{ m_sFieldName = value; } }
		public EnumComparison Comparison { get{ return m_iComparison; } set{ m_iComparison = value; } }
		public string CompareTo { get{ return m_sCompareTo; } set{ m_sCompareTo = value; } }
		public EnumRuleMethod ThenMethod { get{ return m_iThenMethod; } set{ m_iThenMethod = value; } }
		public string ThenValue { get{ return m_sThenValue; } set{ m_sThenValue = value; } }
		public EnumRuleMethod ElseMethod { get{ return m_iElseMethod; } set{ m_iElseMethod = value; } }
		public string ElseValue { get{ return m_sElseValue; } set{ m_sElseValue = value; } }

		#endregion
	}
}
