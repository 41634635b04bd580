using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.BuiltInFunctions;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Parser;

namespace Bratalin.Validator.Compiler;

/// <summary>
/// Handles the compilation of function calls.
/// </summary>
class FunctionCallCompiler : ObjectCompilerBase
{
    /// <summary>
    /// Compiles the next statement with the ExecutionPlan.  This consumes one entry from 
    /// the stack and compiles it into an executable fragment.
    /// </summary>
    /// <param name="plan"></param>
    /// <param name="scriptObjects"></param>
    public override void Compile(ExecutionPlan plan, Stack<ScriptLine> scriptObjects)
    {
        // Consumes exactly one line. Nested calls are pushed and popped again in the lambda below.
        var peek = scriptObjects.Pop();
        var fc = peek as Script_FunctionCall;

        // Arguments may be constants, variables or nested calls. Any other kind is rejected with a
        // CompilerException.
        var exec = new FunctionCall(fc.Location, fc.FunctionName, fc.Params.Select(x =>
        {
            if (x is Script_ConstantValue cv) return cv.Value;
            if (x is Script_Variable var)
            {
                var v = new Variable(var.VariableName, var.IsFormVariable, var.Mods);
                // Variables must already be declared in scope at compile time, through an
                // assignment, a loop iterator or VALUE.
                if (v.Exists(plan.Scope) is false) throw new CompilerException(fc.Location, $"Variable `{var.VariableName}` doesn't exist.");
                return v;
            }
            if (x is Script_FunctionCall)
            {
                // Recurses through the same stacks, and the compiled call is popped straight back
                // off the execution stack.
                scriptObjects.Push(x);
                Compile<Script_FunctionCall>(plan, scriptObjects);
                return plan.ExecutionStack.Pop();
            }

            throw new CompilerException(fc.Location, $"`{x}` Isn't valid");
        }));

        plan.ExecutionStack.Push(exec);
    }
}
