using System;

namespace Bratalin.Validator.Compiler
{
	public class CompilerException : Exception
	{
		public ScriptLocation Location { get; set; }
	}
}
