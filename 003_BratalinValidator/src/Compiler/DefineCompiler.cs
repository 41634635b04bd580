/*
 * Compiles a define block into a type definition. Construction swaps in a fresh execution stack
 * and declares the VALUE variable. The statements in between compile onto that stack, and the
 * closing line wraps them into a TypeDefinition that is added to the scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Parser;

namespace Bratalin.Validator.Compiler;

class DefineCompiler : BlockCompilerBase
{
    string _defineTypeName;
    Stack<ExecutionAction> _executionStack;

    public DefineCompiler(ExecutionPlan plan, ScriptLine line)
    {
        if (line.Not<Script_DefineStart>())
        {
            throw new InvalidOperationException($"Type {line.GetType().Name} isn't the right type for this compiler");
        }

        _defineTypeName = line.As<Script_DefineStart>().TypeName;
        // Kept so the end of the block can restore the enclosing stack.
        _executionStack = plan.ExecutionStack;

        plan.ExecutionStack = new Stack<ExecutionAction>();

        new Variable("VALUE").Set(plan.Scope); //Define the special form variable.
    }

    protected override void BlockCompile(ScriptLine peek, ExecutionPlan plan, Stack<ScriptLine> scriptObjects)
    {
        if (peek is Script_DefineEnd)
        {
            scriptObjects.Pop();

            //Save the execution stack and reverse it.
            var arr = new Stack<ExecutionAction>(plan.ExecutionStack.Reverse().ToArray());

            // The copy above keeps the action order, since Reverse() yields the oldest first:
            // pushes A then B give A,B, which are pushed back with B on top again. The enclosing
            // stack is then restored.
            plan.ExecutionStack = _executionStack;

            //Construct the type and add it to scope.
            var type = new Bratalin.Validator.BuiltInFunctions.TypeDefinitions.TypeDefinition(peek.Location, _defineTypeName, arr);
            plan.Scope.AddType(type);

            TransitionOut(plan);
        }
        else
        {
            throw new CompilerException(peek.Location, $"{peek} Is not valid here");
        }
    }
}
