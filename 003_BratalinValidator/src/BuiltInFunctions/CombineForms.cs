/*
 * Builds one new form by copying, in argument order, the non-null rows of two or more existing
 * forms. Execute checks the arguments first: the name must be a non-blank string, and every
 * remaining argument must be a Form. Only after all checks pass does it create the result under a
 * new Guid signature. It then rebuilds each row cell by cell, and each new row keeps the source
 * row's Id.
 */
using System;
using System.Collections.Generic;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    class CombineForms : FunctionCallBase
    {
        static readonly FunctionSignature[] _signatures
        = {
              new FunctionSignature(
                          param:new []
                          {
                              new ParameterInfo("name","What to name the new form"),
                              new ParameterInfo("forms","Forms to combine")
                          },
                          returnType:"Form",
                          description:"Returns a new form that's a combination of all the forms provided.")
          };
        public override FunctionSignature[] Signatures => _signatures;

        public CombineForms(ScriptLocation location) : base(location)
        {
        }
        public override string Name => "combine-forms";
        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            // Three means the name plus at least two forms, so a call with a single form fails
            // here.
            if(args.Length < 3)
            {
                throw Error("should have 3 or more arguments.");
            }

            if(args[0].Not<string>())
            {
                throw Error("The first argument must be the new forms name.");
            }
            var newName = args[0].As<string>();
            if(string.IsNullOrWhiteSpace(newName))
            {
                throw Error("The first argument must not be empty.");
            }

            var forms = new List<Form>();
            for (int i = 1; i < args.Length; i++)
            {
                var obj = args[i];
                if(obj.Not<Form>())
                {
                    throw Error($"The argument {i} must be a Form");
                }
                
                var form = obj.As<Form>();
                forms.Add(form);
            }

            // Each call makes a new Guid string, so two combinations of the same forms do not
            // share a signature.
            var retVal = new Form(newName, Guid.NewGuid().ToString());

            foreach(var form in forms)
            {
                foreach(var row in form.Rows)
                {
                    // Null entries in Rows are skipped rather than copied as empty rows.
                    if(row != null)
                    {
                        var newCell = new List<FormCell>();
                        // Cells are read from row indexes 1 through row.Length. Each one is
                        // rebuilt as a new FormCell from its value and column name.
                        for(int j = 0; j < row.Length; ++j)
                        {
                            var cell = new FormCell(row[j+1].Value, row[j+1].ColumnName);
                            newCell.Add(cell);
                        }
                        // The new row keeps the source row's Id and is passed the source form, not
                        // retVal, before being added to the result.
                        var newRow = new FormRow(row.Id, newCell, form);
                        retVal.AddRow(newRow);
                    } 
                }
            }

            return retVal;
        }

        /// <summary>
        /// Prefixes the message with the function name in backticks and fills {n} slots from args,
        /// e.g. Error("x") gives "`combine-forms` x".
        /// </summary>
        private RuntimeException Error(string message, params object[] args)
        {
            return new RuntimeException(Location, "`" + Name + "` " + string.Format(message, args));
        }
    }
}
