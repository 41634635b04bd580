/*
 * Holds one import link of a field as four plain properties. FormItem_Field keeps these entries in
 * its FieldImportLinks list, and the type converter lets a property grid expand each one.
 */
using System.ComponentModel;

namespace Bratalin.Forms
{
	/// <summary>
	/// Imports a field's value from a named source. Expandable in a property grid.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class FieldImportLink
	{
		#region Members

		private string m_sLinkName = "";
		/// <summary>
		/// A new link starts at PayrollDates (file value 0), with DateFrame 0, InterpretAsQuarter
		/// false and an empty LinkName.
		/// </summary>
		private EnumImportLinkType m_iLinkType = EnumImportLinkType.PayrollDates;
		private int m_iDateFrame;
		private bool m_bInterpretAsQuarter;

		#endregion

		#region Properties

		public string LinkName { get{ return m_sLinkName; } set{ m_sLinkName = value; } }
		public EnumImportLinkType LinkType { get{ return m_iLinkType; } set{ m_iLinkType = value; } }
		public int DateFrame { get{ return m_iDateFrame; } set{ m_iDateFrame = value; } }
		public bool InterpretAsQuarter { get{ return m_bInterpretAsQuarter; } set{ m_bInterpretAsQuarter = value; } }

		#endregion
	}
}
