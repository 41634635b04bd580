/*
 * Checks which built-in names are registered, then runs short scripts through ValidatorRun.Start
 * and compares stdout against the expected text with stderr empty. The name and content pairs
 * passed to Start supply the states.list and forms.map files that load-list and get-map-scripts
 * read. StartOn runs the form functions on the dups data.
 */
using System.Linq;
using Bratalin.Validator.BuiltInFunctions;
using Bratalin.Validator.BuiltInFunctions.Modifiers;
using Xunit;

namespace Bratalin.Tests.Validator
{
    /// <summary>
    /// The built-in functions, modifiers and validate types, as registered by reflection.
    /// </summary>
    public class BuiltInTests
    {
        [Fact]
        public void EveryBuiltInIsRegistered()
        {
            // The keys are sorted before joining so the result does not depend on dictionary
            // order; adding or removing a built-in means updating this string.
            Assert.Equal("combine-forms combine-items count create-error create-fatal create-warn empty get-at get-current-date get-day-of-the-week "
                         + "get-duplicate-items get-first-form get-form get-form-name get-forms get-item-value get-map-scripts has-duplicate-value "
                         + "has-forms list-forms list-types load-list print print-obj str-combine str-split",
                         string.Join(" ", FunctionCall.BuiltInFunctionCalls.Keys.OrderBy(x => x)));
            Assert.Equal("count empty lower skip skip-empty upper", string.Join(" ", ModifierBase.BuiltInModifiers.Keys.OrderBy(x => x)));
            // A type defined in the script is listed next to the built-in ones.
            Assert.Equal("decimal-currency\nnot-empty\npositive\n", ValidatorRun.Start("define positive\nend define\nlist-types").Out);
        }

        /// <summary>
        /// get-at counts from 0: "a;;b" splits into a, empty and b, so count is 3, skip and
        /// skip-empty each leave 2, and get-at 2 is b.
        /// </summary>
        [Theory]
        [InlineData("$s = \"Hello\"\nprint ($s lower) ($s upper) ($s skip) ($s count) ($s empty)", "helloHELLOello5False")]
        [InlineData("$l = str-split \"a;;b\" \";\"\nprint (count $l) ($l skip count) ($l skip-empty count) (get-at $l 2)", "322b")]
        [InlineData("$e = \"\"\nprint ($e skip count)", "0")]
        [InlineData("$s = \"ab\"\nprint ($s skip-empty)", "ab")]
        [InlineData("$s = \"x\"\nprint-obj $s 5 (str-combine \"a\" 1)", "$s = x\n5\na1")]
        [InlineData("print (count \"abc\") (count 12.50) (count $F_W2_SSA) (empty 0) (empty $F_NONE)", "352FalseTrue")]
        [InlineData("print (get-first-form \"W-3_SSA\") \" \" (get-first-form \"none\") \" \" (get-form-name 3)", "Form: W-3_SSA Form: none 1099-R")]
        [InlineData("print (get-day-of-the-week \"2024-03-05\")", "tuesday")]
        [InlineData("list-forms", "---------Forms---------\nW-2_SSA\nW-3_SSA\n1099-R\n-----------------------")]
        [InlineData("$l = load-list \"states\"\nprint (get-at $l 1) ($l count)", "IL2")]
        [InlineData("$m = get-map-scripts \"forms\"\nprint (get-at $m 1) ($m count)", "r.vs2")]
        [InlineData("$m = get-map-scripts \"none\"\nprint ($m count)", "0")]
        [InlineData("print-obj (create-warn \"u\" \"once\")", "\nWarn[test.vs:1] once - u")]
        [InlineData("create-error \"u1\" \"e\"\ncreate-warn \"u2\" \"w\"\ncreate-fatal \"u3\" \"f\"", "Error[test.vs:1] e - u1\nWarn[test.vs:2] w - u2\nFatal[test.vs:3] f - u3")]
        public void BuiltInGives(string script, string printed)
        {
            // Every case gets the same two files: states.list with two lines, and forms.map
            // mapping W-2_SSA alone and a group of three forms to two scripts.
            var run = ValidatorRun.Start(script, "states.list", "WI\nIL\n", "forms.map", "W-2_SSA = only.vs\nW-2_SSA, W-3_SSA, 1099-R = w2.vs, r.vs\n");
            Assert.Equal("", run.Err);
            Assert.Equal(printed + "\n", run.Out);
        }

        [Fact]
        public void GetCurrentDateIsDayMonthYear()
        {
            // Only the shape is checked, because the date differs between runs.
            Assert.Matches(@"^\d{1,2}/\d{1,2}/\d{4}\n$", ValidatorRun.Start("print (get-current-date)").Out);
        }

        [Fact]
        public void FormFunctionsHandleDuplicatesAndItemNumberGaps()
        {
            // print joins its values with no separator, so the duplicate check, the count, the
            // Pair value and the combined form run together in the expected line.
            var run = ValidatorRun.StartOn("dups",
                "$d = get-duplicate-items $F_W2 \"SSN\"\n$c = combine-items $F_W2 \"Pair\" \"SSN\" \"SSN\"\n"
                + "print (has-duplicate-value $F_W2 \"SSN\") ($d skip-empty count) (get-item-value (get-at $c 3) \"Pair\") (combine-forms \"both\" $F_W2 $F_W2)");
            Assert.Equal("12222-22-2222Form: both\n", run.Out);
        }

        [Fact]
        public void CombineItemsJoinsOnlyTheRowsOwnItems()
        {
            var run = ValidatorRun.StartOn("dups", "$c = combine-items $F_Pay \"both\" \"Code\" \"Amount\"\n"
                + "print (get-item-value (get-at $c 1) \"both\") \" \" (get-item-value (get-at $c 2) \"both\") \" \" (get-item-value (get-at $c 3) \"both\")");
            // A row without its own Code value gives only its Amount, as in the middle value 20.
            Assert.Equal("A10 20 C30\n", run.Out);
        }
    }
}
