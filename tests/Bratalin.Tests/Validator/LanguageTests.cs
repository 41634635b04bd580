/*
 * Runs script text through ValidatorRun.Start and compares exit code, stdout and stderr. The cases
 * cover expression evaluation, control flow, every comparison operator, validate modes and
 * @include.
 */
using Xunit;

namespace Bratalin.Tests.Validator
{
    /// <summary>
    /// The script language through the start: script text in, printed lines and errors out.
    /// </summary>
    public class LanguageTests
    {
        /// <summary>
        /// 2 + 3 * 4 is (2 + 3) * 4 = 20; with parentheses it is 2 + 12 = 14, and 14 / 4 - 0.5 =
        /// 3.0.
        /// </summary>
        [Theory]
        // assignment and arithmetic: left to right, no precedence; parentheses group
        [InlineData("$x = 2 + 3 * 4\nprint $x", "20")]
        [InlineData("$x = 2 + (3 * 4)\n$y = $x / 4 - 0.5\nprint $x \" \" $y", "14 3.0")]
        // call statements with nested calls and modifiers
        [InlineData("$s = \"ab\"\nprint (str-combine $s (str-combine \"c\" \"d\")) \" \" ($s upper skip)", "abcd B")]
        // if / else if / else, conditions from a variable (true is 1), a call, a comparison
        [InlineData("$x = 3\nif $x is greater than 3\nprint \"big\"\nelse if $x is equal to 3\nprint \"three\"\nelse\nprint \"small\"\nend if", "three")]
        [InlineData("$t = true\nif $t\nprint \"t\"\nend if\nif empty \"\"\nprint \"e\"\nend if", "t\ne")]
        // loops over a range, a list and a form's rows, with continue and break
        [InlineData("loop 1 to 5 as $i\nif $i is equal to 2\ncontinue\nend if\nif $i is equal to 4\nbreak\nend if\nprint $i\nend loop", "1\n3")]
        [InlineData("$l = str-split \"a,b\" \",\"\nloop $l 7 to 8 as $s\nprint $s\nend loop", "a\nb\n7\n8")]
        [InlineData("loop $F_W3_SSA as $row\nprint (get-item-value $row \"State Wages\")\nend loop", "999.00")]
        // an unassigned $F_ variable is the transport's form, also for validate
        [InlineData("validate $F_W3_SSA is not-empty error \"u\" \"m\"\nprint $F_W3_SSA", "Form: W-3_SSA")]
        // comments, blank lines, end script
        [InlineData("# a comment\n\n    # indented\nprint \"a\" # trailing\nend script\nprint \"b\"", "a")]
        [InlineData("loop 1 to 3 as $i\nprint $i\nif $i is equal to 1\nend script\nend if\nprint \"after\"\nend loop\nprint \"top\"", "1")]
        // a missing value is no currency
        [InlineData("$x = $ghost\nvalidate $x is decimal-currency error \"u\" \"m\"", "Error[:0] m - u")]
        public void ScriptPrints(string script, string printed)
        {
            // Stderr must stay empty, so validation messages in these cases are expected on
            // stdout.
            var run = ValidatorRun.Start(script);
            Assert.Equal("", run.Err);
            Assert.Equal(printed + "\n", run.Out);
        }

        [Theory]
        [InlineData("1", "equal to", "1", "yes")]
        [InlineData("1", "not equal to", "2", "yes")]
        [InlineData("2", "greater than", "1", "yes")]
        [InlineData("2", "less than", "1", "no")]
        [InlineData("2", "greater than or equal to", "2", "yes")]
        [InlineData("3", "less than or equal to", "2", "no")]
        [InlineData("\"abc\"", "equal to", "\"abc\"", "yes")]
        [InlineData("\"Abc.txt\"", "like", "\"a*.TXT\"", "yes")]
        [InlineData("\"abc\"", "not like", "\"a?d\"", "yes")]
        [InlineData("\"xabcx\"", "like", "\"abc\"", "no")]
        [InlineData("\"abc\"", "rx equal to", "\"^A.C$\"", "yes")]
        [InlineData("\"abc\"", "not rx equal to", "\"^b\"", "yes")]
        [InlineData("\"b\"", "equal to any of", "$l", "yes")]
        [InlineData("\"c\"", "not equal to any of", "$l", "yes")]
        [InlineData("\"10\"", "greater than", "9", "yes")]
        public void EveryComparisonOperator(string left, string op, string right, string result)
        {
            // $l is set to the list a, b first so the any-of operators have something to compare
            // against; like must match the whole string, so "xabcx" like "abc" is no.
            var run = ValidatorRun.Start($"$l = str-split \"a,b\" \",\"\nif {left} is {op} {right}\nprint \"yes\"\nelse\nprint \"no\"\nend if");
            Assert.Equal(result + "\n", run.Out);
        }

        [Fact]
        public void ValidateReportsModeLocationMessageAndHelpUrl()
        {
            // The define makes -3 fail positive, 12.50 passes decimal-currency so the fatal never
            // fires, 12.5 fails it and warns with its own value as the message, and the
            // else-branch validate never runs.
            var run = ValidatorRun.Start(
                "define positive\n    if $VALUE is less than or equal to 0\n        fail\n    end if\nend define\n"
                + "$amt = \"-3\"\nvalidate $amt is positive error \"http://help/amt\" \"amt must be positive\"\n"
                + "$ok = \"12.50\"\nvalidate $ok is decimal-currency fatal \"u\" \"never\"\n"
                + "$cur = \"12.5\"\nvalidate $cur is decimal-currency warn \"http://help/cur\" $cur\n"
                + "if empty \"\"\nelse\nvalidate $cur is not-empty error \"u\" \"m\"\nend if\n");
            // Exit code 1 comes from the error, since warnings alone give 0.
            Assert.Equal((1, "Error[test.vs:3] amt must be positive - http://help/amt\nWarn[:0] 12.5 - http://help/cur\n"), (run.Code, run.Out));
        }

        [Fact]
        public void WarningsAloneAreNotFatal()
        {
            var run = ValidatorRun.Start("create-warn \"http://w\" \"careful\"");
            Assert.Equal((0, "Warn[test.vs:1] careful - http://w\n"), (run.Code, run.Out));
        }

        [Fact]
        public void IncludeSplicesTheScriptNextToIt()
        {
            // common.vs sees $x set before the include, and the $y it sets is visible after it.
            var run = ValidatorRun.Start("$x = \"X\"\n@include \"common.vs\"\nprint $y", "common.vs", "print \"in \" $x\n$y = 2");
            Assert.Equal("in X\n2\n", run.Out);
        }
    }
}
