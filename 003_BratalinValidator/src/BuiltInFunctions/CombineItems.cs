/*
 * Returns a copy of a form in which each non-null row gains one extra cell, named by the second
 * argument. That cell's value is the concatenation of the row's values in the listed columns. The
 * arguments are the form, the new cell's name and one or more column names. The column names
 * become keys of a dictionary that is reset to empty strings before every row, filled while that
 * row's cells are copied, and then joined. The copy keeps the source form's name and signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    class CombineItems : FunctionCallBase
    {
        static readonly FunctionSignature[] _signatures
        = {
              new FunctionSignature(
                          param:new []
                          {
                              new ParameterInfo("form","The form to look through"),
                              new ParameterInfo("name","Name of the composite row that gets created"),
                              new ParameterInfo("items","Name of the items that are going to be combined")
                          },
                          returnType:"Form",
                          description:"Returns a new form with multipe items combined.")
          };
        public override FunctionSignature[] Signatures => _signatures;

        public CombineItems(ScriptLocation location) : base(location)
        {
        }
        public override string Name => "combine-items";
        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            if(args.Length < 3)
            {
                throw Error("should have 3 or more arguments.");
            }

            var form = args[0].As<Form>();
            if(form == null)
            {
                throw Error("The first argument must be a Form");
            }

            var itemName = args[1].As<string>();
            // Null, empty and whitespace-only names are all rejected.
            if(string.IsNullOrEmpty((itemName ?? "").Trim()))
            {
                throw Error("The second argument must be the name of the item");
            }
            
            // A name that any row already uses as a column is refused, so the added cell never
            // duplicates an existing column.
            if(form.Rows.Any(x => x != null && x.HasCell(itemName)))
            {
                throw Error("Form {0} already has an item named {1}", form.Name, itemName);
            }

            var newForm = new Form(form.Name, form.Signature);

            // Keys are the column names to combine. Listing a name twice leaves one key, so that
            // column's value is joined only once.
            var dic = new Dictionary<string, string>(args.Length - 2);

            for (int i = 2; i < args.Length; ++i)
            {
                var arg = args[i].As<string>();
                // Each column name gets the same blank check as the item name; the index in the
                // message is the argument position, starting at 2.
                if(string.IsNullOrEmpty((arg ?? "").Trim()))
                {
                    throw Error("Argument {0} must be a string and not be empty", i);
                }

                dic[arg] = "";
            }

            foreach(var row in form.Rows)
            {
                if(row != null)
                {
                    var newCell = new List<FormCell>();
                    // Values are reset per row, so a column missing from this row adds an empty
                    // string instead of the previous row's value.
                    foreach (var key in dic.Keys.ToList())
                        dic[key] = "";
                    for(int i = 0; i < row.Length; ++i)
                    {
                        var cell = new FormCell(row[i+1].Value, row[i+1].ColumnName);
                        // Every cell is copied, and only cells whose column is a key also record
                        // their value.
                        if(dic.ContainsKey(cell.ColumnName))
                        {
                            dic[cell.ColumnName] = cell.Value;
                        }

                        newCell.Add(cell);
                    }

                    // Joins in the dictionary's enumeration order with no separator, e.g. keys
                    // first and last with cells Ann and Lee give AnnLee. The combined cell goes
                    // after all copied cells.
                    newCell.Add(new FormCell(string.Join("", dic.Select(x => x.Value).ToArray()), itemName));

                    // The row keeps its Id and is passed the original form while being added to
                    // newForm.
                    var newRow = new FormRow(row.Id, newCell, form);
                    newForm.AddRow(newRow);
                } 
            }

            return newForm;
        }
        private RuntimeException Error(string message, params object[] args)
        {
            return new RuntimeException(Location, "`" + Name + "` " + string.Format(message, args));
        }
    }
}
