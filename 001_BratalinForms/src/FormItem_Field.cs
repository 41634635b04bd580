/*
 * Holds everything about a field item as plain state. FormItemBase supplies the "FIELD" type key
 * and the bounds; the scalar properties carry font, format, size limits and help text; three
 * nested sections and three lists hold behaviour, matrix layout, spacing, associated fields, rules
 * and import links. The section and list properties are get-only, so callers change their contents
 * instead of replacing them, and each instance lives as long as its field. In a property grid,
 * AssociatedFields is edited through the AssociatedFieldsEditor named in its Editor attribute.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing.Design;

namespace Bratalin.Forms
{
	/// <summary>
	/// Item that holds a value: its name, font, format and the rules, links and associated fields
	/// that fill it.
	/// </summary>
	public class FormItem_Field : FormItemBase
	{
		#region Members

		private string m_sFieldName = "";
		/// <summary>
		/// Defaults are the file values AsReceived (1), Left (1), Dynamic (2) and CharacterBoundary
		/// (1). Left and LeftJustify are one value, so either name stores 1.
		/// </summary>
		private EnumFieldContents m_iFieldContents = EnumFieldContents.AsReceived;
		private EnumJustification m_iJustification = EnumJustification.Left;
		private EnumFieldType m_iFieldType = EnumFieldType.Dynamic;
		private EnumTextBoundary m_iTextBoundary = EnumTextBoundary.CharacterBoundary;
		/// <summary>
		/// All text members start empty rather than null, so a new field can be used without null
		/// tests. The setters still accept null.
		/// </summary>
		private string m_sCalcConstant = "";
		private string m_sStaticText = "";
		private string m_sShortHelpText = "";
		private string m_sLongHelpText = "";
		private string m_sFontName = "";
		/// <summary>
		/// FontSize starts at 0, and FontName stays empty until something assigns them.
		/// </summary>
		private int m_iFontSize;
		/// <summary>
		/// FontPlain starts true and every style flag starts false. The flags are independent:
		/// setting FontBold does not clear FontPlain.
		/// </summary>
		private bool m_bFontPlain = true;
		private bool m_bFontBold;
		private bool m_bFontItalic;
		private bool m_bFontUnderline;
		private bool m_bFontOutline;
		private bool m_bFontShadow;
		private bool m_bFontCondensed;
		private bool m_bFontExpanded;
		private bool m_bIsGlobal;
		private bool m_bIsSingleCharField;
		private bool m_bIsHiddenEfileField;
		/// <summary>
		/// Number of decimals shown; value formatting needs it between 0 and 12.
		/// </summary>
		private int m_iPrecision;
		/// <summary>
		/// Each Use flag is stored apart from its count. MaxCharsForDisplay and MaxCharsForStorage
		/// start at 0 and keep whatever is set, whatever the flag says.
		/// </summary>
		private bool m_bUseMaxCharsForDisplay;
		private int m_iMaxCharsForDisplay;
		private bool m_bUseMaxCharsForStorage;
		private int m_iMaxCharsForStorage;
		private bool m_bUseCharacterSpacing;
		/// <summary>
		/// The three sections and three lists are created with the field, so their getters never
		/// return null.
		/// </summary>
		private FieldBehaviorSection m_oBehavior = new FieldBehaviorSection();
		private MatrixSection m_oMatrix = new MatrixSection();
		private SpacingSection m_oSpacing = new SpacingSection();
		private StringCollection m_oAssociatedFields = new StringCollection();
		/// <summary>
		/// FieldRule and Concatenation entries, in the order they were read.
		/// </summary>
		private ArrayList m_oFieldRules = new ArrayList();
		/// <summary>
		/// FieldImportLinks is an untyped ArrayList, so nothing here stops other objects from being
		/// added; code reading it has to cast each entry.
		/// </summary>
		private ArrayList m_oFieldImportLinks = new ArrayList();

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the FormItem_Field class.
		/// </summary>
		public FormItem_Field() : base("FIELD") {}

		#endregion

		#region Properties

		/// <summary>
		/// Form.GetField compares this name exactly, case and spaces included. If two fields share
		/// a name, only the first one in FormItems is found.
		/// </summary>
		public string FieldName { get{ return m_sFieldName; } set{ m_sFieldName = value; } }
		public EnumFieldContents FieldContents { get{ return m_iFieldContents; } set{ m_iFieldContents = value; } }
		public EnumJustification Justification { get{ return m_iJustification; } set{ m_iJustification = value; } }
		public EnumFieldType FieldType { get{ return m_iFieldType; } set{ m_iFieldType = value; } }
		public EnumTextBoundary TextBoundary { get{ return m_iTextBoundary; } set{ m_iTextBoundary = value; } }
		public string CalcConstant { get{ return m_sCalcConstant; } set{ m_sCalcConstant = value; } }
		public string StaticText { get{ return m_sStaticText; } set{ m_sStaticText = value; } }
		public string ShortHelpText { get{ return m_sShortHelpText; } set{ m_sShortHelpText = value; } }
		public string LongHelpText { get{ return m_sLongHelpText; } set{ m_sLongHelpText = value; } }
		public string FontName { get{ return m_sFontName; } set{ m_sFontName = value; } }
		public int FontSize { get{ return m_iFontSize; } set{ m_iFontSize = value; } }
		public bool FontPlain { get{ return m_bFontPlain; } set{ m_bFontPlain = value; } }
		public bool FontBold { get{ return m_bFontBold; } set{ m_bFontBold = value; } }
		public bool FontItalic { get{ return m_bFontItalic; } set{ m_bFontItalic = value; } }
		public bool FontUnderline { get{ return m_bFontUnderline; } set{ m_bFontUnderline = value; } }
		public bool FontOutline { get{ return m_bFontOutline; } set{ m_bFontOutline = value; } }
		public bool FontShadow { get{ return m_bFontShadow; } set{ m_bFontShadow = value; } }
		public bool FontCondensed { get{ return m_bFontCondensed; } set{ m_bFontCondensed = value; } }
		public bool FontExpanded { get{ return m_bFontExpanded; } set{ m_bFontExpanded = value; } }
		public bool IsGlobal { get{ return m_bIsGlobal; } set{ m_bIsGlobal = value; } }
		public bool IsSingleCharField { get{ return m_bIsSingleCharField; } set{ m_bIsSingleCharField = value; } }
		public bool IsHiddenEfileField { get{ return m_bIsHiddenEfileField; } set{ m_bIsHiddenEfileField = value; } }
		/// <summary>
		/// The setter does not enforce the 0–12 range, so an out-of-range value is stored as given.
		/// </summary>
		public int Precision { get{ return m_iPrecision; } set{ m_iPrecision = value; } }
		public bool UseMaxCharsForDisplay { get{ return m_bUseMaxCharsForDisplay; } set{ m_bUseMaxCharsForDisplay = value; } }
		public int MaxCharsForDisplay { get{ return m_iMaxCharsForDisplay; } set{ m_iMaxCharsForDisplay = value; } }
		public bool UseMaxCharsForStorage { get{ return m_bUseMaxCharsForStorage; } set{ m_bUseMaxCharsForStorage = value; } }
		public int MaxCharsForStorage { get{ return m_iMaxCharsForStorage; } set{ m_iMaxCharsForStorage = value; } }
		public bool UseCharacterSpacing { get{ return m_bUseCharacterSpacing; } set{ m_bUseCharacterSpacing = value; } }

		/// <summary>
		/// These getters always return the instances made at construction.
		/// </summary>
		public FieldBehaviorSection Behavior { get{ return m_oBehavior; } }
		public MatrixSection Matrix { get{ return m_oMatrix; } }
		public SpacingSection Spacing { get{ return m_oSpacing; } }

		/// <summary>
		/// Gets the names of the fields associated with this one.
		/// </summary>
		[Editor(typeof(AssociatedFieldsEditor), typeof(UITypeEditor))]
		public StringCollection AssociatedFields { get{ return m_oAssociatedFields; } }

		/// <summary>
		/// Gets the field's FieldRule and Concatenation entries.
		/// </summary>
		public ArrayList FieldRules { get{ return m_oFieldRules; } }

		/// <summary>
		/// Gets the field's FieldImportLink entries.
		/// </summary>
		public ArrayList FieldImportLinks { get{ return m_oFieldImportLinks; } }

		#endregion
	}
}
