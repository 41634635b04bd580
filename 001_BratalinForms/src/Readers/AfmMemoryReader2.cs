/*
 * Builds a Form object model from a tab-separated text stream. Load creates an empty Form, and
 * _parseFile reads the stream line by line and splits each line on tabs. _parseLine then sends the
 * fields to an opcode handler chosen by the first field. Each handler reads values by position
 * through the _getImportValue* helpers, which supply a default when a position is past the end of
 * the line. The order of lines matters: field-level opcodes (AFS, RLZ, CMB, SHP, HLP, LXI, SPC)
 * attach their data to whichever FLD line came most recently, which is tracked in m_oLastField.
 */
using System;
using System.IO;
using Bratalin.Data;
using Bratalin.Forms;

namespace Bratalin.Forms.Readers
{
	/// <summary>
	/// Imports an ASCII .AFM form into the FormDoc format.
	/// </summary>
	public class AfmMemoryReader2 : IFormReader
	{
		/// <summary>
		/// Stream to the .AFM.
		/// </summary>
		Stream m_stream;

		/// <summary>
		/// Form currently being imported.
		/// </summary>
		Form m_oForm;

		/// <summary>
		/// Most recent field created by an FLD line; it stays null until the first FLD is read.
		/// Field-level opcodes that arrive while it is null are ignored. It is not reset between
		/// loads.
		/// </summary>
		FormItem_Field m_oLastField;

		/// <summary>
		/// Creates an .AFM reader.
		/// </summary>
		/// <param name="stream">Stream to the .AFM.</param>
		public AfmMemoryReader2(Stream stream)
		{
			// The stream is only stored here; nothing is read until Load is called.
			m_stream = stream;
		}

		/// <summary>
		/// Occurs when the status changes.
		/// </summary>
		public event StatusDelegate OnStatusChange;

		/// <summary>
		/// Loads the form from the stream.
		/// </summary>
		public Form Load()
		{

			//Create a new form
			m_oForm = new Form();

			//Parse the file
			_parseFile();

			//Return the form
			return m_oForm;
		}

		#region Private routines [File parsing]

		/// <summary>
		/// Parses the file to be read in.
		/// </summary>
		private void _parseFile()
		{
			// Disposing the StreamReader also closes m_stream, so an instance can load only once.
			// The stream should be open and positioned at the first line.
			using (StreamReader reader = new StreamReader(m_stream))
			{
				while(!reader.EndOfStream)
				{
					string line = reader.ReadLine();
					// Split always returns at least one element, so _parseLine can read index 0
					// safely. An empty line becomes a single empty field and matches no opcode.
					// For example, "DHP\tSome help" gives ["DHP", "Some help"].
					string[] flds = line.Split("\t".ToCharArray());
					_parseLine(flds);
				}

			}


		}

		/// <summary>
		/// Index 0 holds the opcode, so value positions start at 1. A position that exists but is
		/// empty is still passed to Conversion.ToInt. The default is used only when the array is
		/// null or too short.
		/// </summary>
		private int _getImportValueInt(string[] p_sFields, int p_iValueField, int p_iDefault)
		{
			if ((p_sFields != null) && (p_sFields.Length > p_iValueField))
				return Conversion.ToInt(p_sFields[p_iValueField]);
			else
				return p_iDefault;
		}

		/// <summary>
		/// Same rule as the int helper: the default applies only when the position is missing, not
		/// when it is empty.
		/// </summary>
		private double _getImportValueDouble(string[] p_sFields, int p_iValueField, double p_nDefault)
		{
			if ((p_sFields != null) && (p_sFields.Length > p_iValueField))
				return Conversion.ToDouble(p_sFields[p_iValueField]);
			else
				return p_nDefault;
		}

		/// <summary>
		/// A present but empty field returns "" rather than p_sDefault. For example, TXT's font
		/// name stays "" instead of "Arial" when position 22 exists but is blank.
		/// </summary>
		private string _getImportValueString(string[] p_sFields, int p_iValueField, string p_sDefault)
		{
			if ((p_sFields != null) && (p_sFields.Length > p_iValueField))
				return p_sFields[p_iValueField];
			else
				return p_sDefault;
		}

		/// <summary>
		/// Only the exact text "1" counts as true. "0", "true", " 1" and an empty field all give
		/// false. The default is used only when the position is missing.
		/// </summary>
		private bool _getImportValueBool(string[] p_sFields, int p_iValueField, bool p_bDefault)
		{
			if ((p_sFields != null) && (p_sFields.Length > p_iValueField))
				return p_sFields[p_iValueField] == "1" ? true : false;
			else
				return p_bDefault;
		}

		/// <summary>
		/// Accepts only 6- or 8-character values and inserts slashes after the second and fourth
		/// characters. For example, "01022003" becomes "01/02/2003" and "010203" becomes
		/// "01/02/03". The result goes to DateTime.Parse, so the current culture decides which part
		/// is month and which is day.
		/// </summary>
		private DateTime _getImportValueDate(string[] p_sFields, int p_iValueField, DateTime p_dDefault)
		{
			if ((p_sFields != null) && (p_sFields.Length > p_iValueField))
			{
				try
				{
					string imp = p_sFields[p_iValueField];
					
					// Any other length, and any parse failure caught below, gives p_dDefault
					// instead of an exception.
					if ((imp.Length != 6) && (imp.Length != 8))
						return p_dDefault;
					else
						return DateTime.Parse(string.Format("{0}/{1}/{2}",imp.Substring(0,2),imp.Substring(2,2),imp.Substring(4)));
				}
				catch
				{
					return p_dDefault;
				}
			}
			else
				return p_dDefault;

		}

		private void _parseLine(string[] p_sFields)
		{
			// Lines whose first field is not a known opcode fall through the switch and are
			// ignored. Matching is case-sensitive.
			switch (p_sFields[0])
			{
				case "VER":
					_importVER(p_sFields);
					break;
				case "CRT":
					_importCRT(p_sFields);
					break;
				case "PGP":
					_importPGP(p_sFields);
					break;
				case "PGV":
					_importPGV(p_sFields);
					break;
				case "DAT":
					_importDAT(p_sFields);
					break;
				case "CRY":
					_importCRY(p_sFields);
					break;
				case "LKS":
					_importLKS(p_sFields);
					break;
				case "DCN":
					_importDCN(p_sFields);
					break;
				case "DHP":
					_importDHP(p_sFields);
					break;
				case "OPF":
					_importOPF(p_sFields);
					break;
				case "LNS":
					_importLNS(p_sFields);
					break;
				case "BXS":
					_importBXS(p_sFields);
					break;
				case "TXT":
					_importTXT(p_sFields);
					break;
				case "FLD":
					_importFLD(p_sFields);
					break;
				case "AFS":
					_importAFS(p_sFields);
					break;
				case "RLZ":
					_importRLZ(p_sFields);
					break;
				case "CMB":
					_importCMB(p_sFields);
					break;
				case "SHP":
					_importSHP(p_sFields);
					break;
				case "HLP":
					_importHLP(p_sFields);
					break;
				case "LXI":
					_importLXI(p_sFields);
					break;
				case "SPC":
					_importSPC(p_sFields);
					break;
				case "EVI":
					_importEVI(p_sFields);
					break;

			}
		}

		#endregion
		#region Private routines [Opcode import routines]
		/// <summary>
		/// A later VER line overwrites an earlier one. The same holds for every single-value form
		/// property set by the handlers below.
		/// </summary>
		private void _importVER(string[] p_sFields)
		{
			m_oForm.FormVersion = _getImportValueString(p_sFields,1,"");

		}
		private void _importCRT(string[] p_sFields)
		{
			m_oForm.Documentation.ExportedBy = _getImportValueString(p_sFields, 1, "");
			m_oForm.Documentation.CertifiedBy = _getImportValueString(p_sFields, 2, "");
			m_oForm.Documentation.SignedOffBy = _getImportValueString(p_sFields, 3, "");

		}
		/// <summary>
		/// Defaults describe a letter-size page (8.5 by 11) at 72 pixels per inch whenever those
		/// positions are missing from the line.
		/// </summary>
		private void _importPGP(string[] p_sFields)
		{
			m_oForm.PhysicalCharacteristics.PageWidth = _getImportValueDouble(p_sFields,1,8.5);
			m_oForm.PhysicalCharacteristics.PageHeight = _getImportValueDouble(p_sFields, 2, 11.0);
			m_oForm.PhysicalCharacteristics.PPIX = _getImportValueInt(p_sFields, 3, 72);
			m_oForm.PhysicalCharacteristics.PPIY = _getImportValueInt(p_sFields, 4, 72);
			m_oForm.PhysicalCharacteristics.FormsPerPage = _getImportValueInt(p_sFields, 5, 0);

		}
		private void _importPGV(string[] p_sFields)
		{
			m_oForm.IsMultiForm = _getImportValueBool(p_sFields, 1, false);
			m_oForm.MultiForm.ItemsPerPage = _getImportValueInt(p_sFields, 2, 0);
			m_oForm.MultiForm.PageHeight = _getImportValueDouble(p_sFields, 3, 8);
			m_oForm.MultiForm.SubtotalCount = _getImportValueInt(p_sFields, 4, 0);
			m_oForm.Behavior.DoMonthlyBreakout = _getImportValueBool(p_sFields, 5, false);
			m_oForm.Behavior.DoReorderVertically = _getImportValueBool(p_sFields, 6, false);
			m_oForm.Behavior.DoPrintWarning = _getImportValueBool(p_sFields, 7, false);
			m_oForm.Behavior.SkipZeroGrossEmployees = _getImportValueBool(p_sFields, 8, false);
			m_oForm.Behavior.SuppressCommas = _getImportValueBool(p_sFields, 11, false);
			// The file stores the opposite flag here. If position 13 is missing, the default false
			// is negated, so the form becomes public. A "1" makes it non-public.
			m_oForm.IsPublicForm = !_getImportValueBool(p_sFields, 13, false); //Note reverse boolean
			m_oForm.Behavior.IsPAYOpcodeSkippable = _getImportValueBool(p_sFields, 14, false);
			m_oForm.PreviousPage = _getImportValueString(p_sFields, 17, "");
			m_oForm.Behavior.UppercaseAllFields = _getImportValueBool(p_sFields, 18, false);
			// Position 19 holds "not certified", so "1" gives IsFormCertified false, and a missing
			// position gives true.
			m_oForm.VirtualCharacteristics.IsFormCertified = !_getImportValueBool(p_sFields, 19, false); //This reversed because 19 is "not certified"
			m_oForm.VirtualCharacteristics.FormCertificationLevel = (EnumFormCertificationLevel)_getImportValueInt(p_sFields, 20, 0);
			m_oForm.VirtualCharacteristics.PauseBeforePrint = _getImportValueBool(p_sFields, 21, false);
			// Integer casts to enums are not range-checked; a number with no matching enum member
			// is stored as is. This applies to every enum cast in this reader.
			m_oForm.VirtualCharacteristics.CheckFormType = (EnumCheckFormType)_getImportValueInt(p_sFields, 22, (int)EnumCheckFormType.FirstCheck);
			// Position 23 is negated as well: "1" marks the form as not e-fileable, and a missing
			// position leaves it e-fileable.
			m_oForm.VirtualCharacteristics.IsEfileable = !_getImportValueBool(p_sFields, 23, false); //this we reversed to make the old checkbox states more logical
			m_oForm.VirtualCharacteristics.IsDueDateReceivedDate = _getImportValueBool(p_sFields, 24, false);

			// A non-empty name at position 16 adds a continuation PageRule. The rule is appended
			// to the same PageRules list that OPF lines fill, so rules keep their file order.
			string continuationForm = _getImportValueString(p_sFields, 16,"");
			if (continuationForm != "")
			{
				PageRule pr = new PageRule();
				pr.IsContinuationRule = true;
				pr.FormName = continuationForm;
				m_oForm.PageRules.Add(pr);
			}
		}
		private void _importDAT(string[] p_sFields)
		{
			// Values are read by index only. For example, a DAT line with just three fields sets
			// both limiters and RequiresQuarterlyData, and the remaining Requires* flags fall back
			// to false.
			m_oForm.Behavior.Input.PayrollDateLimiter = (EnumPayrollDateLimiter) _getImportValueInt(p_sFields, 1, (int)EnumPayrollDateLimiter.ByDateOnly);
			m_oForm.Behavior.Input.AUFDateLimiter = (EnumAUFDateLimiter) _getImportValueInt(p_sFields, 2, (int)EnumAUFDateLimiter.NoLimit);
			m_oForm.Behavior.Input.RequiresQuarterlyData = _getImportValueBool(p_sFields, 3, false);
			m_oForm.Behavior.Input.RequiresMonthlyData = _getImportValueBool(p_sFields, 4, false);
			m_oForm.Behavior.Input.RequiresDailyData = _getImportValueBool(p_sFields, 5, false);
			m_oForm.Behavior.Input.RequiresMixedAnnualData = _getImportValueBool(p_sFields, 6, false);
		}
		private void _importCRY(string[] p_sFields)
		{
			// Every field after the opcode is added, empty ones included. Repeated CRY lines keep
			// appending to CarryFields.
			for (int i = 1; i < p_sFields.Length; i++)
			{
				m_oForm.Behavior.CarryFields.Add(p_sFields[i]);
			}
		}
		private void _importLKS(string[] p_sFields)
		{
			// Links come in groups of three (name, type, field name), and a trailing partial group
			// is dropped. For example, a line of 8 fields gives (8-1)/3 = 2 links, and field 7 is
			// ignored.
			int imports = (p_sFields.Length-1)/3;
			for (int i = 0; i < imports; i++)
			{
				FormImportLink fil = new FormImportLink();
				fil.LinkName = _getImportValueString(p_sFields, 1+(i*3), "");
				fil.LinkType = (EnumImportLinkType)_getImportValueInt(p_sFields, 2+(i*3), (int)EnumImportLinkType.PayrollDates);
				fil.LinkFieldName = _getImportValueString(p_sFields, 3+(i*3), "");
				m_oForm.Behavior.ImportLinks.Add(fil);
			}

		}
		/// <summary>
		/// Positions 3 and 15 are not read.
		/// </summary>
		private void _importDCN(string[] p_sFields)
		{
			m_oForm.FormName = _getImportValueString(p_sFields, 1, "");
			m_oForm.FormTitle = _getImportValueString(p_sFields, 2, "");
			m_oForm.Documentation.DesignedBy = _getImportValueString(p_sFields, 4, "");
			m_oForm.Documentation.Notes = _getImportValueString(p_sFields, 5, "");
			m_oForm.Documentation.InternalVersionMajor = _getImportValueString(p_sFields, 6, "");
			m_oForm.Documentation.InternalVersionMinor = _getImportValueString(p_sFields, 7, "");
			m_oForm.Documentation.CreatedDate = _getImportValueDate(p_sFields, 8, DateTime.MinValue);
			m_oForm.Documentation.LastModifiedDate = _getImportValueDate(p_sFields, 9, DateTime.MinValue);
			m_oForm.Documentation.ExpirationDate = _getImportValueDate(p_sFields, 10, DateTime.MinValue);
			//Form Type
			m_oForm.Documentation.FormType = EnumFormType.None;
			// The text is upper-cased and its spaces are removed before matching. For example,
			// "Sales Tax" matches SALESTAX and "State / SUTA" matches STATE/SUTA.
			switch (_getImportValueString(p_sFields,11,"").ToUpper().Replace(" ",""))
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
			m_oForm.Documentation.FormState = _getImportValueString(p_sFields, 12, "");
			m_oForm.Documentation.FormCategory = (EnumFormCategory)_getImportValueInt(p_sFields, 13, (int)EnumFormCategory.CalcsAndReport);
			m_oForm.Documentation.DistributionDate = _getImportValueDate(p_sFields, 14, DateTime.MinValue);
			m_oForm.Behavior.TotalUIWagesAlternate = (EnumTotalUIWagesAlternate)_getImportValueInt(p_sFields, 16, (int)EnumTotalUIWagesAlternate.None);
			
		}
		private void _importDHP(string[] p_sFields)
		{
			m_oForm.HelpText = _getImportValueString(p_sFields, 1, "");
		}
		/// <summary>
		/// Each OPF line appends one non-continuation PageRule. Positions 1 to 7 hold the compared
		/// field, the compare value, the comparison, the discontinue flag, the target form, the
		/// dialog type and the message.
		/// </summary>
		private void _importOPF(string[] p_sFields)
		{
			PageRule pr = new PageRule();
			pr.IsContinuationRule = false;
			pr.FieldName = _getImportValueString(p_sFields, 1, "");
			pr.CompareTo = _getImportValueString(p_sFields, 2, "");
			pr.Comparison = (EnumComparison)_getImportValueInt(p_sFields, 3, (int)EnumComparison.NotEqualTo);
			pr.DiscontinueFormPath = _getImportValueBool(p_sFields, 4, false);
			pr.FormName = _getImportValueString(p_sFields, 5, "");
			pr.DialogType = (EnumDialogType)_getImportValueInt(p_sFields, 6, (int)EnumDialogType.None);
			pr.DialogMessage = _getImportValueString(p_sFields, 7, "");
			m_oForm.PageRules.Add(pr);
		}
		/// <summary>
		/// Line coordinates are ordered top, left, bottom, right. Position 7 is skipped. A missing
		/// width defaults to 1.
		/// </summary>
		private void _importLNS(string[] p_sFields)
		{
			FormItem_Line item = new FormItem_Line();

			item.LineWidth = _getImportValueInt(p_sFields, 1, 1);
			item.LineType = (EnumLineType)_getImportValueInt(p_sFields, 2, (int)EnumLineType.Solid);
			item.Top = _getImportValueInt(p_sFields, 3, 0);
			item.Left = _getImportValueInt(p_sFields, 4, 0);
			item.Bottom = _getImportValueInt(p_sFields, 5, 0);
			item.Right = _getImportValueInt(p_sFields, 6, 0);
			item.HideOnEntryScreen = _getImportValueBool(p_sFields, 8, false);
			item.HideOnClientPrintout = _getImportValueBool(p_sFields, 9, false);
			item.HideOnServerPrintout = _getImportValueBool(p_sFields, 10, false);
			m_oForm.AddFormItem(item);
		}
		/// <summary>
		/// Rectangles use a different order from lines: top, bottom, left, right. Their missing
		/// width defaults to 0, unlike lines.
		/// </summary>
		private void _importBXS(string[] p_sFields)
		{
			FormItem_Rectangle item = new FormItem_Rectangle();
			item.LineWidth = _getImportValueInt(p_sFields, 1, 0);
			item.LineType = (EnumRectLineType)_getImportValueInt(p_sFields, 2, (int)EnumRectLineType.Solid);
			item.FillPattern = (EnumRectFillPattern)_getImportValueInt(p_sFields, 3, (int)EnumRectFillPattern.Transparent);
			item.Top = _getImportValueInt(p_sFields, 4, 0);
			item.Bottom = _getImportValueInt(p_sFields, 5, 0);
			item.Left = _getImportValueInt(p_sFields, 6, 0);
			item.Right = _getImportValueInt(p_sFields, 7, 0);
			item.HideOnEntryScreen = _getImportValueBool(p_sFields, 9, false);
			item.HideOnClientPrintout = _getImportValueBool(p_sFields, 10, false);
			item.HideOnServerPrintout = _getImportValueBool(p_sFields, 11, false);
			m_oForm.AddFormItem(item);
		}
		/// <summary>
		/// Positions 1, 18 and 23 are not read. The text itself is at position 24, so a TXT line
		/// shorter than 25 fields gives an empty Text.
		/// </summary>
		private void _importTXT(string[] p_sFields)
		{
			FormItem_Text item = new FormItem_Text();
			item.FontSize = _getImportValueInt(p_sFields, 2, 8);
			item.FontPlain = _getImportValueBool(p_sFields, 3, true);
			item.FontBold = _getImportValueBool(p_sFields, 4, false);
			item.FontItalic = _getImportValueBool(p_sFields, 5, false);
			item.FontUnderline = _getImportValueBool(p_sFields, 6, false);
			item.FontOutline = _getImportValueBool(p_sFields, 7, false);
			item.FontShadow = _getImportValueBool(p_sFields, 8, false);
			item.FontCondensed = _getImportValueBool(p_sFields, 9, false);
			item.FontExpanded = _getImportValueBool(p_sFields, 10, false);
			item.Justification = (EnumJustification)_getImportValueInt(p_sFields, 11, (int)EnumJustification.LeftJustify);
			item.Top = _getImportValueInt(p_sFields, 12, 0);
			item.Bottom = _getImportValueInt(p_sFields, 13, 0);
			item.Left = _getImportValueInt(p_sFields, 14, 0);
			item.Right = _getImportValueInt(p_sFields, 15, 0);
			item.MaxWidth = _getImportValueInt(p_sFields, 16, 0);
			item.Inverted = _getImportValueBool(p_sFields, 17, false);
			item.HideOnEntryScreen = _getImportValueBool(p_sFields, 19, false);
			item.HideOnClientPrintout = _getImportValueBool(p_sFields, 20, false);
			item.HideOnServerPrintout = _getImportValueBool(p_sFields, 21, false);
			item.FontName = _getImportValueString(p_sFields, 22, "Arial");
			item.Text = _getImportValueString(p_sFields, 24, "");
			m_oForm.AddFormItem(item);
		}
		/// <summary>
		/// Creates a field and makes it the target for the field-level opcodes that follow, until
		/// the next FLD line. Positions 4 and 27 are not read.
		/// </summary>
		private void _importFLD(string[] p_sFields)
		{
			FormItem_Field item = new FormItem_Field();
			item.FieldName = _getImportValueString(p_sFields, 1, "");
			item.FieldContents = (EnumFieldContents)_getImportValueInt(p_sFields, 2, (int)EnumFieldContents.AsReceived);
			item.Justification = (EnumJustification)_getImportValueInt(p_sFields, 3, (int)EnumJustification.LeftJustify);
			item.FontSize = _getImportValueInt(p_sFields, 5, 8);
			item.HideOnEntryScreen = _getImportValueBool(p_sFields, 6, false);
			item.HideOnClientPrintout = _getImportValueBool(p_sFields, 7, false);
			item.HideOnServerPrintout = _getImportValueBool(p_sFields, 8, false);
			item.Behavior.InsertZeroIfBlank = _getImportValueBool(p_sFields, 9, false);
			item.Behavior.InsertZeroIfNegative = _getImportValueBool(p_sFields, 10, false);
			item.Behavior.RecalculateIfChanged = _getImportValueBool(p_sFields, 11, false);
			// Position 12 stores "locked", so "1" disables user changes and a missing value allows
			// them.
			item.Behavior.AllowUserChange = !(_getImportValueBool(p_sFields, 12, false)); //Note reversed boolean
			item.IsGlobal = _getImportValueBool(p_sFields, 13, false);
			item.Behavior.FillOnPageOneOnly = _getImportValueBool(p_sFields, 14, false);
			item.FieldType = (EnumFieldType)(_getImportValueInt(p_sFields, 15, (int)EnumFieldType.Dynamic));
			item.CalcConstant = _getImportValueString(p_sFields, 16, "");
			item.Behavior.GroupSelection = (EnumGroupSelection)_getImportValueInt(p_sFields, 17, (int)EnumGroupSelection.None);
			item.Top = _getImportValueInt(p_sFields, 18, 0);
			item.Bottom = _getImportValueInt(p_sFields, 19, 0);
			item.Left = _getImportValueInt(p_sFields, 20, 0);
			item.Right = _getImportValueInt(p_sFields, 21, 0);
			item.Matrix.RowCount = _getImportValueInt(p_sFields, 22, 0);
			item.Matrix.RowSpacing = _getImportValueInt(p_sFields, 23, 0);
			item.Matrix.ColumnCount = _getImportValueInt(p_sFields, 24, 0);
			item.Matrix.ColumnSpacing = _getImportValueInt(p_sFields, 25, 0);
			item.Matrix.UseAlternatePixelHeightPeriod = _getImportValueBool(p_sFields, 26, false);
			item.Matrix.AlternatePixelHeightPeriod = _getImportValueInt(p_sFields, 28, 1);
			item.Behavior.RangeCheck = (EnumRangeCheckType)_getImportValueInt(p_sFields, 29, (int)EnumRangeCheckType.NoCheck);
			item.Behavior.RangeCheckVariable1 = _getImportValueString(p_sFields, 30, "");
			item.Behavior.RangeCheckVariable2 = _getImportValueString(p_sFields, 31, "");
			// The default true is negated, so a missing position gives IsRequired false. "1" also
			// gives false, while any other present value, such as "0" or "", gives true.
			item.Behavior.IsRequired = !_getImportValueBool(p_sFields, 32, true);//Note reversed boolean
			item.IsSingleCharField = _getImportValueBool(p_sFields, 33, false);
			item.StaticText = _getImportValueString(p_sFields, 34, "");
			item.FontName = _getImportValueString(p_sFields, 35, "Arial");
			item.Precision = _getImportValueInt(p_sFields, 36, 0);
			item.IsHiddenEfileField = _getImportValueBool(p_sFields, 37, false);
			item.UseMaxCharsForDisplay = _getImportValueBool(p_sFields, 38, false);
			item.MaxCharsForDisplay = _getImportValueInt(p_sFields, 39, 0);
			item.UseMaxCharsForStorage = _getImportValueBool(p_sFields, 40, false);
			item.MaxCharsForStorage = _getImportValueInt(p_sFields, 41, 0);
			item.TextBoundary = (EnumTextBoundary)_getImportValueInt(p_sFields,42,(int)EnumTextBoundary.CharacterBoundary);
			item.Behavior.UseTwoDigitChecksumMethod = _getImportValueBool(p_sFields, 43, false);
			item.Behavior.WarnIfChecksumFails = _getImportValueBool(p_sFields, 44, false);
			item.Behavior.ParenthesesIfNegative = _getImportValueBool(p_sFields, 45, false);
			item.Behavior.AbsoluteValueIfNegative = _getImportValueBool(p_sFields, 46, false);
			item.Behavior.ZeroFill = _getImportValueBool(p_sFields, 47, false);
			item.Behavior.ZeroFillToLeft = _getImportValueBool(p_sFields, 48, false);
			item.Behavior.IsSeparatedAlphameric = _getImportValueBool(p_sFields, 49, false);
			item.Behavior.LeftAlignSeparatedField = _getImportValueBool(p_sFields, 50, false);
			item.Behavior.CalculateOnceOnly = _getImportValueBool(p_sFields, 51, false);
			item.FontPlain = _getImportValueBool(p_sFields, 52, true);
			item.FontBold = _getImportValueBool(p_sFields, 53, false);
			item.FontItalic = _getImportValueBool(p_sFields, 54, false);
			item.FontUnderline = _getImportValueBool(p_sFields, 55, false);
			item.FontOutline = _getImportValueBool(p_sFields, 56, false);
			item.FontShadow = _getImportValueBool(p_sFields, 57, false);
			item.FontCondensed = _getImportValueBool(p_sFields, 58, false);
			item.FontExpanded = _getImportValueBool(p_sFields, 59, false);
			m_oForm.AddFormItem(item);
			// This must run after AddFormItem so that later opcodes change the same object that
			// was added to the form.
			m_oLastField = item;
		}
		/// <summary>
		/// Adds every field after the opcode, empty ones included, to the most recent field's
		/// associated list. Each repeated AFS line appends more.
		/// </summary>
		private void _importAFS(string[] p_sFields)
		{
			if (m_oLastField != null)
			{
				for (int i = 1; i < p_sFields.Length; i++)
				{
					m_oLastField.AssociatedFields.Add(_getImportValueString(p_sFields, i, ""));
				}
			}
		}
		private void _importRLZ(string[] p_sFields)
		{
			if (m_oLastField != null)
			{

				// Rules come in groups of seven: field, comparison, compare value, then-method,
				// then-value, else-method, else-value. For example, 15 fields give (15-1)/7 = 2
				// rules, and 16 fields still give 2 with the extra value dropped.
				int rules = (p_sFields.Length - 1) / 7;
				for (int i = 0; i < rules; i++)
				{
					FieldRule fr = new FieldRule();
					fr.FieldName = _getImportValueString(p_sFields, 1 + (i * 7), "");
					fr.Comparison = (EnumComparison)_getImportValueInt(p_sFields, 2 + (i * 7), (int)EnumComparison.NotEqualTo);
					fr.CompareTo = _getImportValueString(p_sFields, 3 + (i * 7), "");
					fr.ThenMethod = (EnumRuleMethod)_getImportValueInt(p_sFields, 4 + (i * 7), (int)EnumRuleMethod.ValueConstant);
					fr.ThenValue = _getImportValueString(p_sFields, 5 + (i * 7), "");
					fr.ElseMethod = (EnumRuleMethod)_getImportValueInt(p_sFields, 6 + (i * 7), (int)EnumRuleMethod.ValueConstant);
					fr.ElseValue = _getImportValueString(p_sFields, 7 + (i * 7), "");
					m_oLastField.FieldRules.Add(fr);
				}
			}
		}
		/// <summary>
		/// Builds one Concatenation from every name after the opcode and stores it in FieldRules,
		/// so it sits in order with the RLZ rules of the same field.
		/// </summary>
		private void _importCMB(string[] p_sFields)
		{
			if (m_oLastField != null)
			{
				Concatenation cc = new Concatenation();

				for (int i = 1; i < p_sFields.Length; i++)
				{
					cc.FieldNames.Add(_getImportValueString(p_sFields, i, ""));
				}

				m_oLastField.FieldRules.Add(cc);
			}
		}
		/// <summary>
		/// Short help goes to the latest field, while HLP below sets the long help. DHP sets help
		/// for the whole form.
		/// </summary>
		private void _importSHP(string[] p_sFields)
		{
			if (m_oLastField != null)
				m_oLastField.ShortHelpText = _getImportValueString(p_sFields, 1, "");
		}
		private void _importHLP(string[] p_sFields)
		{
			if (m_oLastField != null)
				m_oLastField.LongHelpText = _getImportValueString(p_sFields, 1, "");
		}
		private void _importLXI(string[] p_sFields)
		{
			if (m_oLastField != null)
			{
				// Links come in groups of four: name, type, date frame, quarter flag. A trailing
				// partial group is ignored, so 6 fields give (6-1)/4 = 1 link.
				int cnt = (p_sFields.Length-1)/4;
				for (int i = 0; i < cnt; i++)
				{
					FieldImportLink fil = new FieldImportLink();
					fil.LinkName = _getImportValueString(p_sFields, 1 + (i * 4), "");
					fil.LinkType = (EnumImportLinkType)_getImportValueInt(p_sFields, 2 + (i * 4), (int)EnumImportLinkType.PayrollDates);
					fil.DateFrame = _getImportValueInt(p_sFields, 3 + (i * 4), 0);
					fil.InterpretAsQuarter = _getImportValueBool(p_sFields, 4 + (i * 4), false);
					m_oLastField.FieldImportLinks.Add(fil);
				}

			}
		}
		/// <summary>
		/// The spacing settings replace earlier values on the latest field. StartFromLeft defaults
		/// to true only when position 2 is missing.
		/// </summary>
		private void _importSPC(string[] p_sFields)
		{
			if (m_oLastField != null)
			{
				m_oLastField.UseCharacterSpacing = _getImportValueBool(p_sFields, 1, false);
				m_oLastField.Spacing.StartFromLeft = _getImportValueBool(p_sFields, 2, true);
				m_oLastField.Spacing.CharacterSpacing = _getImportValueInt(p_sFields, 3, 0);
				m_oLastField.Spacing.ReplaceDecimal = _getImportValueBool(p_sFields, 4, false);
				m_oLastField.Spacing.DecimalSpacing = _getImportValueInt(p_sFields, 5, 0);
				m_oLastField.Spacing.SpaceAllPunctuation = _getImportValueBool(p_sFields, 6, false);
			}
		}
		/// <summary>
		/// Like VER, a later EVI line overwrites the signature.
		/// </summary>
		private void _importEVI(string[] p_sFields)
		{
			m_oForm.FormSignature = _getImportValueString(p_sFields, 1, "");
		}
		#endregion

		/// <summary>
		/// Path-based loading is not supported by this reader; only the stream-based Load above
		/// returns a form.
		/// </summary>
		public Form Load(string p_sLoadPath)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Loading several forms from a path throws NotSupportedException as well.
		/// </summary>
		public Form[] LoadMultiple(string p_sLoadPath)
		{
			throw new NotSupportedException();
		}
	}
}
