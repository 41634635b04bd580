using System.ComponentModel;

namespace Bratalin.Forms
{
	/// <summary>
	/// Layout of a form that holds several items (e.g. employees) per page. Expandable in a
	/// property grid.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class MultiFormSection
	{
		#region Members

		private int m_iItemsPerPage;
		private double m_nPageHeight;
		private int m_iSubtotalCount;

		#endregion

		#region Properties

		public int ItemsPerPage { get{ return m_iItemsPerPage; } set{ m_iItemsPerPage = value; } }
		public double PageHeight { get{ return m_nPageHeight; } set{ m_nPageHeight = value; } }
		public int SubtotalCount { get{ return m_iSubtotalCount; } set{ m_iSubtotalCount = value; } }

		#endregion
	}
}
