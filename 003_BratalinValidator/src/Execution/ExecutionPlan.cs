using System;
using System.Collections.Generic;
using Bratalin.Validator.BuiltInFunctions.TypeDefinitions;

namespace Bratalin.Validator.Execution
{
	/// <summary>
	/// A collection of items that must be run sequential in <see cref="Run"/>
	/// </summary>
	[Serializable]
	public class ExecutionPlan
	{
		/// <summary>
		/// The compiler pushes actions in run order; Run pops them from a reversed copy, first
		/// pushed first.
		/// </summary>
		internal Stack<ExecutionAction> ExecutionStack { get; set; }

		public ExecutionPlan()
		{
			ExecutionStack = new Stack<ExecutionAction>();
		}

		internal Scope Scope { get; set; }

		/// <summary>
		/// Set by an end script inside an if or loop, so every block around it stops.
		/// </summary>
		internal bool Ended { get; set; }

		internal void SetScope(Scope scope)
		{
			Scope = scope;
		}
		internal void SetScope(ScopeMode mode, OutputBase output, IDebugger debugger, IResourceProvider resourceProvider, TransportProvider provider = null)
		{
			// Scope is cleared first so a failed Get leaves no stale scope. Execution mode needs a
			// provider, because Load is called on it.
			Scope = null;
			switch (mode)
			{
				case ScopeMode.Compiler:
					Scope = Scope.Get<CompilerScope>(null, this, output, debugger, resourceProvider);
					break;
				case ScopeMode.Execution:
					Scope = Scope.Get<ExecutionScope>(provider.Load(), this, output, debugger, resourceProvider);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(mode));
			}

			// Built-in types are added after the scope is created. AddType replaces any type with
			// the same name.
			Scope.AddType(new CurrencyDecimalTypeDefinition(new ScriptLocation("", 0)));
			Scope.AddType(new NotEmptyTypeDefinition(new ScriptLocation("", 0)));
		}

		/// <summary>
		/// Runs an execution plan
		/// </summary>
		public virtual void Run(IDebugger debugger, OutputBase output, TransportProvider provider)
		{ 
			// Building a Stack from a Stack enumerates top-first and pushes in that order, so the
			// order is reversed on each Run.
			ExecutionStack = new Stack<ExecutionAction>(ExecutionStack);

			Scope.PushScope();
			while (ExecutionStack.Count > 0)
			{
				ExecutionAction action = ExecutionStack.Pop();
				// The location is recorded before the state checks, so a pause or cancel reports
				// the action about to run.
				Scope.Debugger.SetLocation(action.Location);

				if (debugger.RunState == DebuggerRunState.Canceled)
				{
					break;
				}

				if (debugger.RunState == DebuggerRunState.Finished)
				{
					break;
				}

				// Blocks this thread, polling every 100 ms until the debugger leaves Paused.
				while (debugger.RunState == DebuggerRunState.Paused)
				{
					System.Threading.Thread.Sleep(100);
				}

				if (action is EndAction) break;

				action.Execute(Scope);
				// Source fields apply only to the action that just ran and are reset before the
				// next one.
				Scope.SourceFormFields = new List<KeyValuePair<string, string>>();
			}

			Scope.PopScope();
		}
	}
}
