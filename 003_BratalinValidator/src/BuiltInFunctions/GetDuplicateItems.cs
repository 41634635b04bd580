/*
 * Implements a script function that finds rows of a form sharing a value in a named field and
 * returns them as a new form. Execute requires exactly two arguments, a form and a field name. It
 * groups rows by that field's text, ignoring case, and copies every row from groups with two or
 * more members into a form built with the source form's name and signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    internal class GetDuplicateItems : FunctionCallBase
    {
        private static readonly FunctionSignature[] _signatures;

        static GetDuplicateItems()
        {
            _signatures = new FunctionSignature[]
            {
                new FunctionSignature(new [] {
                    new ParameterInfo("form", "The form to look through"),
                    new ParameterInfo("name", "The name of the item to compare")
                }, "Items", "Checks for duplicates in a form. Returns a list of items that are duplicates.")
            };
        }

        public override FunctionSignature[] Signatures => _signatures;

        public GetDuplicateItems(ScriptLocation location) : base(location)
        {
        }

        public override string Name => "get-duplicate-items";

        public override object Execute(Execution.Scope scope, object[] args, object[] rawArgs)
        {
            if (args.Length != 2)
            {
                throw new Execution.RuntimeException(Location, "`get-duplicate-items` should only have two arguments. `get-duplicate-items form field-name");
            }

            var form_obj = args[0];

            if (form_obj.Not<Form>())
            {
                throw new Execution.RuntimeException(Location, "`{0}` is not valid for the first argument. `get-duplicate-items form field-name", form_obj);
            }

            var form = form_obj.As<Form>();

            var field_name_obj = args[1];

            if (field_name_obj.Not<string>())
                throw new Execution.RuntimeException(Location, "`{0}` is not a valid argument for `get-duplicate-items`", field_name_obj);

            var field_name = field_name_obj.As<string>();

            // Keys compare with InvariantCultureIgnoreCase, so "Red" and "red" fall into the same
            // group.
            var dics = new Dictionary<string, List<FormRow>>(StringComparer.InvariantCultureIgnoreCase);

            var result_form = new Form(form.Name, form.Signature);
            //Collect our items
            foreach (var row in form.Rows)
            {
                // Rows that are null or lack the field are left out of the grouping, so they never
                // appear in the result.
                if (row == null) continue;
                var cell = row[field_name];
                if (cell == null) continue;
                if (dics.ContainsKey(cell.Value))
                {
                    dics[cell.Value].Add(row);

                }
                else
                {
                    dics.Add(cell.Value, new List<FormRow> { row });
                }

            }

            //Go through the ones that have non unique values
            foreach (var items in dics.Where(x => x.Value.Count > 1))
            {
                foreach(var r in items.Value)
                {
                    result_form.AddRow(r);
                }
            }
            

            return result_form;
        }
    }
}
