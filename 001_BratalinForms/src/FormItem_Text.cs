namespace Bratalin.Forms
{
	/// <summary>
	/// Item that displays text.
	/// </summary>
	public class FormItem_Text : FormItemBase
	{
		#region Members

		/// <summary>
		/// Plain starts true while every style flag starts false. The flags are separate fields, so
		/// setting Bold does not clear Plain; callers keep them consistent.
		/// </summary>
		private bool m_bFontPlain = true;
		private bool m_bFontBold;
		private bool m_bFontItalic;
		private bool m_bFontUnderline;
		private bool m_bFontOutline;
		private bool m_bFontShadow;
		private bool m_bFontCondensed;
		private bool m_bFontExpanded;
		private EnumJustification m_iJustification = EnumJustification.Left;
		/// <summary>
		/// Font name and text start as empty strings rather than null; the setters take any value,
		/// null included.
		/// </summary>
		private string	m_sFontName = "";
		/// <summary>
		/// Font size and maximum width start at zero and are never range-checked, so zero or
		/// negative values pass through to whatever reads them.
		/// </summary>
		private int m_iFontSize;
		private string m_sText = "";
		private int m_iMaxWidth;
		/// <summary>
		/// Inverted starts false, so text is drawn normally until set.
		/// </summary>
		private bool m_bInverted;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the FormItem_Text class.
		/// </summary>
		public FormItem_Text() : base("TEXT") {}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the point size of the text.
		/// </summary>
		public int FontSize
		{
			get{ return m_iFontSize; }
			set{ m_iFontSize = value; }
		}

		/// <summary>
		/// Gets or sets whether or not the font is plain.
		/// </summary>
		public bool FontPlain
		{
			get{ return m_bFontPlain; }
			set{ m_bFontPlain = value; }
		}

		/// <summary>
		/// Gets or sets whether or not the font is bold.
		/// </summary>
		public bool FontBold
		{
			get{ return m_bFontBold; }
			set{ m_bFontBold = value; }
		}

		/// <summary>
		/// Gets or sets whether or not the font is italic.
		/// </summary>
		public bool FontItalic
		{
			get{ return m_bFontItalic; }
			set{ m_bFontItalic = value; }
		}

		/// <summary>
		/// Gets or sets whether or not the font is underlined.
		/// </summary>
		public bool FontUnderline
		{
			get{ return m_bFontUnderline; }
			set{ m_bFontUnderline = value; }
		}

		/// <summary>
		/// Gets or sets whether or not the font is outline.
		/// </summary>
		public bool FontOutline
		{
			get{ return m_bFontOutline; }
			set{ m_bFontOutline = value; }
		}

		/// <summary>
		/// Gets or sets whether or not the font is shadow.
		/// </summary>
		public bool FontShadow
		{
			get{ return m_bFontShadow; }
			set{ m_bFontShadow = value; }
		}

		/// <summary>
		/// Gets or sets whether or not the font is condensed.
		/// </summary>
		public bool FontCondensed
		{
			get{ return m_bFontCondensed; }
			set{ m_bFontCondensed = value; }
		}

		/// <summary>
		/// Gets or sets whether or not the font is expanded.
		/// </summary>
		public bool FontExpanded
		{
			get{ return m_bFontExpanded; }
			set{ m_bFontExpanded = value; }
		}

		/// <summary>
		/// Gets or sets the text alignment setting.
		/// </summary>
		public EnumJustification Justification
		{
			get{ return m_iJustification; }
			set{ m_iJustification = value; }
		}

		/// <summary>
		/// Gets or sets the maximum width to display before truncating text.
		/// </summary>
		public int MaxWidth
		{
			get{ return m_iMaxWidth; }
			set{ m_iMaxWidth = value; }
		}

		/// <summary>
		/// Gets or sets whether or not the itmes should be drawn inverted.  The text
		/// will generally be drawn in white with a black backgroup.
		/// </summary>
		public bool Inverted
		{
			get{ return m_bInverted; }
			set{ m_bInverted = value; }
		}

		/// <summary>
		/// Gets or sets the font name.
		/// </summary>
		public string FontName
		{
			get{ return m_sFontName; }
			set{ m_sFontName = value; }
		}

		/// <summary>
		/// Gets or sets the text to display.
		/// </summary>
		public string Text
		{
			get{ return m_sText; }
			set{ m_sText = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns a string representation for the current object.
		/// </summary>
		/// <returns>Returns a string representation of the object.</returns>
		public override string ToString()
		{
			// Returns a fixed label rather than the text content.
			return "Text";
		}

		#endregion
	}
}
