/*
 * Checked downcasts of a Scope to its compile or run subclass. Each throws a plain Exception when
 * the scope is of the other kind.
 */
using System;

namespace Bratalin.Validator.Execution
{
	internal static class ScopeExtensions
	{
		public static ExecutionScope AsExecution(this Scope scope)
		{
			if (scope.Not<ExecutionScope>())
			{
				throw new Exception("Not an Execution Scope");
			}

			return scope.As<ExecutionScope>();
		}

		public static CompilerScope AsCompiler(this Scope scope)
		{
			if (scope.Not<CompilerScope>())
			{
				throw new Exception("Not an Compiler Scope");
			}

			return scope.As<CompilerScope>();
		}
	}
}
