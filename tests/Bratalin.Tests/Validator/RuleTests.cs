/*
 * Runs scripts through the full start and checks the exact stderr text and exit code of each
 * failure, plus a few comparison rules that print on success. Failures come in four kinds: Parse,
 * Compile, Runtime and Validation. Each names the script file and line in brackets, and the line
 * counts comment lines too.
 */
using Xunit;

namespace Bratalin.Tests.Validator
{
    /// <summary>
    /// The rules the language rests on and its error paths: every parse, compile or runtime
    /// error stops the start with exit code 3 and its location.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Messages are matched exactly, so the trailing space after Obsolete and the missing full
        /// stop in the `$q` case matter. An unclosed block is reported at [:-1] with no file name.
        /// Variables set inside if or loop bodies stay out of scope after the block ends.
        /// </summary>
        [Theory]
        // scoping and declaration
        [InlineData("print $nope", "Compile error[test.vs:1] Variable `$nope` doesn't exist.")]
        [InlineData("$a = 1\nif $a\n$y = 2\nend if\nprint $y", "Compile error[test.vs:5] Variable `$y` doesn't exist.")]
        [InlineData("loop 1 to 2 as $i\nend loop\nprint $i", "Compile error[test.vs:3] Variable `$i` doesn't exist.")]
        [InlineData("validate $q is not-empty error \"u\" \"m\"", "Compile error[test.vs:1] Variable `$q` doesn't exist")]
        // functions and types
        [InlineData("get-form 1", "Compile error[test.vs:1] Function get-form is Obsolete. ")]
        [InlineData("$f = get-forms \"W-2\"", "Compile error[test.vs:1] Function get-forms is Obsolete. ")]
        [InlineData("foo 1", "Compile error[test.vs:1] Function foo doesn't exist.")]
        [InlineData("$q = 1\nvalidate $q is nothing error \"u\" \"m\"", "Compile error[test.vs:2] `nothing` Not recognized.")]
        [InlineData("if nosuchfn 1\nend if", "Compile error[test.vs:1] Function nosuchfn doesn't exist.")]
        // blocks
        [InlineData("$a = 1\nif $a\nprint 1", "Compile error[:-1] Script does not end properly.")]
        [InlineData("$a = 1\nif $a\nelse\nelse\nend if", "Compile error[test.vs:4] `else` isn't valid here")]
        [InlineData("$a = 1\nprint $a\n$a", "Compile error[test.vs:3] `$a` is not valid here")]
        [InlineData("end loop", "Parse error[test.vs:1] Can't have end loop without matching loop.")]
        // malformed lines, located after comments
        [InlineData("# c\n\"a\" 1", "Parse error[test.vs:2] Can't parse `a 1`")]
        [InlineData("# c\n# d\n$x = 1 ~", "Parse error[test.vs:3] Unable to parse ~")]
        [InlineData("loop $x", "Parse error[test.vs:1] `loop $x` isn't valid, use `loop $list as $item` or `loop 1 to 10 as $item`")]
        [InlineData("$q = 1\nvalidate $q is not-empty oops \"u\" \"m\"", "Parse error[test.vs:2] `oops` isn't a valid error mode")]
        [InlineData("print ($s bogus)", "Parse error[test.vs:1] `bogus` isn't a modifier")]
        [InlineData("print 1 + 2", "Parse error[test.vs:1] print is not valid here")]
        [InlineData("@include \"missing.vs\"", "Compile error[test.vs:1] Unable to find script `missing.vs`")]
        // operator semantics and run-time checks
        [InlineData("$x = 1 / 0", "Runtime error[test.vs:1] You cannot divide by zero.")]
        [InlineData("$x = \"a\" \nif $x is greater than 1\nend if", "Runtime error[test.vs:2] `a` is not a valid number")]
        [InlineData("$x = 2\nif $x\nend if", "Runtime error[test.vs:2] `$x` is not a valid boolean")]
        [InlineData("$a = 1\nif $a\ncontinue\nend if", "Runtime error[test.vs:3] Continue can not be used outside of a Loop")]
        [InlineData("$l = load-list \"none\"", "Runtime error[test.vs:1] List none doesn't exist.")]
        [InlineData("print (get-item-value (get-at $F_W2_SSA 0) 5)", "Runtime error[test.vs:1] `5` is not a valid argument for `get-item-value`")]
        [InlineData("$l = 1\nprint (get-form-name 0)", "Runtime error[test.vs:2] Index was outside the bounds of the array.")]
        [InlineData("$n = 0 - 1\nprint (get-at \"abc\" $n)", "Runtime error[test.vs:2] The index can't be less than 0, not -1.")]
        [InlineData("fail", "Validation error[test.vs:1] Validation Error")]
        public void ErrorStopsWithLocation(string script, string error)
        {
            // Start runs the script on the sample Windows transport and then deletes the folder.
            // Adding a single newline requires stderr to hold exactly one line, with nothing
            // printed to it before the error.
            var run = ValidatorRun.Start(script);
            Assert.Equal((3, error + "\n"), (run.Code, run.Err));
        }

        [Fact]
        public void LikeWithAnEmptyPatternMatchesAnything()
        {
            // An empty like pattern still counts as a match, so the body prints.
            Assert.Equal("yes\n", ValidatorRun.Start("if \"abc\" is like \"\"\nprint \"yes\"\nend if").Out);
        }

        [Fact]
        public void StringsCompareExactlyAndListsByItemType()
        {
            // "1.0" and "1" differ as strings but equal as numbers; a list item only equals a value of its own type.
            var run = ValidatorRun.Start("$l = str-split \"1\" \",\"\nif \"1.0\" is equal to \"1\"\nprint \"s\"\nend if\nif \"1.0\" is equal to 1\nprint \"n\"\nend if\nif 1 is equal to any of $l\nprint \"l\"\nend if");
            // Of the three ifs, only the string-to-number comparison prints; str-split yields a
            // list whose item does not equal the number 1.
            Assert.Equal("n\n", run.Out);
        }
    }
}
