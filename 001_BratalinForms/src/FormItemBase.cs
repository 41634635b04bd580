using System.Drawing;

namespace Bratalin.Forms
{
	/// <summary>
	/// Base of every item placed on a form: its place in form units and where it is hidden.
	/// </summary>
	public abstract class FormItemBase
	{
		#region Members

		private string m_sItemType;
		private int m_iTop;
		private int m_iLeft;
		private int m_iBottom;
		private int m_iRight;
		private bool m_bHideOnEntryScreen;
		private bool m_bHideOnClientPrintout;
		private bool m_bHideOnServerPrintout;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes an item of the given type ("FIELD", "LINE", "RECTANGLE" or "TEXT"), the key
		/// the renderers are looked up by.
		/// </summary>
		protected FormItemBase(string p_sItemType)
		{
			m_sItemType = p_sItemType;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the item's type name.
		/// </summary>
		public string ItemType
		{
			get{ return m_sItemType; }
		}

		public int Top
		{
			get{ return m_iTop; }
			set{ m_iTop = value; }
		}

		public int Left
		{
			get{ return m_iLeft; }
			set{ m_iLeft = value; }
		}

		public int Bottom
		{
			get{ return m_iBottom; }
			set{ m_iBottom = value; }
		}

		public int Right
		{
			get{ return m_iRight; }
			set{ m_iRight = value; }
		}

		/// <summary>
		/// Gets the item's bounds in form units, from Left, Top, Right and Bottom.
		/// </summary>
		public Rectangle Rectangle
		{
			get{ return Rectangle.FromLTRB(m_iLeft, m_iTop, m_iRight, m_iBottom); }
		}

		public bool HideOnEntryScreen
		{
			get{ return m_bHideOnEntryScreen; }
			set{ m_bHideOnEntryScreen = value; }
		}

		public bool HideOnClientPrintout
		{
			get{ return m_bHideOnClientPrintout; }
			set{ m_bHideOnClientPrintout = value; }
		}

		public bool HideOnServerPrintout
		{
			get{ return m_bHideOnServerPrintout; }
			set{ m_bHideOnServerPrintout = value; }
		}

		#endregion
	}
}
