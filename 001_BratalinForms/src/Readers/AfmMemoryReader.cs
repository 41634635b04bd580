/*
 * Builds a Form from tab-separated records, one record per line, each starting with a tag in
 * column 0. Load(byte[]) opens the bytes through the inherited stream helpers, reads them line by
 * line and splits each line on tabs; Load(ArrayList) takes rows that are already split. Both paths
 * send each row to _parseLine, which picks a handler by tag. Each handler copies columns at fixed
 * positions into m_oForm and falls back to a default when the row is too short. Field-level
 * records (AFS, RLZ, CMB, SHP, HLP, LXI, SPC) attach to the field from the latest FLD row, so line
 * order matters.
 */
using System;
using System.Collections;
using System.Data;
using Bratalin.Configuration;
using Bratalin.Data;

namespace Bratalin.Forms.Readers
{
	/// <summary>
	/// Inherits OpenStream, ReadLine and CloseStream from BratalinMemoryReaderV2, and only the
	/// byte-array Load uses them. Of the IFormReader members, only the two Load overloads that take
	/// data in memory build a Form.
	/// </summary>
	public class AfmMemoryReader : BratalinMemoryReaderV2, IFormReader
	{
		public event StatusDelegate OnStatusChange;

		/// <summary>
		/// Target of every handler. Each Load call replaces it with a new Form, so one reader
		/// instance holds the state of a single parse at a time.
		/// </summary>
		private Form m_oForm;
		/// <summary>
		/// The FormItem_Field created by the latest FLD row. It starts as null on each Load, and
		/// until an FLD row is seen, the field-level handlers ignore their rows.
		/// </summary>
		private FormItem_Field m_oLastField;

		/// <summary>
		/// Parses the whole byte array between OpenStream and CloseStream and returns the Form that
		/// the handlers filled.
		/// </summary>
		public Form Load(byte[] fileBytes)
		{
			m_oForm = new Form();
			m_oLastField = null;

			// The stream has to be open before _parseFile, because _parseFile pulls lines through
			// ReadLine.
			OpenStream(fileBytes, null);

			this._parseFile();

			this.CloseStream();

			return m_oForm;
		}

		/// <summary>
		/// Each element must be a string[] whose element 0 is the tag. The foreach casts each
		/// element, so an element of any other type throws InvalidCastException.
		/// </summary>
		public Form Load(ArrayList p_sLines)
		{
			m_oForm = new Form();
			m_oLastField = null;

			foreach(string[] sFields in p_sLines)
				this._parseLine(sFields);

			return m_oForm;
		}

		private void _parseFile()
		{
			string sLine = "";
			// Reads until ReadLine returns null, which is taken as the end of the data.
			while((sLine = this.ReadLine()) != null)
			{
				// Split keeps empty entries, so two tabs in a row still take up one column and
				// later columns keep their positions: "PGP\t\t11" gives ["PGP", "", "11"], and the
				// height stays at index 2. A blank line gives [""], which matches no tag.
				string[] sFields = sLine.Split("\t".ToCharArray());
				this._parseLine(sFields);
			}
		}

		/// <summary>
		/// The getters below share one rule: the default is used only when the array is null or too
		/// short to hold the index. A column that is present but empty is still passed on. For
		/// example, "PGP\t8.5\t11" has three entries, so PPIX at index 3 gets 72.
		/// </summary>
		private int _getImportValueInt(string[] p_sFields, int p_iValueField, int p_iDefault)
		{
			if(p_sFields == null || p_sFields.Length <= p_iValueField)
				return p_iDefault;
			else
				return Conversion.ToInt(p_sFields[p_iValueField]);
		}

		private double _getImportValueDouble(string[] p_sFields, int p_iValueField, double p_nDefault)
		{
			if(p_sFields == null || p_sFields.Length <= p_iValueField)
				return p_nDefault;
			else
				return Conversion.ToDouble(p_sFields[p_iValueField]);
		}

		/// <summary>
		/// Gives the raw column text. An empty column gives "" and not the default.
		/// </summary>
		private string _getImportValueString(string[] p_sFields, int p_iValueField, string p_sDefault)
		{
			if(p_sFields == null || p_sFields.Length <= p_iValueField)
				return p_sDefault;
			else
				return p_sFields[p_iValueField];
		}

		/// <summary>
		/// Only the exact text "1" is true. "0", "", "true" and "Y" are all false, even where the
		/// default is true. Defaults such as FontPlain's true therefore apply only when the row is
		/// too short.
		/// </summary>
		private bool _getImportValueBool(string[] p_sFields, int p_iValueField, bool p_bDefault)
		{
			if(p_sFields == null || p_sFields.Length <= p_iValueField)
				return p_bDefault;
			else if(p_sFields[p_iValueField] == "1")
				return true;
			else
				return false;
		}

		/// <summary>
		/// Takes a 6- or 8-character column, puts slashes after the first and second pairs, and
		/// hands the result to DateTime.Parse under the current culture. For example, "01152020"
		/// becomes "01/15/2020". Any other length, and any parse exception, gives the default,
		/// which callers here set to DateTime.MinValue.
		/// </summary>
		private DateTime _getImportValueDate(string[] p_sFields, int p_iValueField, DateTime p_dDefault)
		{
			if(p_sFields == null || p_sFields.Length <= p_iValueField)
				return p_dDefault;

			try
			{
				string sDate = p_sFields[p_iValueField];
				if(sDate.Length != 6 && sDate.Length != 8)
					return p_dDefault;

				return DateTime.Parse(string.Format("{0}/{1}/{2}", sDate.Substring(0, 2),
					sDate.Substring(2, 2), sDate.Substring(4)));
			}
			catch
			{
				return p_dDefault;
			}
		}

		/// <summary>
		/// Tags that match no case are skipped without error. A null array or an empty array throws
		/// here, but arrays from Split always have at least one element.
		/// </summary>
		private void _parseLine(string[] p_sFields)
		{
			switch(p_sFields[0])
			{
				case "VER":				// Afm File Version.
					this._importVER(p_sFields);
					break;
				case "CRT":				// Questionaire, Final
					this._importCRT(p_sFields);
					break;
				case "PGP":				// Page Parameter Record
					this._importPGP(p_sFields);
					break;
				case "PGV":				// Page Variable Data Record
					this._importPGV(p_sFields);
					break;
				case "DAT":				// Data Segment Selection
					this._importDAT(p_sFields);
					break;
				case "CRY":				// Carried Fields
					this._importCRY(p_sFields);
					break;
				case "LKS":				// Data Interface Start
					this._importLKS(p_sFields);
					break;
				case "DCN":				// Common Source Information
					this._importDCN(p_sFields);
					break;
				case "DHP":				// Data Source Description Start
					this._importDHP(p_sFields);
					break;
				case "OPF":				// Page Rule
					this._importOPF(p_sFields);
					break;
				case "LNS":				// Line
					this._importLNS(p_sFields);
					break;
				case "BXS":				// Box
					this._importBXS(p_sFields);
					break;
				case "TXT":				// Text
					this._importTXT(p_sFields);
					break;
				case "FLD":				// Field
					this._importFLD(p_sFields);
					break;
				case "AFS":				// Associated Fields
					this._importAFS(p_sFields);
					break;
				case "RLZ":				// Field Rules
					this._importRLZ(p_sFields);
					break;
				case "CMB":				// Field Concatenations
					this._importCMB(p_sFields);
					break;
				case "SHP":				// Field Short Help Text
					this._importSHP(p_sFields);
					break;
				case "HLP":				// Field Long Help Text
					this._importHLP(p_sFields);
					break;
				case "LXI":				// Field Import Links
					this._importLXI(p_sFields);
					break;
				case "SPC":				// Field Spacing
					this._importSPC(p_sFields);
					break;
				case "EVI":				// Form Validation Identifier
					this._importEVI(p_sFields);
					break;
			}
		}

		private void _importVER(string[] p_sFields)
		{
			// Column 1 is stored as text and is not parsed.
			m_oForm.FormVersion = this._getImportValueString(p_sFields, 1, "");
		}

		private void _importCRT(string[] p_sFields)
		{
			m_oForm.Documentation.ExportedBy = this._getImportValueString(p_sFields, 1, "");
			m_oForm.Documentation.CertifiedBy = this._getImportValueString(p_sFields, 2, "");
			m_oForm.Documentation.SignedOffBy = this._getImportValueString(p_sFields, 3, "");
		}

		private void _importPGP(string[] p_sFields)
		{
			// When the row is short, the defaults are an 8.5 by 11 page at 72 pixels per inch on
			// both axes, and 0 forms per page.
			m_oForm.PhysicalCharacteristics.PageWidth = this._getImportValueDouble(p_sFields, 1, 8.5);
			m_oForm.PhysicalCharacteristics.PageHeight = this._getImportValueDouble(p_sFields, 2, 11d);
			m_oForm.PhysicalCharacteristics.PPIX = this._getImportValueInt(p_sFields, 3, 72);
			m_oForm.PhysicalCharacteristics.PPIY = this._getImportValueInt(p_sFields, 4, 72);
			m_oForm.PhysicalCharacteristics.FormsPerPage = this._getImportValueInt(p_sFields, 5, 0);
		}

		/// <summary>
		/// Columns 9, 10, 12 and 15 are not read. Columns 13, 19 and 23 are stored negated, so a
		/// missing column sets IsPublicForm, IsFormCertified and IsEfileable to true, and "1" sets
		/// them to false.
		/// </summary>
		private void _importPGV(string[] p_sFields)
		{
			m_oForm.IsMultiForm = this._getImportValueBool(p_sFields, 1, false);
			m_oForm.MultiForm.ItemsPerPage = this._getImportValueInt(p_sFields, 2, 0);
			m_oForm.MultiForm.PageHeight = this._getImportValueDouble(p_sFields, 3, 8);
			m_oForm.MultiForm.SubtotalCount = this._getImportValueInt(p_sFields, 4, 0);
			m_oForm.Behavior.DoMonthlyBreakout = this._getImportValueBool(p_sFields, 5, false);
			m_oForm.Behavior.DoReorderVertically = this._getImportValueBool(p_sFields, 6, false);
			m_oForm.Behavior.DoPrintWarning = this._getImportValueBool(p_sFields, 7, false);
			m_oForm.Behavior.SkipZeroGrossEmployees = this._getImportValueBool(p_sFields, 8, false);
			m_oForm.Behavior.SuppressCommas = this._getImportValueBool(p_sFields, 11, false);
			m_oForm.IsPublicForm = !this._getImportValueBool(p_sFields, 13, false);
			m_oForm.Behavior.IsPAYOpcodeSkippable = this._getImportValueBool(p_sFields, 14, false);
			m_oForm.PreviousPage = this._getImportValueString(p_sFields, 17, "");
			m_oForm.Behavior.UppercaseAllFields = this._getImportValueBool(p_sFields, 18, false);
			m_oForm.VirtualCharacteristics.IsFormCertified = !this._getImportValueBool(p_sFields, 19, false);
			// The int is cast to the enum without a range check, so a number with no matching
			// member is kept as is. The same holds for every enum cast in this class.
			m_oForm.VirtualCharacteristics.FormCertificationLevel = (EnumFormCertificationLevel)this._getImportValueInt(p_sFields, 20, 0);
			m_oForm.VirtualCharacteristics.PauseBeforePrint = this._getImportValueBool(p_sFields, 21, false);
			m_oForm.VirtualCharacteristics.CheckFormType = (EnumCheckFormType)this._getImportValueInt(p_sFields, 22, (int)EnumCheckFormType.FirstCheck);
			m_oForm.VirtualCharacteristics.IsEfileable = !_getImportValueBool(p_sFields, 23, false);
			m_oForm.VirtualCharacteristics.IsDueDateReceivedDate = _getImportValueBool(p_sFields, 24, false);

			// A non-empty column 16 adds a continuation PageRule naming that form. It is appended
			// when this row is parsed, so its place among OPF rules follows the line order.
			string sContinuationRule = this._getImportValueString(p_sFields, 16, "");
			if(sContinuationRule != "")
			{
				PageRule oRule = new PageRule();
				oRule.IsContinuationRule = true;
				oRule.FormName = sContinuationRule;
				m_oForm.PageRules.Add(oRule);
			}
		}

		private void _importDAT(string[] p_sFields)
		{
			// Sets the date limiters and data-frequency flags on Behavior.Input. A short row gets
			// ByDateOnly, NoLimit and false flags.
			m_oForm.Behavior.Input.PayrollDateLimiter = (EnumPayrollDateLimiter)this._getImportValueInt(p_sFields, 1, (int)EnumPayrollDateLimiter.ByDateOnly);
			m_oForm.Behavior.Input.AUFDateLimiter = (EnumAUFDateLimiter)this._getImportValueInt(p_sFields, 2, (int)EnumAUFDateLimiter.NoLimit);
			m_oForm.Behavior.Input.RequiresQuarterlyData = this._getImportValueBool(p_sFields, 3, false);
			m_oForm.Behavior.Input.RequiresMonthlyData = this._getImportValueBool(p_sFields, 4, false);
			m_oForm.Behavior.Input.RequiresDailyData = this._getImportValueBool(p_sFields, 5, false);
			m_oForm.Behavior.Input.RequiresMixedAnnualData = this._getImportValueBool(p_sFields, 6, false);
		}

		/// <summary>
		/// Every column after the tag is added in order.
		/// </summary>
		private void _importCRY(string[] p_sFields)
		{
			// Trailing tabs add empty names. A second CRY row appends to the list and does not
			// replace it.
			for(int i = 1; i < p_sFields.Length; i++)
				m_oForm.Behavior.CarryFields.Add(p_sFields[i]);
		}

		private void _importLKS(string[] p_sFields)
		{
			FormImportLink oLink;
			// Columns after the tag come in groups of three (name, type, field name), and integer
			// division drops a partial group. With 8 entries, (8 - 1) / 3 = 2 links are read from
			// columns 1 to 6, and column 7 is ignored.
			int iLinkCount = (p_sFields.Length - 1) / 3;
			for(int i = 0; i < iLinkCount; i++)
			{
				oLink = new FormImportLink();
				oLink.LinkName = this._getImportValueString(p_sFields, 1 + (i * 3), "");
				oLink.LinkType = (EnumImportLinkType)this._getImportValueInt(p_sFields, 2 + (i * 3), (int)EnumImportLinkType.PayrollDates);
				oLink.LinkFieldName = this._getImportValueString(p_sFields, 3 + (i * 3), "");
				m_oForm.Behavior.ImportLinks.Add(oLink);
			}
		}

		/// <summary>
		/// Columns 3 and 15 are not read. Dates in columns 8, 9, 10 and 14 go through
		/// _getImportValueDate.
		/// </summary>
		private void _importDCN(string[] p_sFields)
		{
			m_oForm.FormName = this._getImportValueString(p_sFields, 1, "");
			m_oForm.FormTitle = this._getImportValueString(p_sFields, 2, "");
			m_oForm.Documentation.DesignedBy = this._getImportValueString(p_sFields, 4, "");
			m_oForm.Documentation.Notes = this._getImportValueString(p_sFields, 5, "");
			m_oForm.Documentation.InternalVersionMajor = this._getImportValueString(p_sFields, 6, "");
			m_oForm.Documentation.InternalVersionMinor = this._getImportValueString(p_sFields, 7, "");
			m_oForm.Documentation.CreatedDate = this._getImportValueDate(p_sFields, 8, DateTime.MinValue);
			m_oForm.Documentation.LastModifiedDate = this._getImportValueDate(p_sFields, 9, DateTime.MinValue);
			m_oForm.Documentation.ExpirationDate = this._getImportValueDate(p_sFields, 10, DateTime.MinValue);

			// Upper-casing the text and removing spaces makes the match ignore case and spacing:
			// "Sales Tax" becomes "SALESTAX", and "State / Suta" becomes "STATE/SUTA". FormType is
			// set to None first, so unmatched text leaves None.
			string sFormType = this._getImportValueString(p_sFields, 11, "").ToUpper().Replace(" ", "");
			m_oForm.Documentation.FormType = EnumFormType.None;
			switch(sFormType)
			{
				case "FEDERAL":
					m_oForm.Documentation.FormType = EnumFormType.Federal;
					break;
				case "STATE":
					m_oForm.Documentation.FormType = EnumFormType.State;
					break;
				case "SALESTAX":
					m_oForm.Documentation.FormType = EnumFormType.SalesTax;
					break;
				case "LOCAL":
					m_oForm.Documentation.FormType = EnumFormType.Local;
					break;
				case "FUTA":
					m_oForm.Documentation.FormType = EnumFormType.FUTA;
					break;
				case "SUTA":
					m_oForm.Documentation.FormType = EnumFormType.SUTA;
					break;
				case "NEWHIRE":
					m_oForm.Documentation.FormType = EnumFormType.NewHire;
					break;
				case "DIRECTDEPOSIT":
					m_oForm.Documentation.FormType = EnumFormType.DirectDeposit;
					break;
				case "W2":
					m_oForm.Documentation.FormType = EnumFormType.W2;
					break;
				case "STATE/SUTA":
					m_oForm.Documentation.FormType = EnumFormType.StateSUTA;
					break;
			}

			m_oForm.Documentation.FormState = this._getImportValueString(p_sFields, 12, "");
			m_oForm.Documentation.FormCategory = (EnumFormCategory)this._getImportValueInt(p_sFields, 13, (int)EnumFormCategory.CalcsAndReport);
			m_oForm.Documentation.DistributionDate = this._getImportValueDate(p_sFields, 14, DateTime.MinValue);
			m_oForm.Behavior.TotalUIWagesAlternate = (EnumTotalUIWagesAlternate)this._getImportValueInt(p_sFields, 16, (int)EnumTotalUIWagesAlternate.None);
		}

		private void _importDHP(string[] p_sFields)
		{
			// Sets the form-level help text. The field-level help comes from SHP and HLP.
			m_oForm.HelpText = this._getImportValueString(p_sFields, 1, "");
		}

		private void _importOPF(string[] p_sFields)
		{
			// Each OPF row appends one non-continuation rule. Rules are not merged or
			// deduplicated.
			PageRule oRule = new PageRule();
			oRule.IsContinuationRule = false;

			oRule.FieldName = this._getImportValueString(p_sFields, 1, "");
			oRule.CompareTo = this._getImportValueString(p_sFields, 2, "");
			oRule.Comparison = (EnumComparison)this._getImportValueInt(p_sFields, 3, (int)EnumComparison.NotEqualTo);
			oRule.DiscontinueFormPath = this._getImportValueBool(p_sFields, 4, false);
			oRule.FormName = this._getImportValueString(p_sFields, 5, "");
			oRule.DialogType = (EnumDialogType)this._getImportValueInt(p_sFields, 6, (int)EnumDialogType.None);
			oRule.DialogMessage = this._getImportValueString(p_sFields, 7, "");

			m_oForm.PageRules.Add(oRule);
		}

		private void _importLNS(string[] p_sFields)
		{
			// Coordinates are read as top, left, bottom, right. BXS uses a different order (top,
			// bottom, left, right), so the two handlers cannot share column indexes. Column 7 is
			// skipped.
			FormItem_Line oItem = new FormItem_Line();

			oItem.LineWidth = this._getImportValueInt(p_sFields, 1, 1);
			oItem.LineType = (EnumLineType)this._getImportValueInt(p_sFields, 2, (int)EnumLineType.Solid);
			oItem.Top = this._getImportValueInt(p_sFields, 3, 0);
			oItem.Left = this._getImportValueInt(p_sFields, 4, 0);
			oItem.Bottom = this._getImportValueInt(p_sFields, 5, 0);
			oItem.Right = this._getImportValueInt(p_sFields, 6, 0);
			oItem.HideOnEntryScreen = this._getImportValueBool(p_sFields, 8, false);
			oItem.HideOnClientPrintout = this._getImportValueBool(p_sFields, 9, false);
			oItem.HideOnServerPrintout = this._getImportValueBool(p_sFields, 10, false);

			m_oForm.AddFormItem(oItem);
		}

		private void _importBXS(string[] p_sFields)
		{
			// A short row gives width 0, unlike LNS, whose default width is 1. Column 8 is
			// skipped.
			FormItem_Rectangle oItem = new FormItem_Rectangle();

			oItem.LineWidth = this._getImportValueInt(p_sFields, 1, 0);
			oItem.LineType = (EnumRectLineType)this._getImportValueInt(p_sFields, 2, (int)EnumRectLineType.Solid);
			oItem.FillPattern = (EnumRectFillPattern)this._getImportValueInt(p_sFields, 3, (int)EnumRectFillPattern.Transparent);
			oItem.Top = this._getImportValueInt(p_sFields, 4, 0);
			oItem.Bottom = this._getImportValueInt(p_sFields, 5, 0);
			oItem.Left = this._getImportValueInt(p_sFields, 6, 0);
			oItem.Right = this._getImportValueInt(p_sFields, 7, 0);
			oItem.HideOnEntryScreen = this._getImportValueBool(p_sFields, 9, false);
			oItem.HideOnClientPrintout = this._getImportValueBool(p_sFields, 10, false);
			oItem.HideOnServerPrintout = this._getImportValueBool(p_sFields, 11, false);

			m_oForm.AddFormItem(oItem);
		}

		private void _importTXT(string[] p_sFields)
		{
			// Columns 1, 18 and 23 are not read. The font name defaults to Arial, and the text
			// comes from column 24.
			FormItem_Text oItem = new FormItem_Text();

			oItem.FontSize = this._getImportValueInt(p_sFields, 2, 8);
			oItem.FontPlain = this._getImportValueBool(p_sFields, 3, true);
			oItem.FontBold = this._getImportValueBool(p_sFields, 4, false);
			oItem.FontItalic = this._getImportValueBool(p_sFields, 5, false);
			oItem.FontUnderline = this._getImportValueBool(p_sFields, 6, false);
			oItem.FontOutline = this._getImportValueBool(p_sFields, 7, false);
			oItem.FontShadow = this._getImportValueBool(p_sFields, 8, false);
			oItem.FontCondensed = this._getImportValueBool(p_sFields, 9, false);
			oItem.FontExpanded = this._getImportValueBool(p_sFields, 10, false);
			oItem.Justification = (EnumJustification)this._getImportValueInt(p_sFields, 11, (int)EnumJustification.LeftJustify);
			oItem.Top = this._getImportValueInt(p_sFields, 12, 0);
			oItem.Bottom = this._getImportValueInt(p_sFields, 13, 0);
			oItem.Left = this._getImportValueInt(p_sFields, 14, 0);
			oItem.Right = this._getImportValueInt(p_sFields, 15, 0);
			oItem.MaxWidth = this._getImportValueInt(p_sFields, 16, 0);
			oItem.Inverted = this._getImportValueBool(p_sFields, 17, false);
			oItem.HideOnEntryScreen = this._getImportValueBool(p_sFields, 19, false);
			oItem.HideOnClientPrintout = this._getImportValueBool(p_sFields, 20, false);
			oItem.HideOnServerPrintout = this._getImportValueBool(p_sFields, 21, false);
			oItem.FontName = this._getImportValueString(p_sFields, 22, "Arial");
			oItem.Text = this._getImportValueString(p_sFields, 24, "");

			m_oForm.AddFormItem(oItem);
		}

		/// <summary>
		/// The widest record; it reads columns 1 to 59 with gaps at 4 and 27. Column 12 is negated,
		/// so a missing column allows user change. Column 32 is negated against a default of true:
		/// a missing column or "1" gives IsRequired false, and any other present value gives true.
		/// </summary>
		private void _importFLD(string[] p_sFields)
		{
			FormItem_Field oItem = new FormItem_Field();

			oItem.FieldName = this._getImportValueString(p_sFields, 1, "");
			oItem.FieldContents = (EnumFieldContents)this._getImportValueInt(p_sFields, 2, (int)EnumFieldContents.AsReceived);
			oItem.Justification = (EnumJustification)this._getImportValueInt(p_sFields, 3, (int)EnumJustification.LeftJustify);
			oItem.FontSize = this._getImportValueInt(p_sFields, 5, 8);
			oItem.HideOnEntryScreen = this._getImportValueBool(p_sFields, 6, false);
			oItem.HideOnClientPrintout = this._getImportValueBool(p_sFields, 7, false);
			oItem.HideOnServerPrintout = this._getImportValueBool(p_sFields, 8, false);
			oItem.Behavior.InsertZeroIfBlank = this._getImportValueBool(p_sFields, 9, false);
			oItem.Behavior.InsertZeroIfNegative = this._getImportValueBool(p_sFields, 10, false);
			oItem.Behavior.RecalculateIfChanged = this._getImportValueBool(p_sFields, 11, false);
			oItem.Behavior.AllowUserChange = !(this._getImportValueBool(p_sFields, 12, false));
			oItem.IsGlobal = this._getImportValueBool(p_sFields, 13, false);
			oItem.Behavior.FillOnPageOneOnly = this._getImportValueBool(p_sFields, 14, false);
			oItem.FieldType = (EnumFieldType)this._getImportValueInt(p_sFields, 15, (int)EnumFieldType.Dynamic);
			oItem.CalcConstant = this._getImportValueString(p_sFields, 16, "");
			oItem.Behavior.GroupSelection = (EnumGroupSelection)this._getImportValueInt(p_sFields, 17, (int)EnumGroupSelection.None);
			oItem.Top = this._getImportValueInt(p_sFields, 18, 0);
			oItem.Bottom = this._getImportValueInt(p_sFields, 19, 0);
			oItem.Left = this._getImportValueInt(p_sFields, 20, 0);
			oItem.Right = this._getImportValueInt(p_sFields, 21, 0);
			oItem.Matrix.RowCount = this._getImportValueInt(p_sFields, 22, 0);
			oItem.Matrix.RowSpacing = this._getImportValueInt(p_sFields, 23, 0);
			oItem.Matrix.ColumnCount = this._getImportValueInt(p_sFields, 24, 0);
			oItem.Matrix.ColumnSpacing = this._getImportValueInt(p_sFields, 25, 0);
			oItem.Matrix.UseAlternatePixelHeightPeriod = this._getImportValueBool(p_sFields, 26, false);
			// The period defaults to 1, not 0, when the row is too short.
			oItem.Matrix.AlternatePixelHeightPeriod = this._getImportValueInt(p_sFields, 28, 1);
			oItem.Behavior.RangeCheck = (EnumRangeCheckType)this._getImportValueInt(p_sFields, 29, (int)EnumRangeCheckType.NoCheck);
			oItem.Behavior.RangeCheckVariable1 = this._getImportValueString(p_sFields, 30, "");
			oItem.Behavior.RangeCheckVariable2 = this._getImportValueString(p_sFields, 31, "");
			oItem.Behavior.IsRequired = !(this._getImportValueBool(p_sFields, 32, true));
			oItem.IsSingleCharField = this._getImportValueBool(p_sFields, 33, false);
			oItem.StaticText = this._getImportValueString(p_sFields, 34, "");
			oItem.FontName = this._getImportValueString(p_sFields, 35, "Arial");
			oItem.Precision = this._getImportValueInt(p_sFields, 36, 0);
			oItem.IsHiddenEfileField = this._getImportValueBool(p_sFields, 37, false);
			oItem.UseMaxCharsForDisplay = this._getImportValueBool(p_sFields, 38, false);
			oItem.MaxCharsForDisplay = this._getImportValueInt(p_sFields, 39, 0);
			oItem.UseMaxCharsForStorage = this._getImportValueBool(p_sFields, 40, false);
			oItem.MaxCharsForStorage = this._getImportValueInt(p_sFields, 41, 0);
			oItem.TextBoundary = (EnumTextBoundary)this._getImportValueInt(p_sFields, 42, (int)EnumTextBoundary.CharacterBoundary);
			oItem.Behavior.UseTwoDigitChecksumMethod = this._getImportValueBool(p_sFields, 43, false);
			oItem.Behavior.WarnIfChecksumFails = this._getImportValueBool(p_sFields, 44, false);
			oItem.Behavior.ParenthesesIfNegative = this._getImportValueBool(p_sFields, 45, false);
			oItem.Behavior.AbsoluteValueIfNegative = this._getImportValueBool(p_sFields, 46, false);
			oItem.Behavior.ZeroFill = this._getImportValueBool(p_sFields, 47, false);
			oItem.Behavior.ZeroFillToLeft = this._getImportValueBool(p_sFields, 48, false);
			oItem.Behavior.IsSeparatedAlphameric = this._getImportValueBool(p_sFields, 49, false);
			oItem.Behavior.LeftAlignSeparatedField = this._getImportValueBool(p_sFields, 50, false);
			oItem.Behavior.CalculateOnceOnly = this._getImportValueBool(p_sFields, 51, false);
			oItem.FontPlain = this._getImportValueBool(p_sFields, 52, true);
			oItem.FontBold = this._getImportValueBool(p_sFields, 53, false);
			oItem.FontItalic = this._getImportValueBool(p_sFields, 54, false);
			oItem.FontUnderline = this._getImportValueBool(p_sFields, 55, false);
			oItem.FontOutline = this._getImportValueBool(p_sFields, 56, false);
			oItem.FontShadow = this._getImportValueBool(p_sFields, 57, false);
			oItem.FontCondensed = this._getImportValueBool(p_sFields, 58, false);
			oItem.FontExpanded = this._getImportValueBool(p_sFields, 59, false);

			m_oForm.AddFormItem(oItem);
			// From here on, AFS, RLZ, CMB, SHP, HLP, LXI and SPC rows update this field, until the
			// next FLD row replaces it.
			m_oLastField = oItem;
		}

		/// <summary>
		/// Appends each column after the tag as an associated field name, including empty ones.
		/// Repeated AFS rows add to the list.
		/// </summary>
		private void _importAFS(string[] p_sFields)
		{
			if(m_oLastField == null)
				return;

			for(int i = 1; i < p_sFields.Length; i++)
				m_oLastField.AssociatedFields.Add(this._getImportValueString(p_sFields, i, ""));
		}

		private void _importRLZ(string[] p_sFields)
		{
			if(m_oLastField == null)
				return;

			FieldRule oRule;
			// Each rule takes seven columns: field, comparison, compare-to, then-method,
			// then-value, else-method, else-value. With 15 entries, (15 - 1) / 7 = 2 rules are
			// read from columns 1 to 14, and a partial group is dropped.
			int iRuleCount = (p_sFields.Length - 1) / 7;
			for(int i = 0; i < iRuleCount; i++)
			{
				oRule = new FieldRule();
				oRule.FieldName = this._getImportValueString(p_sFields, 1 + (i * 7), "");
				oRule.Comparison = (EnumComparison)this._getImportValueInt(p_sFields, 2 + (i * 7), (int)EnumComparison.NotEqualTo);
				oRule.CompareTo = this._getImportValueString(p_sFields, 3 + (i * 7), "");
				oRule.ThenMethod = (EnumRuleMethod)this._getImportValueInt(p_sFields, 4 + (i * 7), (int)EnumRuleMethod.ValueConstant);
				oRule.ThenValue = this._getImportValueString(p_sFields, 5 + (i * 7), "");
				oRule.ElseMethod = (EnumRuleMethod)this._getImportValueInt(p_sFields, 6 + (i * 7), (int)EnumRuleMethod.ValueConstant);
				oRule.ElseValue = this._getImportValueString(p_sFields, 7 + (i * 7), "");
				m_oLastField.FieldRules.Add(oRule);
			}
		}

		private void _importCMB(string[] p_sFields)
		{
			if(m_oLastField == null)
				return;

			// Every column after the tag is added in order. The Concatenation goes into the same
			// FieldRules list as RLZ rules, so the rules keep the order of their lines.
			Concatenation oConcat = new Concatenation();
			for(int i = 1; i < p_sFields.Length; i++)
				oConcat.FieldNames.Add(this._getImportValueString(p_sFields, i, ""));

			m_oLastField.FieldRules.Add(oConcat);
		}

		/// <summary>
		/// Sets the field's short help. A later SHP row for the same field overwrites it.
		/// </summary>
		private void _importSHP(string[] p_sFields)
		{
			if(m_oLastField == null)
				return;

			m_oLastField.ShortHelpText = this._getImportValueString(p_sFields, 1, "");
		}

		/// <summary>
		/// Sets the field's long help. A later HLP row for the same field overwrites it.
		/// </summary>
		private void _importHLP(string[] p_sFields)
		{
			if(m_oLastField == null)
				return;

			m_oLastField.LongHelpText = this._getImportValueString(p_sFields, 1, "");
		}

		private void _importLXI(string[] p_sFields)
		{
			if(m_oLastField == null)
				return;

			FieldImportLink oLink;
			// Each link takes four columns: name, type, date frame, quarter flag. With 9 entries,
			// (9 - 1) / 4 = 2 links are read, and any partial group is dropped.
			int iLinkCount = (p_sFields.Length - 1) / 4;
			for(int i = 0; i < iLinkCount; i++)
			{
				oLink = new FieldImportLink();
				oLink.LinkName = this._getImportValueString(p_sFields, 1 + (i * 4), "");
				oLink.LinkType = (EnumImportLinkType)this._getImportValueInt(p_sFields, 2 + (i * 4), (int)EnumImportLinkType.PayrollDates);
				oLink.DateFrame = this._getImportValueInt(p_sFields, 3 + (i * 4), 0);
				oLink.InterpretAsQuarter = this._getImportValueBool(p_sFields, 4 + (i * 4), false);
				m_oLastField.FieldImportLinks.Add(oLink);
			}
		}

		private void _importSPC(string[] p_sFields)
		{
			if(m_oLastField == null)
				return;

			m_oLastField.UseCharacterSpacing = this._getImportValueBool(p_sFields, 1, false);
			// The default of true applies only to a short row. A present "0" or "" makes
			// StartFromLeft false.
			m_oLastField.Spacing.StartFromLeft = this._getImportValueBool(p_sFields, 2, true);
			m_oLastField.Spacing.CharacterSpacing = this._getImportValueInt(p_sFields, 3, 0);
			m_oLastField.Spacing.ReplaceDecimal = this._getImportValueBool(p_sFields, 4, false);
			m_oLastField.Spacing.DecimalSpacing = this._getImportValueInt(p_sFields, 5, 0);
			m_oLastField.Spacing.SpaceAllPunctuation = this._getImportValueBool(p_sFields, 6, false);
		}

		private void _importEVI(string[] p_sFields)
		{
			// Stores column 1 as the form signature, with no further checks.
			m_oForm.FormSignature = this._getImportValueString(p_sFields, 1, "");
		}

		#region IFormReader Members

		/// <summary>
		/// Loading from a path is not supported here, so callers must pass bytes or split rows to
		/// the other Load overloads.
		/// </summary>
		public Form Load(string p_sLoadPath)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Loading several forms from a path is not supported either and throws
		/// NotSupportedException.
		/// </summary>
		public Form[] LoadMultiple(string p_sLoadPath)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
