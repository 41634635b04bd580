/*
 * Implements the script function that reads one named cell's value from a form row. Execute
 * requires exactly two arguments, a row and a field name. It rejects a null row with a hint to
 * skip empty rows and raises an error for an unknown field. Each successful read is recorded in
 * scope.SourceFormFields before the value is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    internal class GetItemValue : FunctionCallBase
    {
        private static readonly FunctionSignature[] _signatures;

        static GetItemValue()
        {
            _signatures = new FunctionSignature[] {
                new FunctionSignature(new [] {
                    new ParameterInfo("item", "Item to get value from"),
                    new ParameterInfo("name", "Name of the value")
                }, "Object", "Gets a specific value from an item in a report.")
            };
        }

        public override FunctionSignature[] Signatures => _signatures;

        public GetItemValue(ScriptLocation location) : base(location)
        {
        }

        public override string Name => "get-item-value";

        public override object Execute(Execution.Scope scope, object[] args, object[] rawArgs)
        {
            if (args.Length != 2)
            {
                throw new Execution.RuntimeException(Location, "`get-item-value` should only have two arguments. `get-item-value item field-name");
            }
            var item_obj = args[0];
            // A null row gets its own message, pointing the script author at skipping it, before
            // the type check runs.
            if (item_obj == null)
            {
                throw new Execution.RuntimeException(Location, "get-item-value `{0}`: The row is empty. You may need to skip it or skip-empty", item_obj);
            }
            if (item_obj.Not<FormRow>())
            {
                throw new Execution.RuntimeException(Location, "`{0}` is not valid for the first argument. `get-item-value item field-name", item_obj);
            }

            var item = item_obj.As<FormRow>();

            var field_name_obj = args[1];

            if (field_name_obj.Not<string>())
                throw new Execution.RuntimeException(Location, "`{0}` is not a valid argument for `get-item-value`", field_name_obj);
            if(field_name_obj is string)
            {
                string field_name = field_name_obj.As<string>();

                // The field check comes before the recording below, so a failed lookup leaves
                // SourceFormFields unchanged.
                if (!item.HasCell(field_name))
                {
                    throw new Execution.RuntimeException(Location, "There is no field named `{0}`.", field_name);

                }
                // The row's wfItemNum cell, when present, tags the record; rows without that cell
                // are tagged "0".
                string wfItemNum = "0";
                if (item.HasCell("wfItemNum"))
                {
                    wfItemNum = item["wfItemNum"].Value;
                }
                // Each read appends a (field, item number) pair, so reading the same field twice
                // from one row adds two entries.
                scope.SourceFormFields.Add(new System.Collections.Generic.KeyValuePair<string, string>(field_name, wfItemNum));
                return item[field_name].Value;

            }
            else
            {
                throw new Execution.RuntimeException(Location, "Something unexpected happened. Please check your syntax.");
            }
            
        }
    }
}
