/*
 * Checks the AFM form readers against one another and against the defaults and parsing rules they
 * share. A Theory reads data/forms/full.afm through six entry points and asserts the same values
 * from each. The other tests feed tab-split rows to AfmReader.Load or raw bytes to
 * AfmMemoryReader. The constructor switches the thread to the invariant culture and Dispose
 * restores the saved one, so a test that changes the culture does not leak it.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Bratalin.Forms;
using Bratalin.Forms.Readers;
using Xunit;

namespace Bratalin.Tests.Forms
{
	public class AfmReaderTests : IDisposable
	{
		/// <summary>
		/// Captured before the constructor replaces the culture, so Dispose can put the original
		/// back.
		/// </summary>
		readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		/// <summary>
		/// Resolved against the test output folder, so full.afm has to be copied there with the
		/// build.
		/// </summary>
		static readonly string FullAfm = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "forms", "full.afm");

		public AfmReaderTests()
		{
			// DCN dates are parsed in the current culture (MM/DD/YY).
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		}

		public void Dispose()
		{
			Thread.CurrentThread.CurrentCulture = culture;
		}

		/// <summary>
		/// Maps a theory name to one reader call. Any name not listed, including
		/// AfmMemoryReader2.Load, falls through to the stream-based reader.
		/// </summary>
		static Form Read(string how)
		{
			switch(how)
			{
				case "AfmReader.Load": return new AfmReader().Load(FullAfm);
				case "AFMReader.Load": return new AFMReader().Load(FullAfm);
				case "AfmReader.LoadMultiple": return Single(new AfmReader().LoadMultiple(FullAfm));
				case "AFMReader.LoadMultiple": return Single(new AFMReader().LoadMultiple(FullAfm));
				case "AfmMemoryReader.Load": return new AfmMemoryReader().Load(File.ReadAllBytes(FullAfm));
				default: return new AfmMemoryReader2(new MemoryStream(File.ReadAllBytes(FullAfm))).Load();
			}
		}

		/// <summary>
		/// LoadMultiple on a file with one form must give exactly one form; otherwise Assert.Single
		/// fails the test.
		/// </summary>
		static Form Single(Form[] forms)
		{
			Assert.Single(forms);
			return forms[0];
		}

		/// <summary>
		/// Each argument is one record, the tag followed by its columns. It is split on tabs into a
		/// string array, the way the readers see a line of the file.
		/// </summary>
		static Form Lines(params string[] lines)
		{
			ArrayList rows = new ArrayList();
			foreach(string line in lines)
				rows.Add(line.Split('\t'));
			return new AfmReader().Load(rows);
		}

		[Theory]
		[InlineData("AfmReader.Load")]
		[InlineData("AfmReader.LoadMultiple")]
		[InlineData("AFMReader.Load")]
		[InlineData("AFMReader.LoadMultiple")]
		[InlineData("AfmMemoryReader.Load")]
		[InlineData("AfmMemoryReader2.Load")]
		public void EveryReaderReadsEveryRecordKind(string how)
		{
			// Every reader must build the same values, so this one list of asserts covers all six.
			Form f = Read(how);

			Assert.Equal("2.10", f.FormVersion);
			Assert.Equal("Signer", f.Documentation.SignedOffBy);
			Assert.Equal("TESTFORM", f.FormName);
			Assert.Equal("Test Form Title", f.FormTitle);
			Assert.Equal("Designer", f.Documentation.DesignedBy);
			Assert.Equal(new DateTime(2020, 1, 15), f.Documentation.CreatedDate);
			Assert.Equal(new DateTime(2020, 3, 1), f.Documentation.DistributionDate);
			Assert.Equal(EnumFormType.StateSUTA, f.Documentation.FormType);
			Assert.Equal("TX", f.Documentation.FormState);
			Assert.Equal(14, f.PhysicalCharacteristics.PageHeight);
			Assert.Equal(96, f.PhysicalCharacteristics.PPIX);
			Assert.Equal(2, f.PhysicalCharacteristics.FormsPerPage);

			Assert.True(f.IsMultiForm);
			Assert.Equal(4, f.MultiForm.ItemsPerPage);
			Assert.Equal(8.5, f.MultiForm.PageHeight);
			Assert.Equal(2, f.MultiForm.SubtotalCount);
			Assert.True(f.Behavior.DoMonthlyBreakout);
			Assert.True(f.Behavior.SuppressCommas);
			Assert.False(f.IsPublicForm);
			Assert.Equal("PREVFORM", f.PreviousPage);
			Assert.True(f.VirtualCharacteristics.IsFormCertified);
			Assert.True(f.VirtualCharacteristics.IsEfileable);
			Assert.Equal(EnumPayrollDateLimiter.ByDateOnly, f.Behavior.Input.PayrollDateLimiter);
			Assert.True(f.Behavior.Input.RequiresQuarterlyData);
			Assert.Equal(new[] { "CARRY_A", "CARRY_B" }, f.Behavior.CarryFields.Cast<string>());
			Assert.Equal(2, f.Behavior.ImportLinks.Count);
			FormImportLink link = (FormImportLink)f.Behavior.ImportLinks[1];
			Assert.Equal(EnumImportLinkType.Income, link.LinkType);
			Assert.Equal("Box 2", link.LinkFieldName);
			Assert.Equal("Form help text", f.HelpText);
			Assert.Equal("SIG-1234", f.FormSignature);

			// The first rule is a continuation rule naming NEXTFORM. The second is not a
			// continuation rule; it carries a comparison value, a target form and a dialog.
			Assert.Equal(2, f.PageRules.Count);
			PageRule next = (PageRule)f.PageRules[0];
			Assert.True(next.IsContinuationRule);
			Assert.Equal("NEXTFORM", next.FormName);
			PageRule opf = (PageRule)f.PageRules[1];
			Assert.False(opf.IsContinuationRule);
			Assert.Equal("100", opf.CompareTo);
			Assert.True(opf.DiscontinueFormPath);
			Assert.Equal("OTHERFORM", opf.FormName);
			Assert.Equal((EnumDialogType)1, opf.DialogType);
			Assert.Equal("Leave this form?", opf.DialogMessage);

			// The four items keep file order: line, rectangle, text, then field.
			Assert.Equal(4, f.FormItems.Count);
			FormItem_Line line = Assert.IsType<FormItem_Line>(f.FormItems[0]);
			Assert.Equal(2, line.LineWidth);
			Assert.Equal(EnumLineType.Normal, line.LineType);
			Assert.Equal(System.Drawing.Rectangle.FromLTRB(50, 100, 550, 100), line.Rectangle);
			Assert.True(line.HideOnServerPrintout);
			FormItem_Rectangle box = Assert.IsType<FormItem_Rectangle>(f.FormItems[1]);
			Assert.Equal(EnumRectLineType.Normal, box.LineType);
			Assert.Equal(EnumRectFillPattern.None, box.FillPattern);
			Assert.Equal(System.Drawing.Rectangle.FromLTRB(20, 10, 600, 200), box.Rectangle);
			FormItem_Text text = Assert.IsType<FormItem_Text>(f.FormItems[2]);
			Assert.Equal("Hello", text.Text);
			Assert.Equal(10, text.FontSize);
			Assert.False(text.FontPlain);
			Assert.True(text.FontBold);
			Assert.Equal(EnumJustification.Left, text.Justification);
			Assert.True(text.HideOnClientPrintout);
			Assert.Equal("Arial", text.FontName);

			// GetField must return the very instance stored in FormItems, and null rather than an
			// exception for a name it does not hold.
			FormItem_Field fld = f.GetField("Box 1");
			Assert.Same(f.FormItems[3], fld);
			Assert.Null(f.GetField("Dropped"));
			Assert.Equal(EnumFieldContents.Numeric, fld.FieldContents);
			Assert.Equal(9, fld.FontSize);
			Assert.True(fld.HideOnClientPrintout);
			Assert.True(fld.Behavior.InsertZeroIfBlank);
			Assert.False(fld.Behavior.AllowUserChange);
			Assert.True(fld.IsGlobal);
			Assert.Equal("CALC", fld.CalcConstant);
			Assert.Equal(System.Drawing.Rectangle.FromLTRB(400, 60, 550, 75), fld.Rectangle);
			Assert.Equal(3, fld.Matrix.RowCount);
			Assert.Equal(40, fld.Matrix.ColumnSpacing);
			Assert.Equal(5, fld.Matrix.AlternatePixelHeightPeriod);
			Assert.Equal("HIGH", fld.Behavior.RangeCheckVariable2);
			Assert.True(fld.Behavior.IsRequired);
			Assert.Equal("STATIC", fld.StaticText);
			Assert.Equal("Courier New", fld.FontName);
			Assert.Equal(2, fld.Precision);
			Assert.Equal(10, fld.MaxCharsForDisplay);
			Assert.True(fld.Behavior.ZeroFill);
			Assert.False(fld.FontPlain);
			Assert.True(fld.FontExpanded);

			Assert.Equal(new[] { "Box 2", "Box 3" }, fld.AssociatedFields.Cast<string>());
			Assert.Equal(2, fld.FieldRules.Count);
			FieldRule rule = Assert.IsType<FieldRule>(fld.FieldRules[0]);
			Assert.Equal("Box 2", rule.FieldName);
			Assert.Equal(EnumRuleMethod.ValueConstant, rule.ThenMethod);
			Assert.Equal("1", rule.ElseValue);
			// The second field rule is a Concatenation over the same two fields that are listed as
			// associated fields.
			Assert.Equal(new[] { "Box 2", "Box 3" }, Assert.IsType<Concatenation>(fld.FieldRules[1]).FieldNames.Cast<string>());
			Assert.Equal("short help", fld.ShortHelpText);
			Assert.Equal("long help", fld.LongHelpText);
			FieldImportLink lxi = (FieldImportLink)Assert.Single(fld.FieldImportLinks);
			Assert.Equal("Wages", lxi.LinkName);
			Assert.Equal(3, lxi.DateFrame);
			Assert.True(lxi.InterpretAsQuarter);
			Assert.True(fld.UseCharacterSpacing);
			Assert.False(fld.Spacing.StartFromLeft);
			Assert.Equal(12, fld.Spacing.CharacterSpacing);
		}

		[Fact]
		public void MissingColumnsTakeTheReadersDefaults()
		{
			// Every tag with no columns, and FLD with only its name, must still build its item,
			// taking the remaining values from the reader's defaults.
			Form f = Lines("PGP", "PGV", "LNS", "BXS", "FLD\tShort", "SPC");

			Assert.Equal(8.5, f.PhysicalCharacteristics.PageWidth);
			Assert.Equal(11, f.PhysicalCharacteristics.PageHeight);
			Assert.Equal(72, f.PhysicalCharacteristics.PPIY);
			Assert.Equal(8, f.MultiForm.PageHeight);
			Assert.True(f.IsPublicForm);
			Assert.Equal(EnumCheckFormType.FirstCheck, f.VirtualCharacteristics.CheckFormType);
			Assert.Equal(EnumLineType.Normal, ((FormItem_Line)f.FormItems[0]).LineType);
			Assert.Equal(1, ((FormItem_Line)f.FormItems[0]).LineWidth);
			Assert.Equal(EnumRectFillPattern.None, ((FormItem_Rectangle)f.FormItems[1]).FillPattern);
			FormItem_Field fld = f.GetField("Short");
			Assert.Equal("Arial", fld.FontName);
			Assert.True(fld.FontPlain);
			Assert.Equal(EnumJustification.Left, fld.Justification);
			Assert.Equal(EnumFieldType.Dynamic, fld.FieldType);
			Assert.False(fld.Behavior.IsRequired);
			Assert.True(fld.Behavior.AllowUserChange);
			Assert.True(fld.Spacing.StartFromLeft);
		}

		[Fact]
		public void NumbersAreReadTheSameInEveryCulture()
		{
			// In de-DE the decimal separator is a comma. This test overrides the invariant culture
			// set by the constructor, and Dispose restores the original culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");

			// The columns after PGP are read as follows: 8.5 gives 8.5 despite the culture, while
			// 8,5, junk and the empty last column each give 0 instead of throwing.
			Form f = Lines("PGP\t8.5\t8,5\tjunk\t");

			Assert.Equal(8.5, f.PhysicalCharacteristics.PageWidth);
			Assert.Equal(0, f.PhysicalCharacteristics.PageHeight);
			Assert.Equal(0, f.PhysicalCharacteristics.PPIX);
			Assert.Equal(0, f.PhysicalCharacteristics.PPIY);
		}

		/// <summary>
		/// In the first case, 123199 is month 12, day 31 and two-digit year 99, which the invariant
		/// calendar turns into 1999. In the second case, 1231 is too short to parse. In the third,
		/// month 13 is invalid, and both of these leave the date in year 1, the DateTime default.
		/// Type text matches without regard to case (w2), and Sales-Tax with a hyphen gives None.
		/// </summary>
		[Theory]
		[InlineData("123199", "Sales Tax", 1999, EnumFormType.SalesTax)]
		[InlineData("1231", "w2", 1, EnumFormType.W2)]
		[InlineData("13322020", "Sales-Tax", 1, EnumFormType.None)]
		public void DatesAndFormTypeText(string date, string type, int year, EnumFormType expected)
		{
			// Counting the DCN tag as column 0, the date sits in column 8 and the type text in
			// column 11.
			Form f = Lines("DCN\tF\tT\t\t\t\t\t\t" + date + "\t\t\t" + type);

			Assert.Equal(year, f.Documentation.CreatedDate.Year);
			Assert.Equal(expected, f.Documentation.FormType);
		}

		[Theory]
		[InlineData("\n", false)]
		[InlineData("\r\n", true)]
		public void MemoryReaderTakesAnyLineBreakAndByteOrderMark(string newline, bool bom)
		{
			// With bom true the preamble is the three UTF-8 BOM bytes; with false it is empty. The
			// two cases therefore cover plain LF input and BOM plus CRLF input.
			byte[] bytes = new UTF8Encoding(bom).GetPreamble();
			byte[] text = Encoding.UTF8.GetBytes("VER\t2.10" + newline + "DCN\tW3" + newline);
			byte[] all = new byte[bytes.Length + text.Length];
			bytes.CopyTo(all, 0);
			text.CopyTo(all, bytes.Length);

			Form f = new AfmMemoryReader().Load(all);

			// Exact matches show that the BOM did not spoil the first tag and that no CR was kept
			// at the end of W3.
			Assert.Equal("2.10", f.FormVersion);
			Assert.Equal("W3", f.FormName);
		}
	}
}
