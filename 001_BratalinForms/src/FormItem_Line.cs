namespace Bratalin.Forms
{
	/// <summary>
	/// Item that draws a line from its top-left to its bottom-right corner.
	/// </summary>
	public class FormItem_Line : FormItemBase
	{
		#region Members

		private int m_iLineWidth = 1;
		private EnumLineType m_iLineType = EnumLineType.Normal;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the FormItem_Line class.
		/// </summary>
		public FormItem_Line() : base("LINE") {}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the width of a solid line, in form units.
		/// </summary>
		public int LineWidth
		{
			get{ return m_iLineWidth; }
			set{ m_iLineWidth = value; }
		}

		/// <summary>
		/// Gets or sets the pen the line is drawn with.
		/// </summary>
		public EnumLineType LineType
		{
			get{ return m_iLineType; }
			set{ m_iLineType = value; }
		}

		#endregion
	}
}
