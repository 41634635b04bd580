using System.ComponentModel;
using System.Drawing;

namespace Bratalin.Forms
{
	/// <summary>
	/// Item that defines a rectangle.
	/// </summary>
	public class FormItem_Rectangle : FormItemBase
	{
		#region Members

		/// <summary>
		/// Starts as a normal line with no fill; the line width field starts at zero until set.
		/// </summary>
		private EnumRectLineType m_iLineType = EnumRectLineType.Normal;
		/// <summary>
		/// Not range-checked here, so zero or a negative width is stored as given.
		/// </summary>
		private int m_iLineWidth;
		private EnumRectFillPattern m_iFillPattern = EnumRectFillPattern.None;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the FormItem_Rectangle class.
		/// </summary>
		public FormItem_Rectangle() : base("RECTANGLE") {}

		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets he line width applied to the rectangle.
		/// </summary>
		[Description("Line width")]
		[Category("Appearance")]
		public int LineWidth
		{
			get { return m_iLineWidth; }
			set { m_iLineWidth = value; }
		}

		/// <summary>
		/// Gets or sets the type of line to be drawn for the rectangle.
		/// </summary>
		[Description("Line type")]
		[Category("Appearance")]
		public EnumRectLineType LineType
		{
			get { return m_iLineType; }
			set { m_iLineType = value; }
		}

		/// <summary>
		/// Gets or sets the fill pattern to be applied to the rectangle.
		/// </summary>
		[Description("Fill pattern")]
		[Category("Appearance")]
		public EnumRectFillPattern FillPattern
		{
			get { return m_iFillPattern; }
			set { m_iFillPattern = value; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns a string representation of the object.
		/// </summary>
		/// <returns>The string representation of the object.</returns>
		public override string ToString()
		{
			// Returns a fixed label, so every rectangle shows the same text no matter its
			// settings.
			return "Rectangle";
		}
		#endregion
	}
}
