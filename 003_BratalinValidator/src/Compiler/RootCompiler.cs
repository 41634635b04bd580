using System.Collections.Generic;
using Bratalin.Validator.Parser;

namespace Bratalin.Validator.Compiler;

/// <summary>
/// Top level: only `define` blocks are accepted. Any other line is a compile error.
/// </summary>
class RootCompiler : BlockCompilerBase
{
    protected override void BlockCompile(ScriptLine peek, Execution.ExecutionPlan plan, Stack<ScriptLine> scriptObjects)
    {
        //A define begins a new stack.
        if (peek is Script_DefineStart)
        {
            var start = scriptObjects.Pop() as Script_DefineStart;
            // The opening line is popped here and passed on, so the define compiler never sees it
            // on the stack.
            TransitionTo<DefineCompiler>(plan, start);
        }
        else
        {
            //All other operations not expected outside of define start/end 
            throw new CompilerException(peek.Location, $"`{peek}` is not valid here");
        }
    }
}
