/*
 * Compiles one comparison from a script into an EvaluateCondition, which it pushes onto the plan's
 * execution stack. Each side must be a constant, stored as its value, or a variable, turned into a
 * Variable carrying its name, form flag and mods. Anything else raises a CompilerException at the
 * condition's location.
 */
using System.Collections.Generic;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Parser;

namespace Bratalin.Validator.Compiler
{
    class ConditionCompiler : ObjectCompilerBase
    {
        public override void Compile(ExecutionPlan plan, Stack<ScriptLine> scriptObjects)
        {
            // The caller must leave a Script_Condition on top of the stack. The line is popped,
            // and so consumed, before either side is checked.
            var cond = scriptObjects.Pop() as Script_Condition;
            object left = null;
            object right = null;

            if (cond.Left is Script_ConstantValue)
            {
                left = (cond.Left as Script_ConstantValue).Value;
            }
            else if (cond.Left is Script_Variable)
            {
                left = new Variable((cond.Left as Script_Variable).VariableName, (cond.Left as Script_Variable).IsFormVariable, (cond.Left as Script_Variable).Mods);
            }
            else
            {
                // The left side is checked first, so a bad left side is reported even when the
                // right side is also invalid.
                throw new CompilerException(cond.Location, "`{0}` isn't valid on the left of {1}", cond.Left, cond.Operator);
            }

            if (cond.Right is Script_ConstantValue)
            {
                right = (cond.Right as Script_ConstantValue).Value;
            }
            else if (cond.Right is Script_Variable)
            {
                right = new Variable((cond.Right as Script_Variable).VariableName, (cond.Right as Script_Variable).IsFormVariable, (cond.Right as Script_Variable).Mods);
            }
            else
            {
                throw new CompilerException(cond.Location, "`{0}` isn't valid on the Right of {1}", cond.Right, cond.Operator);
            }

            var evalCond = new EvaluateCondition(cond.Location, left, right, cond.Operator);
            plan.ExecutionStack.Push(evalCond);
        }
    }
}
