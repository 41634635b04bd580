using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Bratalin.Forms
{
	/// <summary>
	/// How a form takes, carries and imports its data. Expandable in a property grid.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class FormBehaviorSection
	{
		#region Members

		private bool m_bDoMonthlyBreakout;
		private bool m_bDoReorderVertically;
		private bool m_bDoPrintWarning;
		private bool m_bSkipZeroGrossEmployees;
		/// <summary>
		/// When set, numeric values of the form are formatted without thousands separators.
		/// </summary>
		private bool m_bSuppressCommas;
		private bool m_bIsPAYOpcodeSkippable;
		private bool m_bUppercaseAllFields;
		private EnumTotalUIWagesAlternate m_iTotalUIWagesAlternate = EnumTotalUIWagesAlternate.None;
		private InputSection m_oInput = new InputSection();
		private StringCollection m_oCarryFields = new StringCollection();
		/// <summary>
		/// FormImportLink entries, in the order they were read.
		/// </summary>
		private ArrayList m_oImportLinks = new ArrayList();

		#endregion

		#region Properties

		public bool DoMonthlyBreakout { get{ return m_bDoMonthlyBreakout; } set{ m_bDoMonthlyBreakout = value; } }
		public bool DoReorderVertically { get{ return m_bDoReorderVertically; } set{ m_bDoReorderVertically = value; } }
		public bool DoPrintWarning { get{ return m_bDoPrintWarning; } set{ m_bDoPrintWarning = value; } }
		public bool SkipZeroGrossEmployees { get{ return m_bSkipZeroGrossEmployees; } set{ m_bSkipZeroGrossEmployees = value; } }
		public bool SuppressCommas { get{ return m_bSuppressCommas; } set{ m_bSuppressCommas = value; } }
		public bool IsPAYOpcodeSkippable { get{ return m_bIsPAYOpcodeSkippable; } set{ m_bIsPAYOpcodeSkippable = value; } }
		public bool UppercaseAllFields { get{ return m_bUppercaseAllFields; } set{ m_bUppercaseAllFields = value; } }
		public EnumTotalUIWagesAlternate TotalUIWagesAlternate { get{ return m_iTotalUIWagesAlternate; } set{ m_iTotalUIWagesAlternate = value; } }
		public InputSection Input { get{ return m_oInput; } }

		/// <summary>
		/// Gets the names of the fields carried over to the next form.
		/// </summary>
		public StringCollection CarryFields { get{ return m_oCarryFields; } }
		public ArrayList ImportLinks { get{ return m_oImportLinks; } }

		#endregion
	}
}
