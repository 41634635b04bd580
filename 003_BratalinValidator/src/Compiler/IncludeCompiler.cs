/*
 * Expands an include line in place. It loads the named script through the scope's resource
 * provider, turns its token lines into script lines and pushes them back onto the pending stack so
 * they compile next.
 */
using System.Collections.Generic;
using Bratalin.Validator.Parser;

namespace Bratalin.Validator.Compiler;


class IncludeCompiler : ObjectCompilerBase
{
    public override void Compile(Execution.ExecutionPlan plan, Stack<ScriptLine> scriptObjects)
    {
        Include_PreprocessorScriptLine include = scriptObjects.Pop() as Include_PreprocessorScriptLine;

        List<ScriptLine> lines = new List<ScriptLine>();
        Stack<ScriptLine> parseStack = new Stack<ScriptLine>();
        using (TokenizerBase td = plan.Scope.ResourceProvider.LoadScript(plan.Scope.Out, include.ScriptName))
        {
            if (td is null) throw new CompilerException(include.Location, $"Unable to find script `{include.ScriptName}`");

            foreach (TokenLine tokenLine in td.ReadLines())
            {
                var sl = ScriptLine.FromTokenLine(tokenLine, parseStack);
                if (sl is not null) lines.Add(sl);
            }
        }
        // Reversed before pushing so the first line ends on top: L1,L2,L3 is pushed as L3,L2,L1.
        lines.Reverse();

        foreach (ScriptLine scriptLine in lines)
        {
            scriptObjects.Push(scriptLine);
        }
    }
}
