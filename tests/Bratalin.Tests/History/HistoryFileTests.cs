/*
 * Tests DataField.GetFormattedValue on a form with one field, under the invariant culture. The
 * field's content type and precision, together with the form's SuppressCommas flag, choose the
 * number or date format, and a pattern or keyword in the field name chooses how a date is shown.
 * Each row is checked twice: once by looking up the data name on the form, and once with the field
 * passed in directly under a data name that matches nothing, so both paths must agree.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Bratalin.Forms;
using Bratalin.Forms.History;
using Xunit;

namespace Bratalin.Tests.History
{
	public class HistoryFileTests : IDisposable
	{
		readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

		/// <summary>
		/// Fixes the culture so that separators, month names and day names match the expected
		/// strings.
		/// </summary>
		public HistoryFileTests()
		{
			// Values are parsed and formatted in the current culture.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		}

		public void Dispose()
		{
			Thread.CurrentThread.CurrentCulture = culture;
		}

		/// <summary>
		/// Examples from the rows: Numeric with precision 2 gives "1,234.50", and SuppressCommas
		/// drops the separator. An empty value stays empty. A Date value that does not parse, such
		/// as "soon", comes back unchanged. "%[Q]" on a November date gives quarter 4, and
		/// "%[QQ-YYYY]" on an August date gives "03-2024".
		/// </summary>
		[Theory]
		[InlineData("Box 1", EnumFieldContents.Numeric, 2, false, "1234.5", "1,234.50")]
		[InlineData("Box 1", EnumFieldContents.Numeric, 2, true, "1234.5", "1234.50")]
		[InlineData("Box 1", EnumFieldContents.PlainNumeric, 3, false, "1234.5", "1234.500")]
		[InlineData("Box 1", EnumFieldContents.Numeric, 2, false, "", "")]
		[InlineData("Name", EnumFieldContents.AsReceived, 0, false, "Acme", "Acme")]
		[InlineData("Hired", EnumFieldContents.Date, 0, false, "8/5/2024", "08/05/2024")]
		[InlineData("Hired", EnumFieldContents.Date, 0, false, "soon", "soon")]
		[InlineData("Hired %", EnumFieldContents.AsReceived, 0, false, "2024-08-05", "08/05/2024")]
		[InlineData("SHORT YEAR", EnumFieldContents.AsReceived, 0, false, "08/05/2024", "24")]
		[InlineData("Calendar Year", EnumFieldContents.AsReceived, 0, false, "08/05/2024", "2024")]
		[InlineData("Hired %[Month dd, yyyy]", EnumFieldContents.AsReceived, 0, false, "08/05/2024", "August 05, 2024")]
		[InlineData("Hired %[DDDD MON D Y]", EnumFieldContents.AsReceived, 0, false, "08/05/2024", "Monday Aug 5 24")]
		[InlineData("Hired [DDD MM/DD/YY]", EnumFieldContents.Date, 0, false, "08/05/2024", "Mon 08/05/24")]
		[InlineData("Quarter %[QQ-YYYY]", EnumFieldContents.AsReceived, 0, false, "08/05/2024", "03-2024")]
		[InlineData("Quarter %[Q]", EnumFieldContents.AsReceived, 0, false, "11/05/2024", "4")]
		public void ValueIsFormattedAsTheFieldSays(string name, EnumFieldContents contents, int precision, bool suppressCommas, string value, string expected)
		{
			Form form = new Form();
			// With this set, Numeric output loses its thousands separator, as the second row
			// shows.
			form.Behavior.SuppressCommas = suppressCommas;
			FormItem_Field field = new FormItem_Field { FieldName = name, FieldContents = contents, Precision = precision };
			form.AddFormItem(field);
			// The data name equals the field name, so the lookup on the form finds this field.
			DataField data = new DataField { DataName = name, DataValue = value };

			Assert.Equal(expected, data.GetFormattedValue(form));
			// "other" matches no field on the form, so the format can only come from the field
			// passed in.
			Assert.Equal(expected, new DataField { DataName = "other", DataValue = value }.GetFormattedValue(form, field));
		}
	}
}
