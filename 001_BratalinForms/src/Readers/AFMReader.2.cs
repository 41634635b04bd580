/*
 * Builds a Form object from tab-separated text in which each line begins with a three-letter
 * opcode naming what the rest of the line describes. Both Load overloads reset the instance state,
 * then feed every line, as an array of fields, to _parseLine, which hands it to the matching
 * _import method. Those methods read values by fixed position through the _getImportValue helpers,
 * which fall back to a default when the line is too short to hold that position. Page-level
 * opcodes write onto m_oForm, while AFS, RLZ, CMB, SHP, HLP, LXI and SPC modify the field from the
 * most recent FLD line, so in the input they must come after the FLD line they belong to.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Bratalin.Data;

namespace Bratalin.Forms.Readers
{
	/// <summary>
	/// Gets OpenStream, ReadLine and CloseStream from BratalinReaderV2 and exposes the Load and
	/// LoadMultiple entry points through IFormReader.
	/// </summary>
	public class AFMReader : BratalinReaderV2 , IFormReader
	{
		/// <summary>
		/// The form under construction; each Load replaces it with a new Form, and every _import
		/// method writes into whichever form is current.
		/// </summary>
		private Form m_oForm = null;
		/// <summary>
		/// Target of the field-level opcodes; it is reset to null on each Load so lines from a new
		/// input can never attach to a field from an earlier form.
		/// </summary>
		private FormItem_Field m_oLastField = null;

		public event StatusDelegate OnStatusChange;

		#region IFormReader

		/// <summary>
		/// The returned form is the one assigned to m_oForm here, filled in by _parseFile while the
		/// stream is open; CloseStream runs only after every line has been read.
		/// </summary>
		public Form Load(string p_sLoadPath)
		{
			m_oForm = new Form();
			m_oLastField = null;

			OpenStream(p_sLoadPath, null);
			_parseFile();
			CloseStream();

			return m_oForm;
		}

		/// <summary>
		/// Each element must already be a string[] of fields, since the foreach casts to string[];
		/// an element of any other type throws InvalidCastException, and an empty array throws in
		/// _parseLine when it reads index 0.
		/// </summary>
		public Form Load(ArrayList p_sLines)
		{
			m_oForm = new Form();
			m_oLastField = null;

			foreach(string[] sFields in p_sLines)
			{
				_parseLine(sFields);
			}

			return m_oForm;
		}

		/// <summary>
		/// Always returns a one-element array holding the single form read from the path.
		/// </summary>
		public Form[] LoadMultiple(string p_sLoadPath)
		{
			Form[] oForms = new Form[1];

			oForms[0] = Load(p_sLoadPath);

			return oForms;
		}

		#endregion

		/// <summary>
		/// Reads until ReadLine returns null, so the whole stream is consumed in one call.
		/// </summary>
		private void _parseFile()
		{
			string sLine = "";

			while((sLine = ReadLine()) != null)
			{
				// Split keeps empty entries, so consecutive tabs still yield "" at their positions
				// and later indices stay aligned; for example "DHP\tHelp" becomes ["DHP","Help"],
				// and a blank line becomes [""], which matches no opcode.
				string[] sFields = sLine.Split("\t".ToCharArray());

				_parseLine(sFields);
			}
		}

		#region field grabbers

		/// <summary>
		/// The default applies only when the position is past the end of the array (length 3 and
		/// index 3 gives the default); a present but empty field is still passed to
		/// Conversion.ToInt.
		/// </summary>
		private int _getImportValueInt(string[] p_sFields, int p_iValueField, int p_iDefault)
		{
			if(p_sFields == null || p_sFields.Length <= p_iValueField)
				return p_iDefault;

			return Conversion.ToInt(p_sFields[p_iValueField]);
		}

		private double _getImportValueDouble(string[] p_sFields, int p_iValueField, double p_nDefault)
		{
			if(p_sFields == null || p_sFields.Length <= p_iValueField)
				return p_nDefault;

			return Conversion.ToDouble(p_sFields[p_iValueField]);
		}

		/// <summary>
		/// Returns the raw field text untouched, including an empty string when the field is
		/// present but blank.
		/// </summary>
		private string _getImportValueString(string[] p_sFields, int p_iValueField, string p_sDefault)
		{
			if(p_sFields == null || p_sFields.Length <= p_iValueField)
				return p_sDefault;

			return p_sFields[p_iValueField];
		}

		/// <summary>
		/// Only the exact text "1" counts as true; "0", "true" or " 1" all give false, and the
		/// default is used only when the position is missing.
		/// </summary>
		private bool _getImportValueBool(string[] p_sFields, int p_iValueField, bool p_bDefault)
		{
			if(p_sFields == null || p_sFields.Length <= p_iValueField)
				return p_bDefault;
				
			return p_sFields[p_iValueField] == "1";
		}

		/// <summary>
		/// Accepts only 6- or 8-character text, read as two 2-character pairs and a remainder, so
		/// "03152020" becomes "03/15/2020" for DateTime.Parse under the current culture; any other
		/// length or a parse failure returns the default.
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

				return DateTime.Parse(string.Format("{0}/{1}/{2}", sDate.Substring(0, 2), sDate.Substring(2, 2), sDate.Substring(4)));
			}
			catch
			{
				return p_dDefault;
			}
		}
		#endregion

		/// <summary>
		/// Any first field not listed, including an empty one, is silently ignored, so unknown
		/// opcodes do not stop the load.
		/// </summary>
		private void _parseLine(string[] p_sFields)
		{
			switch(p_sFields[0])
			{
				case "VER": _importVER(p_sFields); break;
				case "CRT": _importCRT(p_sFields); break;
				case "PGP": _importPGP(p_sFields); break;
				case "PGV": _importPGV(p_sFields); break;
				case "DAT": _importDAT(p_sFields); break;
				case "CRY": _importCRY(p_sFields); break;
				case "LKS": _importLKS(p_sFields); break;
				case "DCN": _importDCN(p_sFields); break;
				case "DHP": _importDHP(p_sFields); break;
				case "OPF": _importOPF(p_sFields); break;
				case "LNS": _importLNS(p_sFields); break;
				case "BXS": _importBXS(p_sFields); break;
				case "TXT": _importTXT(p_sFields); break;
				case "FLD": _importFLD(p_sFields); break;
				case "AFS": _importAFS(p_sFields); break;
				case "RLZ": _importRLZ(p_sFields); break;
				case "CMB": _importCMB(p_sFields); break;
				case "SHP": _importSHP(p_sFields); break;
				case "HLP": _importHLP(p_sFields); break;
				case "LXI": _importLXI(p_sFields); break;
				case "SPC": _importSPC(p_sFields); break;
				case "EVI": _importEVI(p_sFields); break;
			}
		}

		#region file opcode parsers

		private void _importVER(string[] p_sFields)
		{
			// Stores the version text as given, or an empty string when the line has no second
			// field.
			m_oForm.FormVersion = _getImportValueString(p_sFields, 1, "");
		}

		/// <summary>
		/// Reads positions 1 to 3 as three separate documentation strings.
		/// </summary>
		private void _importCRT(string[] p_sFields)
		{
			m_oForm.Documentation.ExportedBy	= _getImportValueString(p_sFields, 1, "");
			m_oForm.Documentation.CertifiedBy	= _getImportValueString(p_sFields, 2, "");
			m_oForm.Documentation.SignedOffBy	= _getImportValueString(p_sFields, 3, "");
		}

		/// <summary>
		/// A bare "PGP" line yields an 8.5 by 11 page at 72 in both directions with FormsPerPage 0.
		/// </summary>
		private void _importPGP(string[] p_sFields)
		{
			m_oForm.PhysicalCharacteristics.PageWidth		= _getImportValueDouble(p_sFields, 1, 8.5);
			m_oForm.PhysicalCharacteristics.PageHeight		= _getImportValueDouble(p_sFields, 2, 11);
			m_oForm.PhysicalCharacteristics.PPIX			= _getImportValueInt(p_sFields, 3, 72);
			m_oForm.PhysicalCharacteristics.PPIY			= _getImportValueInt(p_sFields, 4, 72);
			m_oForm.PhysicalCharacteristics.FormsPerPage	= _getImportValueInt(p_sFields, 5, 0);
		}

		/// <summary>
		/// Positions 9, 10, 12 and 15 are not read, and position 16 is handled last as a
		/// continuation form name.
		/// </summary>
		private void _importPGV(string[] p_sFields)
		{
			m_oForm.IsMultiForm							= _getImportValueBool(p_sFields, 1, false);
			m_oForm.MultiForm.ItemsPerPage				= _getImportValueInt(p_sFields, 2, 0);
			m_oForm.MultiForm.PageHeight				= _getImportValueDouble(p_sFields, 3, 8);
			m_oForm.MultiForm.SubtotalCount				= _getImportValueInt(p_sFields, 4, 0);
			m_oForm.Behavior.DoMonthlyBreakout			= _getImportValueBool(p_sFields, 5, false);
			m_oForm.Behavior.DoReorderVertically		= _getImportValueBool(p_sFields, 6, false);
			m_oForm.Behavior.DoPrintWarning				= _getImportValueBool(p_sFields, 7, false);
			m_oForm.Behavior.SkipZeroGrossEmployees		= _getImportValueBool(p_sFields, 8, false);
			m_oForm.Behavior.SuppressCommas				= _getImportValueBool(p_sFields, 11, false);
			// IsPublicForm, IsFormCertified and IsEfileable are stored negated, so a "1" in the
			// line makes them false while "0", other text or an absent field makes them true.
			m_oForm.IsPublicForm						= !_getImportValueBool(p_sFields, 13, false);
			m_oForm.Behavior.IsPAYOpcodeSkippable		= _getImportValueBool(p_sFields, 14, false);
			m_oForm.PreviousPage						= _getImportValueString(p_sFields, 17, "");
			m_oForm.Behavior.UppercaseAllFields			= _getImportValueBool(p_sFields, 18, false);
			m_oForm.VirtualCharacteristics.IsFormCertified		= !_getImportValueBool(p_sFields, 19, false);
			m_oForm.VirtualCharacteristics.FormCertificationLevel	= (EnumFormCertificationLevel)_getImportValueInt(p_sFields, 20, 0);
			m_oForm.VirtualCharacteristics.PauseBeforePrint	= _getImportValueBool(p_sFields, 21, false);
			// The int is cast to the enum without a range check, so whatever number the line holds
			// is stored.
			m_oForm.VirtualCharacteristics.CheckFormType	= (EnumCheckFormType)_getImportValueInt(p_sFields, 22, (int)EnumCheckFormType.FirstCheck);
			m_oForm.VirtualCharacteristics.IsEfileable		= !_getImportValueBool(p_sFields, 23, false);
			m_oForm.VirtualCharacteristics.IsDueDateReceivedDate	= _getImportValueBool(p_sFields, 24, false);

			// continuation form
			string	sFormContName = _getImportValueString(p_sFields, 16, "");
			// Each PGV line with a non-empty position 16 appends another continuation rule, and
			// duplicates are not checked.
			if(sFormContName != "")
			{
				PageRule rule		= new PageRule();
				rule.IsContinuationRule	= true;
				rule.FormName		= sFormContName;
				m_oForm.PageRules.Add(rule);
			}			
		}

		/// <summary>
		/// Absent positions leave the payroll limiter at ByDateOnly, the AUF limiter at NoLimit and
		/// every Requires flag false.
		/// </summary>
		private void _importDAT(string[] p_sFields)
		{
			m_oForm.Behavior.Input.PayrollDateLimiter		= (EnumPayrollDateLimiter)_getImportValueInt(p_sFields, 1, (int)EnumPayrollDateLimiter.ByDateOnly);
			m_oForm.Behavior.Input.AUFDateLimiter			= (EnumAUFDateLimiter)_getImportValueInt(p_sFields, 2, (int)EnumAUFDateLimiter.NoLimit);
			m_oForm.Behavior.Input.RequiresQuarterlyData	= _getImportValueBool(p_sFields, 3, false);
			m_oForm.Behavior.Input.RequiresMonthlyData		= _getImportValueBool(p_sFields, 4, false);
			m_oForm.Behavior.Input.RequiresDailyData		= _getImportValueBool(p_sFields, 5, false);
			m_oForm.Behavior.Input.RequiresMixedAnnualData	= _getImportValueBool(p_sFields, 6, false);
		}

		/// <summary>
		/// Every field after the opcode is appended in order, blank ones included.
		/// </summary>
		private void _importCRY(string[] p_sFields)
		{
			for(int i = 1; i < p_sFields.Length; i++)
			{
				m_oForm.Behavior.CarryFields.Add(p_sFields[i]);
			}
		}

		private void _importLKS( string[] p_sFields )
		{
			// loop through each link
			int iLinkCount = (p_sFields.Length - 1) / 3;
			// Only complete triples are read: 8 fields give (8-1)/3 = 2 links from positions 1 to
			// 6, and position 7 is dropped.
			for(int i = 0; i < iLinkCount; i++)
			{
				FormImportLink link = new FormImportLink();
				link.LinkName		= _getImportValueString(p_sFields, 1+i*3, "");
				link.LinkType		= (EnumImportLinkType)_getImportValueInt(p_sFields, 2+i*3, (int)EnumImportLinkType.PayrollDates);
				link.LinkFieldName	= _getImportValueString(p_sFields, 3+i*3, "");

				m_oForm.Behavior.ImportLinks.Add(link);
			}
		}

		/// <summary>
		/// Positions 3 and 15 are not read; each date is parsed by _getImportValueDate and becomes
		/// DateTime.MinValue when absent or unparsable.
		/// </summary>
		private void _importDCN(string[] p_sFields)
		{
			m_oForm.FormName							= _getImportValueString(p_sFields, 1, "");
			m_oForm.FormTitle							= _getImportValueString(p_sFields, 2, "");

			m_oForm.Documentation.DesignedBy			= _getImportValueString(p_sFields, 4, "");
			m_oForm.Documentation.Notes					= _getImportValueString(p_sFields, 5, "");
			m_oForm.Documentation.InternalVersionMajor	= _getImportValueString(p_sFields, 6, "");
			m_oForm.Documentation.InternalVersionMinor	= _getImportValueString(p_sFields, 7, "");
			m_oForm.Documentation.CreatedDate			= _getImportValueDate(p_sFields, 8, DateTime.MinValue);
			m_oForm.Documentation.LastModifiedDate		= _getImportValueDate(p_sFields, 9, DateTime.MinValue);
			m_oForm.Documentation.ExpirationDate		= _getImportValueDate(p_sFields, 10, DateTime.MinValue);

			// Set to None first so unmatched text leaves None rather than a value from an earlier
			// DCN line.
			m_oForm.Documentation.FormType				= EnumFormType.None;
			// Upper-casing and removing spaces lets "Sales Tax" match "SALESTAX" and "State /
			// SUTA" match "STATE/SUTA".
			switch(_getImportValueString(p_sFields, 11, "").ToUpper().Replace(" ", ""))
			{
				case "FEDERAL": m_oForm.Documentation.FormType = EnumFormType.Federal; break;
				case "STATE": m_oForm.Documentation.FormType = EnumFormType.State; break;
				case "SALESTAX": m_oForm.Documentation.FormType = EnumFormType.SalesTax; break;
				case "LOCAL": m_oForm.Documentation.FormType = EnumFormType.Local; break;
				case "FUTA": m_oForm.Documentation.FormType = EnumFormType.FUTA; break;
				case "SUTA": m_oForm.Documentation.FormType = EnumFormType.SUTA; break;
				case "NEWHIRE": m_oForm.Documentation.FormType = EnumFormType.NewHire; break;
				case "DIRECTDEPOSIT": m_oForm.Documentation.FormType = EnumFormType.DirectDeposit; break;
				case "W2": m_oForm.Documentation.FormType  = EnumFormType.W2; break;
				case "STATE/SUTA": m_oForm.Documentation.FormType  = EnumFormType.StateSUTA; break;

			}
			m_oForm.Documentation.FormState				= _getImportValueString(p_sFields, 12, "");
			m_oForm.Documentation.FormCategory			= (EnumFormCategory)_getImportValueInt(p_sFields, 13, (int)EnumFormCategory.CalcsAndReport);
			m_oForm.Documentation.DistributionDate		= _getImportValueDate(p_sFields, 14, DateTime.MinValue);

			// Read from position 16, which comes after position 15, the one skipped here.
			m_oForm.Behavior.TotalUIWagesAlternate		= (EnumTotalUIWagesAlternate)_getImportValueInt(p_sFields, 16, (int)EnumTotalUIWagesAlternate.None);
		}

		private void _importDHP(string[] p_sFields)
		{
			// A later DHP line overwrites the text from an earlier one.
			m_oForm.HelpText		= _getImportValueString(p_sFields, 1, "");
		}

		/// <summary>
		/// Builds a conditional, non-continuation page rule; it joins PageRules in input order
		/// together with any continuation rules added by PGV.
		/// </summary>
		private void _importOPF(string[] p_sFields)
		{
			PageRule rule		= new PageRule();
			rule.IsContinuationRule	= false;
			rule.FieldName		= _getImportValueString(p_sFields, 1, "");
			rule.CompareTo		= _getImportValueString(p_sFields, 2, "");
			rule.Comparison		= (EnumComparison)_getImportValueInt(p_sFields, 3, (int)EnumComparison.NotEqualTo);
			rule.DiscontinueFormPath = _getImportValueBool(p_sFields, 4, false);
			rule.FormName		= _getImportValueString(p_sFields, 5, "");
			rule.DialogType		= (EnumDialogType)_getImportValueInt(p_sFields, 6, (int)EnumDialogType.None);
			rule.DialogMessage	= _getImportValueString(p_sFields, 7, "");

			m_oForm.PageRules.Add(rule);
		}

		/// <summary>
		/// Coordinates come in Top, Left, Bottom, Right order, unlike BXS, TXT and FLD, which use
		/// Top, Bottom, Left, Right; position 7 is not read and width defaults to 1.
		/// </summary>
		private void _importLNS(string[] p_sFields)
		{
			FormItem_Line line = new FormItem_Line();
			line.LineWidth			= _getImportValueInt(p_sFields, 1, 1);
			line.LineType			= (EnumLineType)_getImportValueInt(p_sFields, 2, (int)EnumLineType.Solid);
			line.Top				= _getImportValueInt(p_sFields, 3, 0);
			line.Left				= _getImportValueInt(p_sFields, 4, 0);
			line.Bottom				= _getImportValueInt(p_sFields, 5, 0);
			line.Right				= _getImportValueInt(p_sFields, 6, 0);
			line.HideOnEntryScreen	= _getImportValueBool(p_sFields, 8, false);
			line.HideOnClientPrintout	= _getImportValueBool(p_sFields, 9, false);
			line.HideOnServerPrintout	= _getImportValueBool(p_sFields, 10, false);

			m_oForm.AddFormItem(line);
		}

		/// <summary>
		/// Position 8 is not read, and the default line width here is 0, not 1 as for LNS.
		/// </summary>
		private void _importBXS(string[] p_sFields)
		{
			FormItem_Rectangle box = new FormItem_Rectangle();
			box.LineWidth			= _getImportValueInt(p_sFields, 1, 0);
			box.LineType			= (EnumRectLineType)_getImportValueInt(p_sFields, 2, (int)EnumRectLineType.Solid);
			box.FillPattern			= (EnumRectFillPattern)_getImportValueInt(p_sFields, 3, (int)EnumRectFillPattern.Transparent);
			box.Top					= _getImportValueInt(p_sFields, 4, 0);
			box.Bottom				= _getImportValueInt(p_sFields, 5, 0);
			box.Left				= _getImportValueInt(p_sFields, 6, 0);
			box.Right				= _getImportValueInt(p_sFields, 7, 0);
			box.HideOnEntryScreen	= _getImportValueBool(p_sFields, 9, false);
			box.HideOnClientPrintout	= _getImportValueBool(p_sFields, 10, false);
			box.HideOnServerPrintout	= _getImportValueBool(p_sFields, 11, false);
			
			m_oForm.AddFormItem(box);
		}

		private void _importTXT(string[] p_sFields)
		{
			// Positions 1, 18 and 23 are not read; font size defaults to 8, FontPlain to true and
			// FontName to "Arial".
			FormItem_Text text = new FormItem_Text();
			// skip some shit
			text.FontSize			= _getImportValueInt(p_sFields, 2, 8);
			text.FontPlain			= _getImportValueBool(p_sFields, 3, true);
			text.FontBold			= _getImportValueBool(p_sFields, 4, false);
			text.FontItalic			= _getImportValueBool(p_sFields, 5, false);
			text.FontUnderline		= _getImportValueBool(p_sFields, 6, false);
			text.FontOutline		= _getImportValueBool(p_sFields, 7, false);
			text.FontShadow			= _getImportValueBool(p_sFields, 8, false);
			text.FontCondensed		= _getImportValueBool(p_sFields, 9, false);
			text.FontExpanded		= _getImportValueBool(p_sFields, 10, false);
			text.Justification		= (EnumJustification)_getImportValueInt(p_sFields, 11, (int)EnumJustification.LeftJustify);
			text.Top				= _getImportValueInt(p_sFields, 12, 0);
			text.Bottom				= _getImportValueInt(p_sFields, 13, 0);
			text.Left				= _getImportValueInt(p_sFields, 14, 0);
			text.Right				= _getImportValueInt(p_sFields, 15, 0);
			text.MaxWidth			= _getImportValueInt(p_sFields, 16, 0);
			text.Inverted			= _getImportValueBool(p_sFields, 17, false);
			text.HideOnEntryScreen	= _getImportValueBool(p_sFields, 19, false);
			text.HideOnClientPrintout	= _getImportValueBool(p_sFields, 20, false);
			text.HideOnServerPrintout	= _getImportValueBool(p_sFields, 21, false);
			text.FontName			= _getImportValueString(p_sFields, 22, "Arial");
			text.Text				= _getImportValueString(p_sFields, 24, "");

			m_oForm.AddFormItem(text);
		}

		private void _importFLD(string[] p_sFields)
		{
			// The widest record: positions 4 and 27 are not read, and most options default to
			// false or 0 when the line is short.
			FormItem_Field field = new FormItem_Field();
			field.FieldName			= _getImportValueString(p_sFields, 1, "");
			field.FieldContents		= (EnumFieldContents)_getImportValueInt(p_sFields, 2, (int)EnumFieldContents.AsReceived);
			field.Justification		= (EnumJustification)_getImportValueInt(p_sFields, 3, (int)EnumJustification.LeftJustify);
			// skip shit
			field.FontSize			= _getImportValueInt(p_sFields, 5, 8);
			field.HideOnEntryScreen	= _getImportValueBool(p_sFields, 6, false);
			field.HideOnClientPrintout	= _getImportValueBool(p_sFields, 7, false);
			field.HideOnServerPrintout	= _getImportValueBool(p_sFields, 8, false);
			field.Behavior.InsertZeroIfBlank	= _getImportValueBool(p_sFields, 9, false);
			field.Behavior.InsertZeroIfNegative	= _getImportValueBool(p_sFields, 10, false);
			field.Behavior.RecalculateIfChanged	= _getImportValueBool(p_sFields, 11, false);
			// Stored negated, so users may change the field unless position 12 is exactly "1".
			field.Behavior.AllowUserChange		= !_getImportValueBool(p_sFields, 12, false);
			field.IsGlobal						= _getImportValueBool(p_sFields, 13, false);
			field.Behavior.FillOnPageOneOnly	= _getImportValueBool(p_sFields, 14, false);
			field.FieldType		= (EnumFieldType)_getImportValueInt(p_sFields, 15, (int)EnumFieldType.Dynamic);
			field.CalcConstant	= _getImportValueString(p_sFields, 16, "");
			field.Behavior.GroupSelection		= (EnumGroupSelection)_getImportValueInt(p_sFields, 17, (int)EnumGroupSelection.None);
			field.Top			= _getImportValueInt(p_sFields, 18, 0);
			field.Bottom		= _getImportValueInt(p_sFields, 19, 0);
			field.Left			= _getImportValueInt(p_sFields, 20, 0);
			field.Right			= _getImportValueInt(p_sFields, 21, 0);
			field.Matrix.RowCount		= _getImportValueInt(p_sFields, 22, 0);
			field.Matrix.RowSpacing		= _getImportValueInt(p_sFields, 23, 0);
			field.Matrix.ColumnCount	= _getImportValueInt(p_sFields, 24, 0);
			field.Matrix.ColumnSpacing	= _getImportValueInt(p_sFields, 25, 0);
			field.Matrix.UseAlternatePixelHeightPeriod	= _getImportValueBool(p_sFields, 26, false);
			// Defaults to 1 rather than 0 when the position is missing.
			field.Matrix.AlternatePixelHeightPeriod	= _getImportValueInt(p_sFields, 28, 1);
			field.Behavior.RangeCheck			= (EnumRangeCheckType)_getImportValueInt(p_sFields, 29, (int)EnumRangeCheckType.NoCheck);
			field.Behavior.RangeCheckVariable1	= _getImportValueString(p_sFields, 30, "");
			field.Behavior.RangeCheckVariable2	= _getImportValueString(p_sFields, 31, "");
			// Negated with a default of true: an absent position gives IsRequired false, "1" gives
			// false, and "0" or any other text gives true.
			field.Behavior.IsRequired			= !_getImportValueBool(p_sFields, 32, true);
			field.IsSingleCharField				= _getImportValueBool(p_sFields, 33, false);
			field.StaticText					= _getImportValueString(p_sFields, 34, "");
			field.FontName						= _getImportValueString(p_sFields, 35, "Arial");
			field.Precision						= _getImportValueInt(p_sFields, 36, 0);
			field.IsHiddenEfileField			= _getImportValueBool(p_sFields, 37, false);
			field.UseMaxCharsForDisplay			= _getImportValueBool(p_sFields, 38, false);
			field.MaxCharsForDisplay			= _getImportValueInt(p_sFields, 39, 0);
			field.UseMaxCharsForStorage			= _getImportValueBool(p_sFields, 40, false);
			field.MaxCharsForStorage			= _getImportValueInt(p_sFields, 41, 0);
			field.TextBoundary					= (EnumTextBoundary)_getImportValueInt(p_sFields, 42, (int)EnumTextBoundary.CharacterBoundary);
			field.Behavior.UseTwoDigitChecksumMethod	= _getImportValueBool(p_sFields, 43, false);
			field.Behavior.WarnIfChecksumFails			= _getImportValueBool(p_sFields, 44, false);
			field.Behavior.ParenthesesIfNegative		= _getImportValueBool(p_sFields, 45, false);
			field.Behavior.AbsoluteValueIfNegative		= _getImportValueBool(p_sFields, 46, false);
			field.Behavior.ZeroFill						= _getImportValueBool(p_sFields, 47, false);
			field.Behavior.ZeroFillToLeft				= _getImportValueBool(p_sFields, 48, false);
			field.Behavior.IsSeparatedAlphameric		= _getImportValueBool(p_sFields, 49, false);
			field.Behavior.LeftAlignSeparatedField		= _getImportValueBool(p_sFields, 50, false);
			field.Behavior.CalculateOnceOnly		= _getImportValueBool(p_sFields, 51, false);
			field.FontPlain		= _getImportValueBool(p_sFields, 52, true);
			field.FontBold		= _getImportValueBool(p_sFields, 53, false);
			field.FontItalic	= _getImportValueBool(p_sFields, 54, false);
			field.FontUnderline	= _getImportValueBool(p_sFields, 55, false);
			field.FontOutline	= _getImportValueBool(p_sFields, 56, false);
			field.FontShadow	= _getImportValueBool(p_sFields, 57, false);
			field.FontCondensed	= _getImportValueBool(p_sFields, 58, false);
			field.FontExpanded	= _getImportValueBool(p_sFields, 59, false);

			m_oForm.AddFormItem(field);

			// Associated and rule fields can modify this object
			m_oLastField = field; 
		}

		/// <summary>
		/// Field-level opcodes seen before any FLD line are dropped without error.
		/// </summary>
		private void _importAFS(string[] p_sFields)
		{
			if(m_oLastField == null)
				return;

			// Every field after the opcode is appended as a name, blank ones included.
			for(int i = 1; i < p_sFields.Length; i++)
			{
				m_oLastField.AssociatedFields.Add(_getImportValueString(p_sFields, i, ""));
			}
		}

		private void _importRLZ(string[] p_sFields)
		{
			if(m_oLastField == null)
				return;

			// Only complete groups of 7 are read: 15 fields give (15-1)/7 = 2 rules from positions
			// 1 to 14, and 10 fields give 1 rule, with positions 8 and 9 dropped.
			int iRuleCount = (p_sFields.Length - 1) / 7;
			for(int i = 0; i < iRuleCount; i++)
			{
				FieldRule rule = new FieldRule();
				rule.FieldName	= _getImportValueString(p_sFields, 1+i*7, "");
				rule.Comparison	= (EnumComparison)_getImportValueInt(p_sFields, 2+i*7, (int)EnumComparison.NotEqualTo);
				rule.CompareTo	= _getImportValueString(p_sFields, 3+i*7, "");
				rule.ThenMethod	= (EnumRuleMethod)_getImportValueInt(p_sFields, 4+i*7, (int)EnumRuleMethod.ValueConstant);
				rule.ThenValue	= _getImportValueString(p_sFields, 5+i*7, "");
				rule.ElseMethod	= (EnumRuleMethod)_getImportValueInt(p_sFields, 6+i*7, (int)EnumRuleMethod.ValueConstant);
				rule.ElseValue	= _getImportValueString(p_sFields, 7+i*7, "");

				m_oLastField.FieldRules.Add(rule);
			}
		}

		/// <summary>
		/// All names on one CMB line go into a single Concatenation, which joins FieldRules in
		/// input order alongside FieldRule entries from RLZ lines.
		/// </summary>
		private void _importCMB(string[] p_sFields)
		{
			if(m_oLastField == null)
				return;

			Concatenation concat = new Concatenation();
			for(int i = 1; i < p_sFields.Length; i++)
			{
				concat.FieldNames.Add(_getImportValueString(p_sFields, i, ""));
			}
			m_oLastField.FieldRules.Add(concat);
		}

		private void _importSHP(string[] p_sFields)
		{
			if(m_oLastField == null)
				return;

			// A second SHP line for the same field replaces the earlier text.
			m_oLastField.ShortHelpText	= _getImportValueString(p_sFields, 1, "");
		}

		private void _importHLP(string[] p_sFields)
		{
			if(m_oLastField == null)
				return;

			// Like SHP, the last HLP line for a field wins.
			m_oLastField.LongHelpText	= _getImportValueString(p_sFields, 1, "");
		}

		private void _importLXI(string[] p_sFields)
		{
			if(m_oLastField == null)
				return;

			// Only complete groups of 4 are read: 9 fields give (9-1)/4 = 2 links from positions 1
			// to 8.
			int iLinkCount	= (p_sFields.Length - 1) / 4;
			for(int i = 0; i < iLinkCount; i++)
			{
				FieldImportLink link	= new FieldImportLink();
				link.LinkName			= _getImportValueString(p_sFields, 1+i*4, "");
				link.LinkType			= (EnumImportLinkType)_getImportValueInt(p_sFields, 2+i*4, (int)EnumImportLinkType.PayrollDates);
				link.DateFrame			= _getImportValueInt(p_sFields, 3+i*4, 0);
				link.InterpretAsQuarter	= _getImportValueBool(p_sFields, 4+i*4, false);

				m_oLastField.FieldImportLinks.Add(link);
			}				
		}

		private void _importSPC(string[] p_sFields)
		{
			if(m_oLastField == null)
				return;

			// StartFromLeft defaults to true while every other spacing value defaults to false or
			// 0.
			m_oLastField.UseCharacterSpacing		= _getImportValueBool(p_sFields, 1, false);
			m_oLastField.Spacing.StartFromLeft		= _getImportValueBool(p_sFields, 2, true);
			m_oLastField.Spacing.CharacterSpacing	= _getImportValueInt(p_sFields, 3, 0);
			m_oLastField.Spacing.ReplaceDecimal		= _getImportValueBool(p_sFields, 4, false);
			m_oLastField.Spacing.DecimalSpacing		= _getImportValueInt(p_sFields, 5, 0);
			m_oLastField.Spacing.SpaceAllPunctuation	= _getImportValueBool(p_sFields, 6, false);
		}

		private void _importEVI(string[] p_sFields)
		{
			// The signature is kept as raw text with no checking.
			m_oForm.FormSignature					= _getImportValueString(p_sFields, 1, "");
		}

		#endregion
	}
}
