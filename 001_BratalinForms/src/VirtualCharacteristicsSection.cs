/*
 * Keeps a form's certification, printing and e-filing settings as plain properties with no checks
 * and no link between them.
 */
using System.ComponentModel;

namespace Bratalin.Forms
{
	/// <summary>
	/// Certification, printing and e-filing settings of a form. Expandable in a property grid.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class VirtualCharacteristicsSection
	{
		#region Members

		private bool m_bIsFormCertified;
		/// <summary>
		/// Starts at the enum's zero value, and clearing IsFormCertified leaves it unchanged.
		/// </summary>
		private EnumFormCertificationLevel m_iFormCertificationLevel;
		private bool m_bPauseBeforePrint;
		/// <summary>
		/// FirstCheck by default, while every other setting starts false or at zero.
		/// </summary>
		private EnumCheckFormType m_iCheckFormType = EnumCheckFormType.FirstCheck;
		private bool m_bIsEfileable;
		/// <summary>
		/// Both e-filing flags are set independently of each other.
		/// </summary>
		private bool m_bIsDueDateReceivedDate;

		#endregion

		#region Properties

		public bool IsFormCertified { get{ return m_bIsFormCertified; } set{ m_bIsFormCertified = value; } }
		public EnumFormCertificationLevel FormCertificationLevel { get{ return m_iFormCertificationLevel; } set{ m_iFormCertificationLevel = value; } }
		public bool PauseBeforePrint { get{ return m_bPauseBeforePrint; } set{ m_bPauseBeforePrint = value; } }
		public EnumCheckFormType CheckFormType { get{ return m_iCheckFormType; } set{ m_iCheckFormType = value; } }
		public bool IsEfileable { get{ return m_bIsEfileable; } set{ m_bIsEfileable = value; } }
		public bool IsDueDateReceivedDate { get{ return m_bIsDueDateReceivedDate; } set{ m_bIsDueDateReceivedDate = value; } }

		#endregion
	}
}
