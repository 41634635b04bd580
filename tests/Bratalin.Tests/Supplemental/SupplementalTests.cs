/*
 * Runs the validator with an empty script and --fy on a transport folder each test builds, then
 * compares the exit code, standard output and standard error. The supplementary validators cover
 * W-2, 1099 and T5018 transports across fiscal years. Start makes the folder, lets the setup fill
 * it, runs, disposes the run and returns it for its results. Sample files come from a supplemental
 * folder beside the validator test data, and each 1099 file is built from the ten99.xml template.
 * The expected exit codes are 0 with no errors, 1 when errors are printed, 2 for a bad argument
 * and 3 when a validator throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bratalin.Tests.Validator;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Supplemental;
using Xunit;

namespace Bratalin.Tests.Supplemental
{
    /// <summary>
    /// The supplementary validators run by the start with <c>--fy</c> on hand-made transports;
    /// 1099 transports are the template ten99.xml with the form name and the fields of a case.
    /// </summary>
    public class SupplementalTests
    {
        /// <summary>
        /// A sibling folder of the one that holds ValidatorRun.Data.
        /// </summary>
        private static readonly string Data = Path.Combine(Path.GetDirectoryName(ValidatorRun.Data), "supplemental");

        /// <summary>
        /// Expected line when a WI state box has a blank state account number.
        /// </summary>
        private const string WiNoStateId = "Error[row 1] State Account Number for WI is blank.\n";
        /// <summary>
        /// Expected line when state withholding is reported with no state ID. The test recipient's
        /// name is part of the text.
        /// </summary>
        private const string WithheldNoStateId = "Error[row 1] Recipient Jane Doe has State Withholding reported, but no State ID\n";

        /// <summary>Runs the start with an empty script on a transport folder the setup fills.</summary>
        private static ValidatorRun Start(Action<string> setup, string ein = "12-3456789", string year = "2025")
        {
            // An empty script, so any output comes from the supplementary validators chosen by
            // --fy.
            var run = new ValidatorRun("");
            var transport = Directory.CreateDirectory(Path.Combine(run.Folder, "transport")).FullName;
            // The setup fills the folder before Run, because the run reads the transport from it.
            setup(transport);
            run.Run(Path.Combine(run.Folder, "test.vs"), transport, ein, "--fy", year);
            // Disposed before returning; the tests read Code, Out and Err from the disposed run.
            run.Dispose();
            return run;
        }

        private static void Copy(string folder, params string[] files)
        {
            // Only the file name is kept, so "w2/w2.xml" lands as w2.xml at the top of the
            // transport.
            foreach (var file in files)
                File.Copy(Path.Combine(Data, file), Path.Combine(folder, Path.GetFileName(file)));
        }

        /// <summary>A 1099 form from the template; fields "Name=Value;…" go on the payer row when named Payer*, else on row 1.</summary>
        private static void Ten99(string folder, string form, string fields)
        {
            // Each "Name=Value" pair becomes an RptField row. Names starting with "Payer" go on
            // item 0 and all others on item 1. Empty entries are dropped, so "" gives no rows:
            // "PayerCountry=CANADA;RecptCity=" gives one row on item 0 and one on item 1.
            var rows = string.Concat(fields.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split('='))
                .Select(x => "      <RptField Name=\"" + x[0] + "\" ItemNum=\"" + (x[0].StartsWith("Payer") ? 0 : 1) + "\" Value=\"" + x[1] + "\"/>\n"));
            // In the template, {0} is replaced by the form name and {1} by the generated rows.
            File.WriteAllText(Path.Combine(folder, form + ".xml"), File.ReadAllText(Path.Combine(Data, "ten99.xml")).Replace("{0}", form).Replace("{1}", rows));
        }

        [Fact]
        public void W2TransportGetsTheW2Rules()
        {
            var run = Start(x => Copy(x, "w2/w2.xml"), "98-7654321");
            // Errors were printed, so the exit code is 1.
            Assert.Equal(1, run.Code);
            // The W-2 rules run under the EIN 98-7654321 passed to Start, which gives the EIN
            // mismatch on row 0. The messages must come in exactly this order.
            Assert.Equal("Error[row 3] Ann Poe has a blank Social Security Number\n"
                         + "Error[row 1] Company Zip Code cannot be blank.\n"
                         + "Error[row 0] Company EIN mismatch, please contact your payroll or accounting support team.\n"
                         + "Error[row 1] federal withheld > federal wages (1200.00>=1000.00)\n"
                         + "Error[row 1] Employee Jane Doe: 111-11-1111 address has an invalid Zip Code\n"
                         + "Error[row 1] Box 12a1 must have both a code and an amount.\n"
                         + "Error[row 1] State XX is not a valid state.\n"
                         + "Error[row 1] StateID must have a value if State has a value (State=XX)\n"
                         + "Error[row 2] Employee John Roe: 222-22-2222 has a blank City\n"
                         + "Error[row 2] Employee John Roe: 222-22-2222 address has invalid State.\n"
                         + "Error[row 2] LocalWages must have a value if Local has a value (Local=MADISON)\n"
                         + "Error[] State Wages from W-3_SSA.xml must equal total of all State Wages on W-2_SSA.xml (1000.00 != 999.00)\n", run.Out);
        }

        [Fact]
        public void Fy2021FindsAnSsnRepeatedOnALaterRow()
        {
            // Row 3 gets the SSN that row 1 already has, and rows 1 and 3 both get a blank
            // Employment Code. Under 2021 the duplicate is reported on the later row, row 3,
            // first.
            var run = Start(x => File.WriteAllText(Path.Combine(x, "w2.xml"), File.ReadAllText(Path.Combine(Data, "w2/w2.xml"))
                .Replace("<RptField Name=\"SSN\" ItemNum=\"3\" Value=\"\"/>", "<RptField Name=\"SSN\" ItemNum=\"3\" Value=\"111-11-1111\"/><RptField Name=\"Employment Code\" ItemNum=\"3\" Value=\"\"/>")
                .Replace("<RptField Name=\"SSN\" ItemNum=\"1\"", "<RptField Name=\"Employment Code\" ItemNum=\"1\" Value=\"\"/><RptField Name=\"SSN\" ItemNum=\"1\"")), year: "2021");
            Assert.StartsWith("Error[row 3] Duplicate SSN's found for Jane Doe: 111-11-1111", run.Out);
        }

        [Fact]
        public void ValidatorExceptionEndsTheRunWithItsName()
        {
            var run = Start(x => Copy(x, "t5018/t5018.xml"));
            // A validator that throws ends the run with code 3, and standard error names the
            // validator before its message.
            Assert.Equal(3, run.Code);
            Assert.StartsWith("Supplementary validator Static.T5018SupplementaryValidator failed: ", run.Err);
        }

        [Theory]
        [InlineData("1099-r", "R1 State=WI;R StateID1=;R State Withheld1=10;R Gross Distribution=100;R Taxable Amount=200;R Federal Withheld=250",
            WiNoStateId + WithheldNoStateId + "Error[row 1] Jane Doe: 123-45-6789 has Gross Distribution that is less than the Taxable Amount. Box 1 must be equal to or greater than Box 2a.\n"
            + "Error[row 1] R Taxable Amount > R Federal Withheld (200 > 250)\n")]
        [InlineData("1099-div", "DIV1 State=WI;DIV1 StateID=;DIV1 State Withheld=10;Div Total Dividends=1;Div Qualified Dividends=2",
            WiNoStateId + WithheldNoStateId + "Error[row 1] Jane Doe: 123-45-6789 has Total Dividends that are less than the Qualified Dividends. Box 1a must be equal to or greater than Box 1b.\n")]
        [InlineData("1099-misc", "Misc1 State=WI;Misc1 State ID=;Misc1 State WH=10", WiNoStateId + WithheldNoStateId)]
        [InlineData("1099-nec", "NEC1 State=WI;NEC1 State ID=;NEC1 State WH=10", WiNoStateId + WithheldNoStateId)]
        [InlineData("1099-int", "INT1 State=WI;INT1 StateID=;INT1 State Withheld=10", WiNoStateId + WithheldNoStateId)]
        [InlineData("1099-k", "K1 State=WI;K1 State ID=;K1 State WH=10", WiNoStateId + WithheldNoStateId)]
        [InlineData("1099-patr", "PATR D State=WI;PATR StateID=;PATR State Withheld=10", WiNoStateId + WithheldNoStateId)]
        [InlineData("1099-w2g", "G State=WI;G StateID=;G State Withheld=10", WiNoStateId + WithheldNoStateId)]
        // no state ID column: an agency for the state always asks for one
        [InlineData("1099-s", "1099S State=WI;S1 State Withheld=10", WiNoStateId)]
        [InlineData("1099-1098", "1098 State=WI;10981 State Withheld=10", WiNoStateId)]
        public void Ten99TransportGetsTheStateRulesOfItsForm(string form, string fields, string expected)
        {
            // The header file is present, so only the state rules of the form can fire.
            var run = Start(x => { Copy(x, "acme.header.xml"); Ten99(x, form, fields); });
            // Comparing tuples shows both the code and the output when the test fails.
            Assert.Equal((1, expected), (run.Code, run.Out));
        }

        [Theory]
        [InlineData("", "123456789", true, "")]
        [InlineData("", "98-7654321", true, "Error[row 0] Payer EIN mismatch, please contact your payroll or accounting support team.\n")]
        [InlineData("PayerCountry=CANADA;PayerState=;PayerZip[xxxxx00000]=", "12-3456789", true, "")]
        [InlineData("PayerCountry=UNITED STATES;PayerState=;PayerZip[xxxxx00000]=", "12-3456789", true, "Error[row 0] Payer State cannot be blank.\nError[row 0] Payer Zip cannot be blank.\n")]
        [InlineData("RIN=###-##-####", "12-3456789", true, "Error[row 1] Recipient Jane Doe TIN (Tax Identification Number) cannot be blank.\n")]
        [InlineData("RecptCountry=CANADA;RecptCity=;RecptZip[xxxxx00000]=", "12-3456789", true, "")]
        [InlineData("RecptCity=", "12-3456789", true, "Error[row 1] Recipient Jane Doe: 123-45-6789 has a blank City.\n")]
        [InlineData("EntityId=", "12-3456789", true, "Error[row 1] We are unable to accept your filing due to an error. Please contact support at (555) 010-0100 M-F 8-5 central time for assistance with resolving this error.\n")]
        [InlineData("Misc1 State=XX", "12-3456789", true, "Error[row 1] State XX is not a valid state.\n")]
        [InlineData("Misc1 State=WI;Misc1 State ID=036", "12-3456789", true, "")]
        [InlineData("Misc2 State=WI;Misc2 State ID=", "12-3456789", true, WiNoStateId)]
        [InlineData("Misc1 State=WI;Misc1 State ID=;Misc1 State WH=10", "12-3456789", false, "Cannot find header\n" + WithheldNoStateId)]
        public void Ten99SharedRules(string fields, string ein, bool header, string expected)
        {
            // The header is left out only in the last row, which adds "Cannot find header" before
            // the error lines.
            var run = Start(x => { if (header) Copy(x, "acme.header.xml"); Ten99(x, "1099-misc", fields); }, ein);
            // The expected code is 1 exactly when an Error line is expected, and 0 otherwise.
            Assert.Equal((expected.Contains("Error") ? 1 : 0, expected), (run.Code, run.Out));
        }

        [Fact]
        public void NoTransportFormGetsTheEmptyTransportValidator()
        {
            // A form with no transport rules, no fields and no header still gets the empty
            // transport validator's checks.
            var run = Start(x => Ten99(x, "1099-NoTransport", ""));
            Assert.Equal("Cannot find header\nError[row 1] Recipient Jane Doe: 123-45-6789 has a blank Address.\n", run.Out);
        }

        [Theory]
        [InlineData("<Batch><FilingFirstDate>2024-04-01</FilingFirstDate><FilingLastDate>2025-03-31</FilingLastDate></Batch>", 0)]
        [InlineData("<Batch><FilingFirstDate>2025-01-01</FilingFirstDate><FilingLastDate>2025-12-30</FilingLastDate></Batch>", 1)]
        [InlineData("<Batch><f d1=\"2024-04-01\" d2=\"2025-04-01\"/></Batch>", 1)]
        public void T5018FilingCoversOneFiscalYear(string header, int code)
        {
            // The T5018 form together with a header file holding the dates of the row.
            var run = Start(x => { Copy(x, "t5018/t5018.xml"); File.WriteAllText(Path.Combine(x, "t.header.xml"), header); });
            Assert.Equal((code, code == 0 ? "" : "Error[] Form Period Dates for T5018s should be a full fiscal year based on the company's setup in the CRA System.\n"), (run.Code, run.Out));
        }

        /// <summary>
        /// Every 1099 form and a W-2/W-3 in one transport without header: each 1099 validator of the
        /// year reports the blank EntityId once, the W-2 validator (none in 2014) the W-3 totals.
        /// </summary>
        [Theory]
        [InlineData("2014", 7)]
        [InlineData("2015", 7)]
        [InlineData("2016", 7)]
        [InlineData("2017", 9)]
        [InlineData("2018", 9)]
        [InlineData("2019", 9)]
        [InlineData("2020", 9)]
        [InlineData("2021", 10)]
        [InlineData("2022", 10)]
        [InlineData("2023", 10)]
        [InlineData("2024", 10)]
        [InlineData("2025", 10)]
        public void EveryFiscalYearRunsOnItsForms(string year, int ten99s)
        {
            // Ten 1099 forms, each written with a blank EntityId, so every 1099 validator of the
            // year reports it once.
            var forms = new[] { "r", "div", "misc", "nec", "int", "k", "s", "patr", "w2g", "1098" };
            var run = Start(x =>
            {
                Copy(x, "w2/w2.xml");
                foreach (var form in forms)
                    Ten99(x, "1099-" + form, "EntityId=");
            }, year: year);
            Assert.Equal("", run.Err);
            // Counts the support message lines, which equals the number of 1099 validators that
            // ran.
            Assert.Equal(ten99s, run.Out.Split('\n').Count(x => x.Contains("unable to accept your filing")));
            // The W-3 totals line appears in every year except 2014.
            Assert.Equal(year != "2014", run.Out.Contains("State Wages from W-3_SSA.xml must equal"));
            // Output must contain no raw ERRORMESSAGE text.
            Assert.DoesNotContain("ERRORMESSAGE", run.Out);
        }

        [Theory]
        [InlineData(new[] { "--fy", "2013" }, "No supplementary validators for fiscal year `2013`\n")]
        [InlineData(new[] { "--fy" }, "usage: Bratalin.Validator <script> <transport> <ein> [--fy <year>] [--aes-key <key or key file>]\n")]
        public void UnknownFiscalYearIsAnArgumentError(string[] option, string message)
        {
            // Called directly, not through Start, with the supplemental folder as transport and
            // EIN "1". Both cases fail during argument handling with code 2 and the message on
            // standard error.
            var run = new ValidatorRun("").Run(new[] { "test.vs", Data, "1" }.Concat(option).ToArray());
            Assert.Equal((2, message), (run.Code, run.Err));
        }

        [Theory]
        [InlineData("\"E1StateWithheld\" ItemNum=\"1\" Value=\"40.00\"", "\"E1StateWithheld\" ItemNum=\"1\" Value=\" \"", "Error[] State Withheld from W-3_SSA.xml must equal total of all State Withheld on W-2_SSA.xml (0 != 40.00)\n")]
        public void Fy2022W2WithABlankStateAmountReportsTheTotals(string text, string replacement, string expected)
        {
            var run = Start(x => File.WriteAllText(Path.Combine(x, "w2.xml"), File.ReadAllText(Path.Combine(Data, "w2/w2.xml")).Replace(text, replacement)), year: "2022");
            Assert.Equal((1, ""), (run.Code, run.Err));
            Assert.Contains(expected, run.Out);
        }

        [Fact]
        public void Ten99AmountThatIsNotANumberIsNotCompared()
        {
            // "N/A" is not a number, so the dividend boxes are not compared, and the run ends with
            // code 0 and no output.
            var run = Start(x => { Copy(x, "acme.header.xml"); Ten99(x, "1099-div", "Div Total Dividends=N/A;Div Qualified Dividends=2"); });
            Assert.Equal((0, "", ""), (run.Code, run.Out, run.Err));
        }

        /// <summary>The sample W-2 transport with an edit of its text.</summary>
        private static ValidatorRun StartOnW2(string year, Func<string, string> edit)
        {
            // The edit gets the whole sample W-2 text, and its result is written as w2.xml.
            return Start(x => File.WriteAllText(Path.Combine(x, "w2.xml"), edit(File.ReadAllText(Path.Combine(Data, "w2/w2.xml")))), year: year);
        }

        /// <summary>A W-3 without rows is reported once and no totals are compared; 2015 leaves it unreconciled, as it leaves a missing one.</summary>
        [Theory]
        [InlineData("2015")]
        [InlineData("2016")]
        [InlineData("2017")]
        [InlineData("2018")]
        [InlineData("2019")]
        [InlineData("2020")]
        [InlineData("2021")]
        [InlineData("2022")]
        [InlineData("2023")]
        [InlineData("2024")]
        [InlineData("2025")]
        public void W2WithoutW3ReportsTheMissingW3Once(string year)
        {
            // Cuts the text at the W-3 page and closes the file with an empty W-3 page. 2015 does
            // not report it, and no year compares totals.
            var run = StartOnW2(year, x => x.Substring(0, x.IndexOf("<RptPage FrmPage=\"W-3_SSA\">")) + "<RptPage FrmPage=\"W-3_SSA\"/></RptData></AtrxReport>");
            Assert.Equal("", run.Err);
            Assert.Equal(year != "2015", run.Out.EndsWith("Error[] W-3_SSA.xml is missing from the transport.\n"));
            Assert.DoesNotContain("must equal total", run.Out);
        }

        /// <summary>Amounts as the W-3 totals read them: "$1,000.00" (US culture) and a blank of spaces.</summary>
        [Theory]
        [InlineData("2015")]
        [InlineData("2016")]
        [InlineData("2017")]
        [InlineData("2018")]
        [InlineData("2019")]
        [InlineData("2020")]
        [InlineData("2021")]
        [InlineData("2023")]
        [InlineData("2024")]
        [InlineData("2025")]
        public void W2CurrencyAmountsAreComparedPerEmployee(string year)
        {
            var run = StartOnW2(year, x =>
            {
                // Sets the culture to en-US inside the edit, before the run starts, so that
                // "$1,000.00" reads as a currency amount.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                // A second state box on row 1 adds 5.00 of wages and blank withholding. The
                // employee total becomes 1000.00 + 5.00 = 1005.00, compared with 999.00 on the
                // W-3.
                return x.Replace("Value=\"1000.00\"", "Value=\"$1,000.00\"").Replace("<RptField Name=\"12a1\"",
                    "<RptField Name=\"E2State\" ItemNum=\"1\" Value=\"WI\"/><RptField Name=\"E2StateWages\" ItemNum=\"1\" Value=\"5.00\"/><RptField Name=\"E2StateWithheld\" ItemNum=\"1\" Value=\" \"/><RptField Name=\"12a1\"");
            });
            Assert.Equal("", run.Err);
            Assert.Contains("federal withheld", run.Out);
            Assert.EndsWith("Error[] State Wages from W-3_SSA.xml must equal total of all State Wages on W-2_SSA.xml (1005.00 != 999.00)\n", run.Out);
        }

        /// <summary>A company row without EIN, or no company row: the blank EIN is reported and not compared.</summary>
        [Theory]
        [InlineData("2015", true)]
        [InlineData("2016", true)]
        [InlineData("2017", true)]
        [InlineData("2018", true)]
        [InlineData("2019", true)]
        [InlineData("2021", true)]
        [InlineData("2024", true)]
        [InlineData("2015", false)]
        [InlineData("2016", false)]
        [InlineData("2017", false)]
        [InlineData("2018", false)]
        [InlineData("2019", false)]
        [InlineData("2020", false)]
        [InlineData("2021", false)]
        [InlineData("2023", false)]
        [InlineData("2024", false)]
        [InlineData("2025", false)]
        public void W2WithoutCompanyEinReportsItBlank(string year, bool companyRow)
        {
            // Drops every EIN line. Without companyRow it also drops every line whose name starts
            // with C, which removes the company row.
            var run = StartOnW2(year, x => string.Join("\n", x.Split('\n').Where(l => !l.Contains("Name=\"EIN\"") && (companyRow || !l.Contains("Name=\"C")))));
            Assert.Equal("", run.Err);
            // A blank company EIN is reported on row 1, and no mismatch against the EIN argument
            // is attempted.
            Assert.Contains("Error[row 1] Company EIN (Employer Identification Number) cannot be blank.\n", run.Out);
            Assert.DoesNotContain("EIN mismatch", run.Out);
        }

        /// <summary>An Indiana state box needs a county locality (2025 dropped the check).</summary>
        [Theory]
        [InlineData("2015")]
        [InlineData("2016")]
        [InlineData("2017")]
        [InlineData("2018")]
        [InlineData("2019")]
        [InlineData("2020")]
        [InlineData("2021")]
        [InlineData("2023")]
        [InlineData("2024")]
        public void W2InIndianaNeedsACountyLocality(string year)
        {
            // Row 1's state becomes IN, and a second state ID is added before box 12a1. The test
            // expects the missing-locality error for that employee's SSN.
            var run = StartOnW2(year, x => x.Replace("Name=\"E1State\" ItemNum=\"1\" Value=\"XX\"", "Name=\"E1State\" ItemNum=\"1\" Value=\"IN\"")
                .Replace("<RptField Name=\"12a1\"", "<RptField Name=\"E2StateID\" ItemNum=\"1\" Value=\"1\"/><RptField Name=\"12a1\""));
            Assert.Equal("", run.Err);
            Assert.Contains("Error[row 1] Incorrect or missing locality for state with SSN 111-11-1111\n", run.Out);
        }
    }
}
