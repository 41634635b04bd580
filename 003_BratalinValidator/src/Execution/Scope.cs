/*
 * Holds the state shared by compiling and running: type definitions, the transport, output,
 * debugger and variables. Variables live in one flat dictionary. ScopeVars and VariableStack
 * record which names each nesting level added, so PopScope can remove them. PushScope and PopScope
 * must pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.BuiltInFunctions.TypeDefinitions;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Execution
{
    [Serializable]
	internal abstract class Scope
    {
        public ExecutionPlan Plan { get; private set; }
		public List<TypeDefinitionBase> Types { get; set; }
        public Transport Transport { get; private set; }

        /// <summary>
        /// Each entry counts the new names added at one level. The base level pushed in the
        /// constructor means SetVariableValue always has a count to update.
        /// </summary>
        public Stack<int> ScopeVars { get; set; }
        public Dictionary<string, object> Variables { get; private set; }
        public Stack<string> VariableStack { get; set; }

		public OutputBase Out { get; internal set; }
		public IDebugger Debugger { get; private set; }
		public IResourceProvider ResourceProvider { get; private set; }

		public List<KeyValuePair<string, string>> SourceFormFields { get; set; }

		protected Scope(Transport transport, ExecutionPlan plan, OutputBase output, IDebugger debugger, IResourceProvider resourceProvider)
        {
            Plan = plan;
            Transport = transport;
            
            Types = new List<TypeDefinitionBase>();
            VariableStack = new Stack<string>();
            Variables = new Dictionary<string, object>();
            ScopeVars = new Stack<int>();
			ScopeVars.Push(0);
			Out = output;
			Debugger = debugger;
			ResourceProvider = resourceProvider;
			SourceFormFields = new List<KeyValuePair<string, string>>();
		}

		public void AddType(TypeDefinitionBase def)
		{
			// Type names are unique: a new definition replaces any existing one with the same
			// name.
			var typeDef = Types.FirstOrDefault(x => x.Name.Equals(def.Name));
			if (typeDef != null)
			{
				Types.Remove(typeDef);
			}

			Types.Add(def);
		}

		public void PushScope()
		{
			ScopeVars.Push(0);
		}

		public void PopScope()
		{
			// This removes exactly the names this level added, newest first.
			int t = ScopeVars.Pop();

			for (var i = 0; i < t; i++)
			{
				Variables.Remove(VariableStack.Pop());
			}
		}

		public object GetVariableValue(string name)
		{
			object o;
			// A missing name gives null, so use VariableExists to tell an absent name from a
			// stored null.
			Variables.TryGetValue(name, out o);
			return o;
		}

		public void SetVariableValue(string name, object val)
		{
			// Only a new name counts toward the current level. If x was set in an outer level and
			// an inner level sets x = 5 and adds y, the inner count is 1. Its pop removes y, while
			// x stays at 5.
			if (!Variables.ContainsKey(name))
            {
                VariableStack.Push(name);
                Variables.Add(name, val);
                int t = ScopeVars.Pop();
                t++;
                ScopeVars.Push(t);
            }
            else
            {
                Variables[name] = val;
            }
		}

		public bool VariableExists(string name)
		{
			return Variables.ContainsKey(name);
		}

		/// <summary>
		/// This copies the other scope's type definitions in, and they replace any of this scope's
		/// definitions with the same name.
		/// </summary>
		public void Consume(Scope scope)
		{
			foreach (TypeDefinitionBase def in scope.Types)
			{
				AddType(def);
			}
		}

		public static T Get<T>(Transport transport, ExecutionPlan plan, OutputBase output, IDebugger debugger, IResourceProvider resourceProvider) where T: Scope
		{
			// T needs a constructor taking these five arguments in this order, as CompilerScope
			// and ExecutionScope both have.
			return Activator.CreateInstance(typeof (T), transport, plan, output, debugger, resourceProvider) as T;
		}
	}
}
