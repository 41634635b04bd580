/*
 * Tests AFHReader, which loads history files into a HistoryFile: the quarter and report dates, the
 * forms and their fields, the data pages and data fields, the status messages, and the messages
 * for broken input. Each test file sits at a temp path and is a fixed 24-byte header followed by a
 * body. The constructor switches the thread to the invariant culture, and Dispose restores the old
 * culture and deletes every temp file. The encrypted case turns the sample file's body into base64
 * and passes a decrypt reader that undoes it, so both paths must give the same result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Bratalin.Forms;
using Bratalin.Forms.History;
using Bratalin.Forms.History.Readers;
using Bratalin.Forms.Readers;
using Xunit;

namespace Bratalin.Tests.History
{
	public class AFHReaderTests : IDisposable
	{
		/// <summary>
		/// Captured before the constructor changes it, so that Dispose can put it back.
		/// </summary>
		readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		/// <summary>
		/// Every path Write creates, deleted in Dispose.
		/// </summary>
		readonly List<string> temp = new List<string>();
		static readonly string HistoryAfh = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "history", "history.afh");
		/// <summary>
		/// Six ASCII characters plus 18 zero bytes make 24 bytes, which is the count skipped from
		/// the sample file when its body is turned into base64.
		/// </summary>
		static readonly byte[] Header = Encoding.ASCII.GetBytes("AFHHDR").Concat(new byte[18]).ToArray();

		public AFHReaderTests()
		{
			// REPORTINFO dates are parsed, and numbers formatted, in the current culture.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		}

		public void Dispose()
		{
			Thread.CurrentThread.CurrentCulture = culture;
			foreach(string path in temp)
				File.Delete(path);
		}

		/// <summary>Decodes a base64 body, read whole from where the reader left the stream.</summary>
		class Base64DecryptReader : IDecryptReader
		{
			/// <summary>
			/// Built on the first call from the whole rest of the stream. Later calls ignore stream
			/// and position and return the next decoded line, or null at the end.
			/// </summary>
			StringReader lines;

			public string ReadLine(Stream stream, ref int position)
			{
				if(lines == null)
					lines = new StringReader(Encoding.UTF8.GetString(Convert.FromBase64String(new StreamReader(stream).ReadToEnd())));
				return lines.ReadLine();
			}
		}

		string Write(byte[] body)
		{
			// GetTempFileName creates the file. The path is recorded before the write, so Dispose
			// deletes it even if the write throws.
			string path = Path.GetTempFileName();
			temp.Add(path);
			File.WriteAllBytes(path, Header.Concat(body).ToArray());
			return path;
		}

		HistoryFile Load(string body)
		{
			return new AFHReader().Load(Write(Encoding.UTF8.GetBytes(body)));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ReadsReportFormsDataPagesAndFields(bool encrypted)
		{
			AFHReader reader = new AFHReader();
			List<string> status = new List<string>();
			// Records every status message in the order it arrives.
			reader.OnStatusChange += (message, value, maximum) => { status.Add(message); return true; };

			HistoryFile hf;
			if(encrypted)
			{
				// Drops the sample's 24-byte header and base64-encodes the rest, and Write puts a
				// fresh header in front. Base64DecryptReader decodes it back to the plain lines.
				string body = Convert.ToBase64String(File.ReadAllBytes(HistoryAfh).Skip(24).ToArray());
				hf = reader.Load(Write(Encoding.ASCII.GetBytes(body)), new Base64DecryptReader());
			}
			else
				hf = reader.Load(HistoryAfh);

			Assert.Equal(3, hf.QuarterNumber);
			Assert.Equal(new DateTime(2024, 7, 1), hf.ReportFirstDate);
			Assert.Equal(new DateTime(2024, 9, 30), hf.ReportLastDate);

			Form[] forms = hf.Forms.Cast<Form>().ToArray();
			Assert.Equal(new[] { "W-2", "STATE" }, forms.Select(f => f.FormName));
			Assert.Equal("2.10", forms[0].FormVersion);
			Assert.Equal("Wage Statement", forms[0].FormTitle);
			Assert.Equal(EnumFieldContents.Numeric, forms[0].GetField("Box 1").FieldContents);
			Assert.Equal(2, forms[0].GetField("Box 1").Precision);
			Assert.NotNull(forms[1].GetField("Employer"));

			// Page keys are strings. Page "0" is the global page, which the next line reads
			// through GlobalPage.
			Assert.Equal(new[] { "0", "1" }, hf.DataPages.Keys.OrderBy(k => k));
			DataPage global = hf.GlobalPage, page2 = hf.DataPages["1"];
			Assert.Equal(0, global.PageNumber);
			Assert.Equal(0, global.FormIndex);
			Assert.Equal(1, page2.FirstItemNumber);
			Assert.Equal(3, page2.ItemCount);
			Assert.Equal(1, page2.FormIndex);

			DataField box1 = Assert.Single(global.DataFields.Values);
			// One field on the global page: "Box 1" at item 0, holding its raw unformatted value,
			// visible and linked back to its page.
			Assert.Equal(new object[] { "Box 1", 0, "1234.5", true, global }, new object[] { box1.DataName, box1.ItemIndex, box1.DataValue, box1.IsVisible, box1.DataPage });
			// Data fields are keyed as name, colon, item index, so "Employer" on item 1 is
			// "Employer:1".
			DataField employer = page2.DataFields["Employer:1"];
			Assert.Equal(new object[] { "ACME", false }, new object[] { employer.DataValue, employer.IsVisible });

			Assert.Equal("Preparing input file...", status.First());
			Assert.Contains("Reading history file...", status);
			// The message comes once per form, and the sample has two forms.
			Assert.Equal(2, status.Count(s => s == "Processing form information..."));
			Assert.Equal("Finished loading history file", status.Last());
		}

		[Fact]
		public void GlobalFieldIsFoundOnAnyFormOfTheHistory()
		{
			HistoryFile hf = new AFHReader().Load(HistoryAfh);
			Form w2 = hf.Forms.Cast<Form>().First(), state = hf.Forms.Cast<Form>().Last();

			// "Box 1" is on the W-2 form only; the global page looks it up through the history.
			Assert.Equal("1,234.50", hf.GlobalPage.DataFields["Box 1:0"].GetFormattedValue(state));
			// A field on another page is looked up on the given form alone.
			Assert.Equal("", hf.DataPages["1"].DataFields["Employer:1"].GetFormattedValue(w2));
		}

		[Theory]
		[InlineData("S\tAtrxReport\t1.71\nE\tAtrxReport\n", "Unable to read versions previous to 1.72")]
		[InlineData("S\tAtrxReport\nE\tAtrxReport\n", "Unable to read versions previous to 1.72")]
		[InlineData("S\tAtrxReport\t1.72\n\nE\tAtrxReport\n", "Malformed history file. Unexpected New Line")]
		[InlineData("S\tAtrxReport\t1.72\nS\tAtrxForm\nE\tAtrxReport\n", "Invalid ending tag \"AtrxReport\"")]
		[InlineData("E\tAtrxReport\n", "Invalid ending tag \"AtrxReport\"")]
		public void FileThatBreaksTheFormatEndsInTheReadersMessage(string body, string message)
		{
			// The exception type is left open; only the message text is compared.
			Exception e = Assert.ThrowsAny<Exception>(() => Load(body));
			Assert.Equal(message, e.Message);
		}

		[Theory]
		[InlineData("S\tAtrxReport\t2.5\nV\treportinfo\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t4\nE\tAtrxReport\n", 4)]
		[InlineData("S\tAtrxReport\t1.72\r\nV\tREPORTINFO\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t4\r\nE\tAtrxReport\r\n\r\n", 4)]
		[InlineData("S\tAtrxReport\t1.72\nX\tREPORTINFO\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t4\nE\tAtrxReport\n", 0)]
		[InlineData("S\tAtrxReport\t1.72\nS\tNotes\nS\tAtrxForm\nV\tREPORTINFO\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t4\nE\tNotes\nE\tAtrxReport\n", 0)]
		public void LinesAndSectionsTheReaderAcceptsOrSkips(string body, int quarter)
		{
			// Rows: any version from 1.72 up, members matched in any case; CRLF and one closing
			// blank line; unknown line kinds ignored; unknown sections skipped whole, nested starts too.
			Assert.Equal(quarter, Load(body).QuarterNumber);
		}
	}
}
