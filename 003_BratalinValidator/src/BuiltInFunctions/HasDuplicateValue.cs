/*
 * Implements the script function that returns 1 when any two rows of a form hold the same value in
 * a named field, ignoring case, and 0 otherwise. Execute requires exactly two arguments, a form
 * and a field name. It also requires at least one non-null row to have that field. It then scans
 * rows in order and stops at the first repeated value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    internal class HasDuplicateValue : FunctionCallBase
    {
        private static readonly FunctionSignature[] _signatures;

        static HasDuplicateValue()
        {
            _signatures = new FunctionSignature[] {
                new FunctionSignature(new [] {
                    new ParameterInfo("form", "The form to look through"),
                    new ParameterInfo("name", "The name of the item to compare")
                }, "Number", "Checks for duplicates in a form. Returns 1 if there are any duplicate values by name in a form, otherwise 0")
            };
        }

        public override FunctionSignature[] Signatures => _signatures;

        public HasDuplicateValue(ScriptLocation location) : base(location)
        {
        }

        public override string Name => "has-duplicate-value";

        public override object Execute(Execution.Scope scope, object[] args, object[] rawArgs)
        {
            if (args.Length != 2)
            {
                throw new Execution.RuntimeException(Location, "`has-duplicate-value` should only have two arguments. `has-duplicate-value form field-name");
            }

            var form_obj = args[0];

            if (form_obj.Not<Form>())
            {
                throw new Execution.RuntimeException(Location, "`{0}` is not valid for the first argument. `has-duplicate-value form field-name", form_obj);
            }

            var form = form_obj.As<Form>();

            var field_name_obj = args[1];

            if (field_name_obj.Not<string>())
                throw new Execution.RuntimeException(Location, "`{0}` is not a valid argument for `has-duplicate-value`", field_name_obj);
            if (field_name_obj is string)
            {
                var idstr = field_name_obj.As<string>();

                // A field absent from every row is a script error rather than a result of 0.
                // Otherwise, rows lacking the field are simply skipped in the scan.
                if (!form.Rows.Any(x => x != null && x.HasCell(idstr)))
                {
                    throw new Execution.RuntimeException(Location, "There is no field named `{0}`.", idstr);

                }

                // The list is searched linearly, so each row is compared against every earlier
                // value, using InvariantCultureIgnoreCase.
                var seen = new List<string>();

                foreach (var row in form.Rows)
                {
                    // Rows are indexed by item number, so gaps are null.
                    if (row == null) continue;
                    var cell = row[idstr];

                    if (cell != null)
                    {
                        // For values "X", "y", "x", the third matches "X" and the function returns
                        // 1 without reading later rows.
                        if (seen.Any(x => x.Equals(cell.Value, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            seen.Clear();
                            return 1;
                        }

                        seen.Add(cell.Value);
                    }
                }

                seen.Clear();
                // The result is a boxed int, 1 or 0, not a bool.
                return 0;
            }
            else
            {
                throw new Execution.RuntimeException(Location, "Something unexpected happened. Please check your syntax.");
            }
        }
    }
}
