using System;
using System.Collections.Generic;
using Bratalin.Validator.Compiler;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Parser;

namespace Bratalin.Validator
{
    /// <summary>
    /// Tokenizes, parses and compiles a script into an execution plan.
    /// </summary>
    [Serializable]
    public class ScriptPlanGenerator : ExecutionPlanGenerator
    {
        public ScriptPlanGenerator(IResourceProvider provider, IDebugger debugger, OutputBase output)
            : base(provider, debugger, output)
        {
        }

        public override ExecutionPlan Generate(TokenizerBase script)
        {
            return Generate(script, new ExecutionPlan());
        }

        /// <summary>
        /// Compiles the script onto the plan: its actions run after the plan's own, and the types
        /// the plan defined stay known.
        /// </summary>
        public override ExecutionPlan Generate(TokenizerBase tokenizerBase, ExecutionPlan plan)
        {
            var parseStack = new Stack<ScriptLine>();
            var lines = new List<ScriptLine>();
            foreach (var tokenLine in tokenizerBase.ReadLines())
            {
                var line = ScriptLine.FromTokenLine(tokenLine, parseStack);
                if (line == null)
                    throw new ParserException(tokenLine.Location, "Can't parse `{0}`", tokenLine);
                lines.Add(line);
            }

            var previous = plan.Scope;
            plan.SetScope(ScopeMode.Compiler, Out, Debugger, ResourceProvider);
            if (previous != null)
                plan.Scope.Consume(previous);

            new ScriptCompiler(lines).Run(plan);
            return plan;
        }
    }
}
