/*
 * Maps each parsed line type to the compiler class that handles it. The static constructor fills
 * the map once. Compile<T> then looks up T, creates a fresh compiler through its parameterless
 * constructor, and lets it consume lines from the shared stack.
 */
using System;
using System.Collections.Generic;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Parser;

namespace Bratalin.Validator.Compiler
{
	internal abstract class ObjectCompilerBase
	{
		protected static Dictionary<Type, Type> CompilerMap = new Dictionary<Type, Type>();

		public abstract void Compile(ExecutionPlan plan, Stack<ScriptLine> scriptObjects);

		static ObjectCompilerBase()
		{
			Map<Script_VariableAsignment, VariableAsignmentCompiler>();
			Map<Script_LoopStart, LoopCompiler>();
			Map<Script_FunctionCall, FunctionCallCompiler>();
			Map<Script_Condition, ConditionCompiler>();
			Map<Script_Validate, ValidateCompiler>();
			Map<Include_PreprocessorScriptLine, IncludeCompiler>();
		}

		private static void Map<T, T2>()
			where T : ScriptLine
			where T2 : ObjectCompilerBase
		{
			// Dictionary.Add throws on a duplicate key, so each line type can map to only one
			// compiler.
			CompilerMap.Add(typeof(T), typeof(T2));
		}

		protected static ObjectCompilerBase Compile<T>(ExecutionPlan plan, Stack<ScriptLine> scriptObjects)
		{
			Type type;
			if (!CompilerMap.TryGetValue(typeof(T), out type))
			{
				// Script_IfStart, for example, is not in the map, so it reaches this error if it
				// is compiled through this path.
				throw new CompilerException(scriptObjects.Peek().Location, "Can't compile `{0}`", typeof(T));
			}

			ObjectCompilerBase comp = (ObjectCompilerBase)Activator.CreateInstance(type);
			comp.Compile(plan, scriptObjects);
			return comp;
		}
	}
}
