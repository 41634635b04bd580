using System;
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Execution
{
    /// <summary>
    /// A representation of a variable
    /// </summary>
    [Serializable]
	internal class Variable
    {
        private readonly string _toString;
        private readonly string _toStringNoValue;

        /// <summary>
        /// A leading $ is stripped, so "$x" and "x" name the same variable.
        /// </summary>
        public Variable(string name, bool isFormVariable, IEnumerable<Bratalin.Validator.BuiltInFunctions.Modifiers.ModifierBase> mods = null)
        {
            IsFormVariable = isFormVariable;
            Name = name.TrimStart('$');

            if (mods == null)
            {
                Modifiers = new Bratalin.Validator.BuiltInFunctions.Modifiers.ModifierBase[0];
            }
            else
            {
                Modifiers = mods.ToArray();
            }

            if (Modifiers.Length == 0)
            {
                // The doubled braces leave a {0} placeholder that ToString(Scope) fills with the
                // value.
                _toString = $"${Name} = {{0}}";
                _toStringNoValue = $"${Name}";
                return;
            }

            string modStr = string.Join(" ", Modifiers.Select(x => x.Name).ToArray());

            _toString = $"(${Name} {modStr}) = {{0}}";
            _toStringNoValue = $"(${Name} {modStr})";
        }

		/// <summary>
		/// Names starting with F_ are form variables whose value falls back to a form in the
		/// transport.
		/// </summary>
		public Variable(string name) : this(name, name.TrimStart('$').StartsWith("F_"))
        {
        }

        public string Name { get; set; }

        public Bratalin.Validator.BuiltInFunctions.Modifiers.ModifierBase[] Modifiers { get; set; }

        public bool IsFormVariable { get; set; }

        public override string ToString()
        {
            return _toStringNoValue;
        }

        public string ToString(Scope scope)
        {
            object o = Get(scope);

            // Functions and filters will be displayed only once as they
            // may add to lists or do something which will display in the log
            // many more times
			if (o is Bratalin.Validator.BuiltInFunctions.FunctionCall)
            {
                return string.Format(_toString, (o as Bratalin.Validator.BuiltInFunctions.FunctionCall).Name);
            }
            else if (o is EquationAction)
            {
                return string.Format(_toString, o.As<EquationAction>());
            }
			else if (o is FormRow)
			{
				return string.Format(_toString, o.As<FormRow>().ToString());
			}
			else
			{
				return string.Format(_toString, o);
			}
        }

        public object Get(Scope scope)
        {
            // Stored functions, equations and variables are evaluated on every read, not only
            // once.
            object o = ResolveToObject(scope, scope.GetVariableValue(Name));

            // Form fields will not initially appear in the variable stack
            // but are usable like any other variable once it has been
            // used once
            if (o == null && IsFormVariable)
            {
                // Find the form
                Form form = null;
                for (var i = 0; i < scope.Transport.Forms.Length; i++)
                {
                    Form f = scope.Transport.Forms[i];

                    // Matching ignores case and the hyphens in form names, and compares against
                    // the name after its first two characters ("F_").
                    if (f.Name.Replace("-", "").Equals(Name.Substring(2), StringComparison.InvariantCultureIgnoreCase))
                    {
                        form = f;
                        break;
                    }
                }

                // if the form wasn't there, create one.  This is a fallback to
                // resolve the problem where the declared not empty doesn't
                // actually exist so declared get modified when form doesn't exist.
                // This could be a problem with the schema, where the declared
                // field is optional and not supplied.
                if (form == null)
                {
                    form = new Form(Name.Substring(2), "");
                }

                // The form is cached as a variable, so later reads skip the search until the scope
                // is popped.
                Set(scope, form);

                o = form;
            }

            // Modifiers run in declaration order, each taking the previous output. An invalid
            // input throws.
            foreach (var mod in Modifiers)
            {
                if (!mod.IsValid(scope, this, o))
                {
                    throw new RuntimeException(mod.Location, "Can't apply modifier `{0}` to `{1}`, value `{2}` isn't valid", mod, this, o);
                }
                o = mod.DoModification(scope, this, o);
            }

            return o;
        }

        /// <summary>
        /// Functions, equations and variable references are evaluated at assignment, so the stored
        /// value is a snapshot. Without a value it declares the name, as the compiler does.
        /// </summary>
        public void Set(Scope scope, object val = null)
        {
            if (val is Variable)
            {
                scope.SetVariableValue(Name, (val as Variable).Get(scope));
            }
            else if (val is Bratalin.Validator.BuiltInFunctions.FunctionCall)
            {
                scope.SetVariableValue(Name, (val as Bratalin.Validator.BuiltInFunctions.FunctionCall).Execute(scope));
            }
            else if (val is EquationAction)
            {
                scope.SetVariableValue(Name, (val as EquationAction).Execute(scope));
            }
            else
            {
                scope.SetVariableValue(Name, val);
            }
        }

        public bool Exists(Scope scope)
        {
            // Form variables always report as existing, because Get creates an empty form when
            // none is found.
            bool ret = scope.VariableExists(Name);
			// if not found, check if it is a form level variable, we can instantiate missing form
	        if (!ret && IsFormVariable)
	        {
				return true;
			}

			return ret;
        }

        private object ResolveToObject(Scope scope, object o)
        {
		// As functions and variables cascade the output of one function can be
            // the input of another function and the value of a variable, it is
            // necessary to Execute/Get the value before running any other
            // function/filter on it
            if (o is Bratalin.Validator.BuiltInFunctions.FunctionCall)
            {              
                return (o as Bratalin.Validator.BuiltInFunctions.FunctionCall).Execute(scope);
            }
            else if (o is Variable)
            {
                return (o as Variable).Get(scope);
            }
            else if (o is EquationAction)
            {
                return (o as EquationAction).Execute(scope);
            }
            else
            {
                return o;
            }
        }
    }
}
