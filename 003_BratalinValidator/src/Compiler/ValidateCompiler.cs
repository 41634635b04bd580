/*
 * Compiles a validate statement into a ValidateVariableAction. It checks that the variable exists,
 * resolves the named type among the scope's types, and compiles the help URL and the message. Each
 * of these may be a constant, a variable or a function call.
 */
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Parser;

namespace Bratalin.Validator.Compiler;

/// <summary>
/// Handles the compilation of validation routines.
/// </summary>
class ValidateCompiler : ObjectCompilerBase
{
    /// <summary>
    /// Compiles the next statement with the ExecutionPlan.  This consumes one entry from 
    /// the stack and compiles it into an executable fragment.
    /// </summary>
    /// <param name="plan"></param>
    /// <param name="scriptObjects"></param>
    public override void Compile(ExecutionPlan plan, Stack<ScriptLine> scriptObjects)
    {
        Script_Validate va = scriptObjects.Pop() as Script_Validate;

        var variable = new Variable(va.VariableName);
        if (variable.Exists(plan.Scope) is false)
        {
            throw new CompilerException(va.Location, $"Variable `{variable}` doesn't exist");
        }

        Bratalin.Validator.BuiltInFunctions.TypeDefinitions.TypeDefinitionBase type = null;

        // Names must match exactly, and the first match wins.
        type = plan.Scope.Types.FirstOrDefault((x) => x.Name == va.Type);
        if (type is null)
        {
            throw new CompilerException(va.Location, $"`{va.Type}` Not recognized.");
        }

        // The help URL is compiled before the message, so its errors are reported first.
        var helpUrl = _compile(plan, va.HelpUrl);
        var message = _compile(plan, va.Message);

        var execution = new ValidateVariableAction(va.Location, variable, va.ErrorMode, helpUrl, message, type);
        plan.ExecutionStack.Push(execution);
    }

    private object _compile(ExecutionPlan plan, ScriptLine s)
    {
        if (s is Script_ConstantValue cv) return cv.Value;
        if (s is Script_Variable v)
        {
            var variable = new Variable(v.VariableName);
            // Existence is checked by name alone, while the returned variable keeps the form flag
            // and modifiers.
            if (variable.Exists(plan.Scope) is false)
            {
                throw new CompilerException(v.Location, $"Variable `{variable}` doesn't exist");
            }
            return new Variable(v.VariableName, v.IsFormVariable, v.Mods);
        }
        if (s is Script_FunctionCall fn)
        {
            // Compiled onto the execution stack and popped straight off, so the call becomes the
            // value rather than a statement.
            Compile<Script_FunctionCall>(plan, new Stack<ScriptLine>(new[] { s }));
            return plan.ExecutionStack.Pop();
        }

        throw new CompilerException(s.Location, $"`{s}` doesn't belong here");
    }
}
