/*
 * Builds a Form from a tab-separated definition in which the first column of each line is a record
 * tag. _parseLine routes each tag to an importer that sets form-level settings, appends page
 * rules, or adds lines, boxes, text and fields to the form. The tags AFS, RLZ, CMB, SHP, HLP, LXI
 * and SPC act on the field from the latest FLD record, so they only take effect after an FLD line.
 * Both Load overloads reset the shared m_oForm and m_oLastField before parsing. Every column is
 * read through typed helpers that fall back to a default when the column is absent.
 */
using System;
using System.Collections;

namespace Bratalin.Forms.Readers
{
	/// <summary>
	/// Uses the inherited OpenStream, ReadLine and CloseStream for file input. State lives in
	/// instance fields, so one reader builds one form per Load call.
	/// </summary>
	public class AfmReader: BratalinReaderV2, IFormReader
	{
		#region members...
		/// <summary>
		/// Form under construction. Each Load replaces it with a new Form, every importer writes
		/// into it, and the caller gets this same object back.
		/// </summary>
		Form m_oForm;
		/// <summary>
		/// Target of the field-level records. It is set only by _importFLD and cleared by each Load,
		/// so those records are dropped while it is null.
		/// </summary>
		FormItem_Field m_oLastField;
		#endregion

		#region IFormReader Members
		public event StatusDelegate OnStatusChange;

		/// <summary>
		/// Opens the file, parses it line by line into a fresh form, then closes the stream and
		/// returns the form.
		/// </summary>
		public Form Load(string p_sLoadPath)
		{
			m_oForm = new Form();
			// Clearing the last field stops field records near the start of this load from
			// attaching to a field left over from an earlier load.
			m_oLastField = null;
			this.OpenStream(p_sLoadPath, null);
			this._parseFile();

			this.CloseStream();

			return m_oForm;
		}

		/// <summary>
		/// Each element of the list must already be a string array of columns. The foreach casts
		/// every element to string[], so an element of any other type throws InvalidCastException.
		/// An empty array throws in _parseLine, which reads column 0.
		/// </summary>
		public Form Load(ArrayList p_sLines)
		{
			m_oForm = new Form();
			// Clearing the last field here has the same reason as in the file overload.
			m_oLastField = null;
			foreach(string [] s_sFields in p_sLines)
			{
				this._parseLine(s_sFields);
			}
			return m_oForm;
		}

		/// <summary>
		/// Always returns a one-element array holding the result of a single Load.
		/// </summary>
		public Form [] LoadMultiple(string p_sLoadPath)
		{
			return new Form[] {this.Load(p_sLoadPath)};
		}
		#endregion

		#region internal import methods...
		/// <summary>
		/// Reads until ReadLine returns null and dispatches each line as it goes, so records are
		/// applied in file order.
		/// </summary>
		private void _parseFile()
		{
			string s_sLine = "";

			while((s_sLine = this.ReadLine())!= null)
			{
				// Split keeps empty columns, so "A\t\tB" yields three columns with an empty middle
				// one, and every importer depends on these fixed positions. A blank line yields a
				// single empty column, which matches no tag and is ignored.
				string [] s_sFields = s_sLine.Split("\t".ToCharArray());
				this._parseLine(s_sFields);
			}
		}

		#region value casting methods...
		/// <summary>
		/// Each value helper returns the default only when the array is null or too short for the
		/// requested index. For example, with 5 columns, index 5 returns the default. A column that
		/// exists but is empty is still converted, not defaulted.
		/// </summary>
		private int _getImportValueInt(string [] p_sFields, int p_iValueField, int p_iDefault)
		{
			if(p_sFields == null || p_sFields.Length <= p_iValueField)
				return p_iDefault;
			else
				return Bratalin.Data.Conversion.ToInt(p_sFields[p_iValueField]);
		}

		private double _getImportValueDouble(string [] p_sFields, int p_iValueField, double p_nDefault)
		{
			if(p_sFields == null || p_sFields.Length <= p_iValueField)
				return p_nDefault;
			else
				return Bratalin.Data.Conversion.ToDouble(p_sFields[p_iValueField]);
		}

		/// <summary>
		/// An empty column comes back as "", not as the default.
		/// </summary>
		private string _getImportValueString(string [] p_sFields, int p_iValueField, string p_sDefault)
		{
			if(p_sFields == null || p_sFields.Length <= p_iValueField)
				return p_sDefault;
			else
				return p_sFields[p_iValueField];
		}

		/// <summary>
		/// Only the exact text "1" is true, so "0", "", "true" and "Y" are all false. The default
		/// applies only when the column is absent, so a default of true becomes false if the column
		/// is present but empty.
		/// </summary>
		private bool _getImportValueBool(string [] p_sFields, int p_iValueField, bool p_bDefault)
		{
			if(p_sFields == null || p_sFields.Length <= p_iValueField)
				return p_bDefault;
			else
				return p_sFields[p_iValueField] == "1";
		}

		/// <summary>
		/// Splits the column into two characters, two characters and the rest, then joins them with
		/// slashes for DateTime.Parse. For example, "01152020" becomes "01/15/2020" and "011520"
		/// becomes "01/15/20". The parse uses the current culture, so that culture decides which of
		/// the first two pairs is read as the month.
		/// </summary>
		private DateTime _getImportValueDate(string [] p_sFields, int p_iValueField, DateTime p_dDefault)
		{
			if(p_sFields == null || p_sFields.Length <= p_iValueField)
				return p_dDefault;
			else
			{
				try 
				{
					string s_sDateString = p_sFields[p_iValueField];

					// Any other length, including an empty column, returns the default without
					// attempting a parse.
					if(s_sDateString.Length != 6 && s_sDateString.Length != 8)
						return p_dDefault;

					return DateTime.Parse(string.Format("{0}/{1}/{2}",
						s_sDateString.Substring(0, 2),
						s_sDateString.Substring(2, 2),
						s_sDateString.Substring(4)));
				}
				catch
				{
					return p_dDefault;
				}
			}
		}
		#endregion

		#region internal field importers...
		/// <summary>
		/// Tags are matched exactly and case-sensitively. A line with an unknown tag is skipped
		/// without error.
		/// </summary>
		private void _parseLine(string [] p_sFields)
		{
			switch(p_sFields[0])
			{
				case "VER":
					this._importVER(p_sFields);
					break;
				case "CRT":
					this._importCRT(p_sFields);
					break;
				case "PGP":
					this._importPGP(p_sFields);
					break;
				case "PGV":
					this._importPGV(p_sFields);
					break;
				case "DAT":
					this._importDAT(p_sFields);
					break;
				case "CRY":
					this._importCRY(p_sFields);
					break;
				case "LKS":
					this._importLKS(p_sFields);
					break;
				case "DCN":
					this._importDCN(p_sFields);
					break;
				case "DHP":
					this._importDHP(p_sFields);
					break;
				case "OPF":
					this._importOPF(p_sFields);
					break;
				case "LNS":
					this._importLNS(p_sFields);
					break;
				case "BXS":
					this._importBXS(p_sFields);
					break;
				case "TXT":
					this._importTXT(p_sFields);
					break;
				case "FLD":
					this._importFLD(p_sFields);
					break;
				case "AFS":
					this._importAFS(p_sFields);
					break;
				case "RLZ":
					this._importRLZ(p_sFields);
					break;
				case "CMB":
					this._importCMB(p_sFields);
					break;
				case "SHP":
					this._importSHP(p_sFields);
					break;
				case "HLP":
					this._importHLP(p_sFields);
					break;
				case "LXI":
					this._importLXI(p_sFields);
					break;
				case "SPC":
					this._importSPC(p_sFields);
					break;
				case "EVI":
					this._importEVI(p_sFields);
					break;				
			}
		}

		private void _importVER(string [] p_sFields)
		{
			m_oForm.FormVersion = this._getImportValueString(p_sFields, 1, "");
		}
		
		private void _importCRT(string [] p_sFields)
		{
			m_oForm.Documentation.ExportedBy = this._getImportValueString(p_sFields, 1, "");
			m_oForm.Documentation.CertifiedBy = this._getImportValueString(p_sFields, 2, "");
			m_oForm.Documentation.SignedOffBy = this._getImportValueString(p_sFields, 3, "");
		
		}
		
		private void _importPGP(string [] p_sFields)
		{
			// The 8.5 by 11 page size and 72 pixels per inch apply only when those columns are
			// missing from the record.
			m_oForm.PhysicalCharacteristics.PageWidth = this._getImportValueDouble(p_sFields, 1, 8.5);
			m_oForm.PhysicalCharacteristics.PageHeight = this._getImportValueDouble(p_sFields, 2, 11);
			m_oForm.PhysicalCharacteristics.PPIX = this._getImportValueInt(p_sFields, 3, 72);
			m_oForm.PhysicalCharacteristics.PPIY = this._getImportValueInt(p_sFields, 4, 72);
			m_oForm.PhysicalCharacteristics.FormsPerPage = this._getImportValueInt(p_sFields, 5, 0);
		}
		
		/// <summary>
		/// Columns 9, 10, 12 and 15 are not read.
		/// </summary>
		private void _importPGV(string [] p_sFields)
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
			// This flag and the flags at 232 and 236 are inverted. The form property is true
			// unless the column is exactly "1", which includes a record too short to have the
			// column.
			m_oForm.IsPublicForm = !this._getImportValueBool(p_sFields, 13, false);
			m_oForm.Behavior.IsPAYOpcodeSkippable = this._getImportValueBool(p_sFields, 14, false);
			m_oForm.PreviousPage = this._getImportValueString(p_sFields, 17, "");
			m_oForm.Behavior.UppercaseAllFields = this._getImportValueBool(p_sFields, 18, false);
			m_oForm.VirtualCharacteristics.IsFormCertified = !this._getImportValueBool(p_sFields, 19, false);
			m_oForm.VirtualCharacteristics.FormCertificationLevel = (EnumFormCertificationLevel)this._getImportValueInt(p_sFields, 20, 0);
			m_oForm.VirtualCharacteristics.PauseBeforePrint = this._getImportValueBool(p_sFields, 21, false);
			m_oForm.VirtualCharacteristics.CheckFormType = (EnumCheckFormType)this._getImportValueInt(p_sFields, 22, (int)EnumCheckFormType.FirstCheck);
			m_oForm.VirtualCharacteristics.IsEfileable = !this._getImportValueBool(p_sFields, 23, false);
			m_oForm.VirtualCharacteristics.IsDueDateReceivedDate = this._getImportValueBool(p_sFields, 24, false);

			// Column 16 is read last. A non-empty value appends a continuation page rule that
			// names the next form, and every PGV record with a value adds another rule. These
			// rules share PageRules with OPF rules in file order.
			string s_sPageRule = this._getImportValueString(p_sFields, 16, "");

			if(s_sPageRule != "")
			{
				PageRule o_oPageRule = new PageRule();
				o_oPageRule.IsContinuationRule = true;
				o_oPageRule.FormName = s_sPageRule;
				m_oForm.PageRules.Add(o_oPageRule);
			}
		}
		
		private void _importDAT(string [] p_sFields)
		{
			// Casting an int to an enum accepts any number, so a value that matches no named
			// member is stored as is.
			m_oForm.Behavior.Input.PayrollDateLimiter = (EnumPayrollDateLimiter)this._getImportValueInt(p_sFields, 1, (int)EnumPayrollDateLimiter.ByDateOnly);
			m_oForm.Behavior.Input.AUFDateLimiter = (EnumAUFDateLimiter)this._getImportValueInt(p_sFields, 2, (int)EnumAUFDateLimiter.NoLimit);
			m_oForm.Behavior.Input.RequiresQuarterlyData = this._getImportValueBool(p_sFields, 3, false);
			m_oForm.Behavior.Input.RequiresMonthlyData = this._getImportValueBool(p_sFields, 4, false);
			m_oForm.Behavior.Input.RequiresDailyData = this._getImportValueBool(p_sFields, 5, false);
			m_oForm.Behavior.Input.RequiresMixedAnnualData = this._getImportValueBool(p_sFields, 6, false);
		}
		
		/// <summary>
		/// Every column after the record type is added to CarryFields.
		/// </summary>
		private void _importCRY(string [] p_sFields)
		{
			for(int i_iPos = 1; i_iPos < p_sFields.Length; i_iPos++)
			{
				m_oForm.Behavior.CarryFields.Add(p_sFields[i_iPos]);
			}
		}
		
		/// <summary>
		/// Links come in groups of three: name, type and field name. Integer division drops a
		/// partial group. For example, 8 columns leave 7 after the tag, which gives 2 links and
		/// ignores the last column.
		/// </summary>
		private void _importLKS(string [] p_sFields)
		{
			int s_iLinkCount = (p_sFields.Length -1)/3;

			for(int i_iPos = 0; i_iPos < s_iLinkCount; i_iPos++)
			{
				FormImportLink o_oLink = new FormImportLink();

				o_oLink.LinkName = this._getImportValueString(p_sFields, 1 + (i_iPos * 3), "");
				o_oLink.LinkType = (EnumImportLinkType)this._getImportValueInt(p_sFields, 2 + (i_iPos * 3), (int)EnumImportLinkType.PayrollDates);
				o_oLink.LinkFieldName = this._getImportValueString(p_sFields, 3 + (i_iPos * 3), "");
				m_oForm.Behavior.ImportLinks.Add(o_oLink);
			}

		}
		
		/// <summary>
		/// Columns 3 and 15 are not read.
		/// </summary>
		private void _importDCN(string [] p_sFields)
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
			// FormType is reset to None first, so a column that matches no case below leaves None
			// and does not keep an earlier DCN value.
			m_oForm.Documentation.FormType = EnumFormType.None;

			// The text is upper-cased and its spaces are removed before matching. For example,
			// "Sales Tax" becomes "SALESTAX" and "New Hire" becomes "NEWHIRE". The slash in
			// "State/SUTA" is kept.
			switch(this._getImportValueString(p_sFields, 11, "").ToUpper().Replace(" ", ""))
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
		
		private void _importDHP(string [] p_sFields)
		{
			m_oForm.HelpText = this._getImportValueString(p_sFields, 1, "");
		}
		
		/// <summary>
		/// Builds a non-continuation page rule that compares a field against a value, appends it to
		/// PageRules, and keeps records in file order.
		/// </summary>
		private void _importOPF(string [] p_sFields)
		{
			PageRule o_oPageRule = new PageRule();
			
			o_oPageRule.IsContinuationRule = false;
			o_oPageRule.FieldName = this._getImportValueString(p_sFields, 1, "");
			o_oPageRule.CompareTo = this._getImportValueString(p_sFields, 2, "");
			o_oPageRule.Comparison = (EnumComparison)this._getImportValueInt(p_sFields, 3, (int)EnumComparison.NotEqualTo);
			o_oPageRule.DiscontinueFormPath = this._getImportValueBool(p_sFields, 4, false);
			o_oPageRule.FormName = this._getImportValueString(p_sFields, 5, "");
			o_oPageRule.DialogType = (EnumDialogType)this._getImportValueInt(p_sFields, 6, (int)EnumDialogType.None);
			o_oPageRule.DialogMessage = this._getImportValueString(p_sFields, 7, "");

			m_oForm.PageRules.Add(o_oPageRule);
		}
		
		/// <summary>
		/// Column 7 is not read. Coordinates here run Top, Left, Bottom, Right, while BXS uses Top,
		/// Bottom, Left, Right.
		/// </summary>
		private void _importLNS(string [] p_sFields)
		{
			FormItem_Line o_oLine = new FormItem_Line();
			
			o_oLine.LineWidth = this._getImportValueInt(p_sFields, 1, 1);
			o_oLine.LineType = (EnumLineType)this._getImportValueInt(p_sFields, 2, (int)EnumLineType.Solid);
			o_oLine.Top = this._getImportValueInt(p_sFields, 3, 0);
			o_oLine.Left = this._getImportValueInt(p_sFields, 4, 0);
			o_oLine.Bottom = this._getImportValueInt(p_sFields, 5, 0);
			o_oLine.Right = this._getImportValueInt(p_sFields, 6, 0);
			o_oLine.HideOnEntryScreen = this._getImportValueBool(p_sFields, 8, false);
			o_oLine.HideOnClientPrintout = this._getImportValueBool(p_sFields, 9, false);
			o_oLine.HideOnServerPrintout = this._getImportValueBool(p_sFields, 10, false);
			
			m_oForm.AddFormItem(o_oLine);
		}
		
		/// <summary>
		/// The default line width is 0 here but 1 for LNS. Column 8 is not read.
		/// </summary>
		private void _importBXS(string [] p_sFields)
		{
			FormItem_Rectangle o_oRect = new FormItem_Rectangle();

			o_oRect.LineWidth = this._getImportValueInt(p_sFields, 1, 0);
			o_oRect.LineType = (EnumRectLineType)this._getImportValueInt(p_sFields, 2, (int)EnumRectLineType.Solid);
			o_oRect.FillPattern = (EnumRectFillPattern)this._getImportValueInt(p_sFields, 3, (int)EnumRectFillPattern.Transparent);
			o_oRect.Top = this._getImportValueInt(p_sFields, 4, 0);
			o_oRect.Bottom = this._getImportValueInt(p_sFields, 5, 0);
			o_oRect.Left = this._getImportValueInt(p_sFields, 6, 0);
			o_oRect.Right = this._getImportValueInt(p_sFields, 7, 0);

			o_oRect.HideOnEntryScreen = this._getImportValueBool(p_sFields, 9, false);
			o_oRect.HideOnClientPrintout = this._getImportValueBool(p_sFields, 10, false);
			o_oRect.HideOnServerPrintout = this._getImportValueBool(p_sFields, 11, false);
			
			m_oForm.AddFormItem(o_oRect);
		}
		
		/// <summary>
		/// Columns 1, 18 and 23 are not read. FontPlain becomes true only when column 3 is absent.
		/// </summary>
		private void _importTXT(string [] p_sFields)
		{
			FormItem_Text o_oText = new FormItem_Text();
			o_oText.FontSize = this._getImportValueInt(p_sFields, 2, 8);
			o_oText.FontPlain = this._getImportValueBool(p_sFields, 3, true);
			o_oText.FontBold = this._getImportValueBool(p_sFields, 4, false);
			o_oText.FontItalic = this._getImportValueBool(p_sFields, 5, false);
			o_oText.FontUnderline = this._getImportValueBool(p_sFields, 6, false);
			o_oText.FontOutline = this._getImportValueBool(p_sFields,7 , false);
			o_oText.FontShadow = this._getImportValueBool(p_sFields, 8, false);
			o_oText.FontCondensed = this._getImportValueBool(p_sFields, 9, false);
			o_oText.FontExpanded = this._getImportValueBool(p_sFields, 10, false);
			o_oText.Justification = (EnumJustification)this._getImportValueInt(p_sFields, 11, (int)EnumJustification.LeftJustify);
			o_oText.Top = this._getImportValueInt(p_sFields, 12, 0);
			o_oText.Bottom = this._getImportValueInt(p_sFields, 13, 0);
			o_oText.Left = this._getImportValueInt(p_sFields, 14, 0);
			o_oText.Right = this._getImportValueInt(p_sFields, 15, 0);
			o_oText.MaxWidth = this._getImportValueInt(p_sFields, 16, 0);
			o_oText.Inverted = this._getImportValueBool(p_sFields, 17, false);
			o_oText.HideOnEntryScreen = this._getImportValueBool(p_sFields, 19, false);
			o_oText.HideOnClientPrintout = this._getImportValueBool(p_sFields, 20, false);
			o_oText.HideOnServerPrintout = this._getImportValueBool(p_sFields, 21, false);
			o_oText.FontName = this._getImportValueString(p_sFields, 22, "Arial");
			o_oText.Text = this._getImportValueString(p_sFields, 24, "");

			m_oForm.AddFormItem(o_oText);

		}
		
		/// <summary>
		/// Columns 4 and 27 are not read. The font flags sit after the behavior columns, at 52 to
		/// 59.
		/// </summary>
		private void _importFLD(string [] p_sFields)
		{
			FormItem_Field o_oField = new FormItem_Field();

			o_oField.FieldName = this._getImportValueString(p_sFields, 1, "");
			o_oField.FieldContents = (EnumFieldContents)this._getImportValueInt(p_sFields, 2, (int)EnumFieldContents.AsReceived);
			o_oField.Justification = (EnumJustification)this._getImportValueInt(p_sFields, 3, (int)EnumJustification.LeftJustify);
			o_oField.FontSize = this._getImportValueInt(p_sFields, 5, 8);
			o_oField.HideOnEntryScreen = this._getImportValueBool(p_sFields, 6, false);
			o_oField.HideOnClientPrintout = this._getImportValueBool(p_sFields, 7, false);
			o_oField.HideOnServerPrintout = this._getImportValueBool(p_sFields, 8, false);
			o_oField.Behavior.InsertZeroIfBlank = this._getImportValueBool(p_sFields, 9, false);
			o_oField.Behavior.InsertZeroIfNegative = this._getImportValueBool(p_sFields, 10, false);
			o_oField.Behavior.RecalculateIfChanged = this._getImportValueBool(p_sFields, 11, false);
			// A "1" in column 12 locks the field. Any other value, or a missing column, allows
			// changes.
			o_oField.Behavior.AllowUserChange = !this._getImportValueBool(p_sFields, 12, false);
			o_oField.IsGlobal = this._getImportValueBool(p_sFields, 13, false);
			o_oField.Behavior.FillOnPageOneOnly = this._getImportValueBool(p_sFields, 14, false);
			o_oField.FieldType = (EnumFieldType)this._getImportValueInt(p_sFields, 15, (int)EnumFieldType.Dynamic);
			o_oField.CalcConstant = this._getImportValueString(p_sFields, 16, "");
			o_oField.Behavior.GroupSelection = (EnumGroupSelection)this._getImportValueInt(p_sFields, 17, (int)EnumGroupSelection.None);
			o_oField.Top = this._getImportValueInt(p_sFields, 18, 0);
			o_oField.Bottom = this._getImportValueInt(p_sFields, 19, 0);
			o_oField.Left = this._getImportValueInt(p_sFields, 20, 0);
			o_oField.Right = this._getImportValueInt(p_sFields, 21, 0);
			o_oField.Matrix.RowCount = this._getImportValueInt(p_sFields, 22, 0);
			o_oField.Matrix.RowSpacing = this._getImportValueInt(p_sFields, 23, 0);
			o_oField.Matrix.ColumnCount = this._getImportValueInt(p_sFields, 24, 0);
			o_oField.Matrix.ColumnSpacing = this._getImportValueInt(p_sFields, 25, 0);
			o_oField.Matrix.UseAlternatePixelHeightPeriod = this._getImportValueBool(p_sFields, 26, false);
			o_oField.Matrix.AlternatePixelHeightPeriod = this._getImportValueInt(p_sFields, 28, 1);
			o_oField.Behavior.RangeCheck = (EnumRangeCheckType)this._getImportValueInt(p_sFields, 29, (int)EnumRangeCheckType.NoCheck);
			o_oField.Behavior.RangeCheckVariable1 = this._getImportValueString(p_sFields, 30, "");
			o_oField.Behavior.RangeCheckVariable2 = this._getImportValueString(p_sFields, 31, "");
			// The inversion combines with a default of true. A missing column gives !true, so the
			// field is not required. A "1" also gives not required. Any other value present,
			// including an empty one, gives required.
			o_oField.Behavior.IsRequired = !this._getImportValueBool(p_sFields, 32, true);
			o_oField.IsSingleCharField = this._getImportValueBool(p_sFields, 33, false);
			o_oField.StaticText = this._getImportValueString(p_sFields, 34, "");
			o_oField.FontName = this._getImportValueString(p_sFields, 35, "Arial");
			o_oField.Precision = this._getImportValueInt(p_sFields, 36, 0);
			o_oField.IsHiddenEfileField = this._getImportValueBool(p_sFields, 37, false);
			o_oField.UseMaxCharsForDisplay = this._getImportValueBool(p_sFields, 38, false);
			o_oField.MaxCharsForDisplay = this._getImportValueInt(p_sFields, 39, 0);
			o_oField.UseMaxCharsForStorage = this._getImportValueBool(p_sFields, 40, false);
			o_oField.MaxCharsForStorage = this._getImportValueInt(p_sFields, 41, 0);
			o_oField.TextBoundary = (EnumTextBoundary)this._getImportValueInt(p_sFields, 42, (int)EnumTextBoundary.CharacterBoundary);
			o_oField.Behavior.UseTwoDigitChecksumMethod = this._getImportValueBool(p_sFields, 43, false);
			o_oField.Behavior.WarnIfChecksumFails = this._getImportValueBool(p_sFields, 44, false);
			o_oField.Behavior.ParenthesesIfNegative = this._getImportValueBool(p_sFields, 45, false);
			o_oField.Behavior.AbsoluteValueIfNegative = this._getImportValueBool(p_sFields, 46, false);
			o_oField.Behavior.ZeroFill = this._getImportValueBool(p_sFields, 47, false);
			o_oField.Behavior.ZeroFillToLeft = this._getImportValueBool(p_sFields, 48, false);
			o_oField.Behavior.IsSeparatedAlphameric = this._getImportValueBool(p_sFields, 49, false);
			o_oField.Behavior.LeftAlignSeparatedField = this._getImportValueBool(p_sFields, 50, false);
			o_oField.Behavior.CalculateOnceOnly = this._getImportValueBool(p_sFields, 51, false);
			o_oField.FontPlain = this._getImportValueBool(p_sFields, 52, true);
			o_oField.FontBold = this._getImportValueBool(p_sFields, 53, false);
			o_oField.FontItalic = this._getImportValueBool(p_sFields, 54, false);
			o_oField.FontUnderline = this._getImportValueBool(p_sFields, 55, false);
			o_oField.FontOutline = this._getImportValueBool(p_sFields, 56, false);
			o_oField.FontShadow = this._getImportValueBool(p_sFields, 57, false);
			o_oField.FontCondensed = this._getImportValueBool(p_sFields, 58, false);
			o_oField.FontExpanded = this._getImportValueBool(p_sFields, 59, false);

			m_oForm.AddFormItem(o_oField);
			// Set after the field is added, so the records that follow attach to this field until
			// the next FLD line or the next Load.
			m_oLastField = o_oField;
		}
		
		/// <summary>
		/// Each column after the tag is appended in order, with empty columns appended as empty
		/// strings. Every index in the loop is in range, so the helper's default is never used.
		/// </summary>
		private void _importAFS(string [] p_sFields)
		{
			if(this.m_oLastField == null) return;

			for(int i_iPos = 1; i_iPos < p_sFields.Length; i_iPos++)
			{
				m_oLastField.AssociatedFields.Add(this._getImportValueString(p_sFields, i_iPos, ""));
			}
		}
		
		/// <summary>
		/// Rules come in groups of seven: field name, comparison, compare value, then method and
		/// value, else method and value. For example, 15 columns leave 14, which gives 2 rules. Any
		/// leftover columns that do not form a complete group are ignored.
		/// </summary>
		private void _importRLZ(string [] p_sFields)
		{
			if(m_oLastField == null) return;
			int s_iRuleCount = (p_sFields.Length - 1)/7;

			for(int i_iPos = 0; i_iPos < s_iRuleCount; i_iPos++)
			{
				FieldRule o_oRule = new FieldRule();

				o_oRule.FieldName = this._getImportValueString(p_sFields, 1 + (i_iPos * 7), "");
				o_oRule.Comparison = (EnumComparison)this._getImportValueInt(p_sFields, 2 + (i_iPos * 7), (int)EnumComparison.NotEqualTo);
				o_oRule.CompareTo = this._getImportValueString(p_sFields, 3 + (i_iPos * 7), "");
				o_oRule.ThenMethod = (EnumRuleMethod)this._getImportValueInt(p_sFields, 4 + (i_iPos * 7), (int)EnumRuleMethod.ValueConstant);
				o_oRule.ThenValue = this._getImportValueString(p_sFields, 5 + (i_iPos * 7), "");
				o_oRule.ElseMethod = (EnumRuleMethod)this._getImportValueInt(p_sFields, 6 + (i_iPos * 7), (int)EnumRuleMethod.ValueConstant);
				o_oRule.ElseValue = this._getImportValueString(p_sFields, 7 + (i_iPos * 7), "");

				m_oLastField.FieldRules.Add(o_oRule);
			}
		}

		/// <summary>
		/// All columns after the tag become one concatenation. It goes into the same FieldRules
		/// list as the RLZ rules, so the two kinds stay interleaved in file order.
		/// </summary>
		private void _importCMB(string [] p_sFields)
		{
			if(m_oLastField == null) return;

			Concatenation o_oComb = new Concatenation();

			for(int i_iPos = 1; i_iPos < p_sFields.Length; i_iPos++)
			{
				o_oComb.FieldNames.Add(this._getImportValueString(p_sFields, i_iPos, ""));
			}

			m_oLastField.FieldRules.Add(o_oComb);

		}
		
		/// <summary>
		/// A later SHP record for the same field overwrites the earlier text. HLP behaves the same
		/// way for the long help text.
		/// </summary>
		private void _importSHP(string [] p_sFields)
		{
			if(m_oLastField == null) return;

			m_oLastField.ShortHelpText = this._getImportValueString(p_sFields, 1, "");
		}
		
		private void _importHLP(string [] p_sFields)
		{
			if(m_oLastField == null) return;

			m_oLastField.LongHelpText = this._getImportValueString(p_sFields, 1, "");
		}
		
		/// <summary>
		/// Links come in groups of four: name, type, date frame and quarter flag. Integer division
		/// ignores any partial trailing group.
		/// </summary>
		private void _importLXI(string [] p_sFields)
		{
			if(m_oLastField == null) return;

			int s_iLinkCount = (p_sFields.Length -1)/4;

			for(int i_iPos = 0; i_iPos < s_iLinkCount; i_iPos++)
			{
				FieldImportLink o_oLink = new FieldImportLink();

				o_oLink.LinkName = this._getImportValueString(p_sFields, 1 + (i_iPos * 4), "");
				o_oLink.LinkType = (EnumImportLinkType)this._getImportValueInt(p_sFields, 2 + (i_iPos * 4), (int)EnumImportLinkType.PayrollDates);
				o_oLink.DateFrame = this._getImportValueInt(p_sFields, 3 + (i_iPos * 4), 0);
				o_oLink.InterpretAsQuarter = this._getImportValueBool(p_sFields, 4+ (i_iPos * 4), false);
				m_oLastField.FieldImportLinks.Add(o_oLink);
			}
		}
		
		/// <summary>
		/// StartFromLeft is true only when column 2 is missing. A present column that is not "1"
		/// gives false.
		/// </summary>
		private void _importSPC(string [] p_sFields)
		{
			if(m_oLastField == null) return;

			m_oLastField.UseCharacterSpacing = this._getImportValueBool(p_sFields, 1, false);
			m_oLastField.Spacing.StartFromLeft = this._getImportValueBool(p_sFields, 2, true);
			m_oLastField.Spacing.CharacterSpacing = this._getImportValueInt(p_sFields, 3, 0);
			m_oLastField.Spacing.ReplaceDecimal = this._getImportValueBool(p_sFields, 4, false);
			m_oLastField.Spacing.DecimalSpacing = this._getImportValueInt(p_sFields, 5, 0);
			m_oLastField.Spacing.SpaceAllPunctuation = this._getImportValueBool(p_sFields, 6, false);
		}
		
		/// <summary>
		/// Stores column 1 on the form. A later EVI record replaces an earlier one.
		/// </summary>
		private void _importEVI(string [] p_sFields)
		{
			m_oForm.FormSignature = this._getImportValueString(p_sFields, 1, "");
		}
		
		#endregion

		#endregion
	}
}
