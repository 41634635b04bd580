using System.Drawing;

namespace Bratalin.Forms
{
	/// <summary>
	/// One page as PageScrollControl lays it out: the form's size in inches and resolution, and
	/// where the page lies in the control, in pixels.
	/// </summary>
	public class Page
	{
		#region Members

		private int m_iPageIndex;
		private double m_nFormWidth;
		private double m_nFormHeight;
		private int m_iPPIX;
		private int m_iPPIY;
		private int m_iLeft;
		private int m_iTop;
		private int m_iWidth;
		private int m_iHeight;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a page for a form of the given size (inches) and resolution (pixels per
		/// inch), as in its PhysicalCharacteristics.
		/// </summary>
		public Page(double p_nFormWidth, double p_nFormHeight, int p_iPPIX, int p_iPPIY)
		{
			m_nFormWidth = p_nFormWidth;
			m_nFormHeight = p_nFormHeight;
			m_iPPIX = p_iPPIX;
			m_iPPIY = p_iPPIY;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the page's position in its PageArray.
		/// </summary>
		public int PageIndex
		{
			get{ return m_iPageIndex; }
			set{ m_iPageIndex = value; }
		}

		public double FormWidth
		{
			get{ return m_nFormWidth; }
		}

		public double FormHeight
		{
			get{ return m_nFormHeight; }
		}

		public int PPIX
		{
			get{ return m_iPPIX; }
		}

		public int PPIY
		{
			get{ return m_iPPIY; }
		}

		public int Left
		{
			get{ return m_iLeft; }
			set{ m_iLeft = value; }
		}

		public int Top
		{
			get{ return m_iTop; }
			set{ m_iTop = value; }
		}

		public int Width
		{
			get{ return m_iWidth; }
			set{ m_iWidth = value; }
		}

		public int Height
		{
			get{ return m_iHeight; }
			set{ m_iHeight = value; }
		}

		/// <summary>
		/// Gets the page's place in the control, from Left, Top, Width and Height.
		/// </summary>
		public Rectangle Bounds
		{
			get{ return new Rectangle(m_iLeft, m_iTop, m_iWidth, m_iHeight); }
		}

		#endregion
	}
}
