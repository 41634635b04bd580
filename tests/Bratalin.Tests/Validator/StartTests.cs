/*
 * Drives Program.Run with real arguments: the readme script on the Windows sample, a script on the
 * Mac sample, and argument or path errors with their exit codes.
 */
using System.IO;
using Xunit;

namespace Bratalin.Tests.Validator
{
    public class StartTests
    {
        [Fact]
        public void ReadmeExampleRunsOnTheWindowsLayout()
        {
            var run = new ValidatorRun("").Run(Path.Combine(ValidatorRun.Data, "w2.vs"), Path.Combine(ValidatorRun.Data, "sample_win"), "12-3456789");
            // Exit code 1 comes with the Error line printed to stdout, while the run still prints
            // its other lines.
            Assert.Equal(1, run.Code);
            Assert.Equal("W-2 rows: 2\nW-2 state wages: 1000.00\n"
                         + "Error[w2.vs:19] Withheld 1200.00 exceeds wages 1000.00 - https://example.com/help/withheld\n"
                         + "Warn[w2.vs:28] W-3 state wages differ from the W-2 total - https://example.com/help/w3\n", run.Out);
        }

        [Fact]
        public void MacLayoutLoadsItsForm()
        {
            var run = new ValidatorRun("loop ($F_W2_SSA skip-empty) as $row\nprint (get-item-value $row \"SSN\")\nend loop\n");
            run.Run(Path.Combine(run.Folder, "test.vs"), Path.Combine(ValidatorRun.Data, "sample_mac"), "1");
            // Dispose runs before the asserts because Run has already captured the code and
            // output.
            run.Dispose();
            Assert.Equal((0, "123-45-6789\n"), (run.Code, run.Out));
        }

        [Theory]
        [InlineData(new[] { "a.vs" }, 2, "usage: Bratalin.Validator <script> <transport> <ein> [--fy <year>] [--aes-key <key or key file>]\n")]
        [InlineData(new[] { "missing.vs", "data/validator/sample_win", "1" }, 3, "Unable to find script")]
        [InlineData(new[] { "data/validator/w2.vs", "data/validator", "1" }, 3, "Transport error: ")]
        public void BadArgumentsAndPathsExitNonZero(string[] args, int code, string message)
        {
            // Data is data/validator under the assembly folder, so two levels up is the folder
            // that the relative data/ paths start from.
            var baseDir = Path.GetDirectoryName(Path.GetDirectoryName(ValidatorRun.Data));
            // Only three-argument cases are rewritten, and only the script and transport become
            // absolute; the single-argument usage case stays as given.
            for (var i = 0; i < args.Length && args.Length == 3; i++)
                args[i] = i < 2 ? Path.Combine(baseDir, args[i]) : args[i];
            var run = new ValidatorRun("").Run(args);
            Assert.Equal(code, run.Code);
            // StartsWith checks only the prefix, since the text after Unable to find script or
            // Transport error is not compared.
            Assert.StartsWith(message, run.Err);
        }
    }
}
