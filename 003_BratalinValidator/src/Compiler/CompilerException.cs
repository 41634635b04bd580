/*
 * A compile error tied to a script location. The format is applied only when arguments are given,
 * so braces in a plain message are kept as they are.
 */
using System;

namespace Bratalin.Validator.Compiler
{
	public class CompilerException : Exception
	{
		public ScriptLocation Location { get; set; }

		public CompilerException(ScriptLocation location, string format, params object[] args)
			: base(args.Length == 0 ? format : string.Format(format, args))
		{
			Location = location;
		}
	}
}
