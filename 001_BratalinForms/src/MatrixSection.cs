/*
 * Holds a field's matrix layout, counts and spacings in form units, as six plain properties with
 * no checks between them. A FormItem_Field owns one instance through its get-only Matrix property.
 */
using System.ComponentModel;

namespace Bratalin.Forms
{
	/// <summary>
	/// Repeats a field in rows and columns, in form units. Expandable in a property grid.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class MatrixSection
	{
		#region Members

		/// <summary>
		/// Counts and spacings start at 0. No value is checked, so zero or negative counts are
		/// stored as given.
		/// </summary>
		private int m_iRowCount;
		private int m_iRowSpacing;
		private int m_iColumnCount;
		private int m_iColumnSpacing;
		private bool m_bUseAlternatePixelHeightPeriod;
		/// <summary>
		/// AlternatePixelHeightPeriod starts at 1, while its Use flag starts false.
		/// </summary>
		private int m_iAlternatePixelHeightPeriod = 1;

		#endregion

		#region Properties

		public int RowCount { get{ return m_iRowCount; } set{ m_iRowCount = value; } }
		public int RowSpacing { get{ return m_iRowSpacing; } set{ m_iRowSpacing = value; } }
		public int ColumnCount { get{ return m_iColumnCount; } set{ m_iColumnCount = value; } }
		public int ColumnSpacing { get{ return m_iColumnSpacing; } set{ m_iColumnSpacing = value; } }
		public bool UseAlternatePixelHeightPeriod { get{ return m_bUseAlternatePixelHeightPeriod; } set{ m_bUseAlternatePixelHeightPeriod = value; } }
		public int AlternatePixelHeightPeriod { get{ return m_iAlternatePixelHeightPeriod; } set{ m_iAlternatePixelHeightPeriod = value; } }

		#endregion
	}
}
