/*
 * Compiles an assignment into a SetVariableAction. The right side becomes a constant, a variable,
 * a compiled function call or an EquationAction tree, and the target variable is declared in the
 * scope before the action is pushed. Equations are built by walking down the left side of nested
 * operations in a loop and recursing into nested right sides.
 */
using System.Collections.Generic;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Parser;

namespace Bratalin.Validator.Compiler;

/// <summary>
/// Handles the compilation of variable's assignment statements (i.e. `@foo = @bar + 1`).
/// </summary>
class VariableAsignmentCompiler : ObjectCompilerBase
{
    /// <summary>
    /// Compiles the next statement with the ExecutionPlan.  This consumes one entry from 
    /// the stack and compiles it into an executable fragment.
    /// </summary>
    /// <param name="plan"></param>
    /// <param name="scriptObjects"></param>
    public override void Compile(ExecutionPlan plan, Stack<ScriptLine> scriptObjects)
    {
        Script_VariableAsignment variableAsignment = scriptObjects.Pop() as Script_VariableAsignment;

        // Stays null for right sides of any other kind, so the variable is assigned null.
        object value = null;

        if (variableAsignment.Value is Script_ConstantValue cv)
        {
            value = cv.Value;
        }
        else if (variableAsignment.Value is Script_Variable var)
        {
            // Unlike function-call arguments, the source variable is not checked for existence
            // here.
            value = new Variable(var.VariableName, var.IsFormVariable, var.Mods);
        }
        else if (variableAsignment.Value is Script_FunctionCall fc)
        {
            //Process the function call.
            scriptObjects.Push(variableAsignment.Value);
            // The value is pushed back so the function-call compiler pops it as the next line. Its
            // action is then taken back off the execution stack.
            Compile<Script_FunctionCall>(plan, scriptObjects);

            //Pull the function off the stack and add it to the variable.
            value = plan.ExecutionStack.Pop();
        }
        else if (variableAsignment.Value is Script_Equation eq)
        {
            //Construct the equation.
            value = Construct_EquationAction(eq.Location, plan, eq);
        }

        var v = new Variable(variableAsignment.VariableName);
        v.Set(plan.Scope); //Asserts its existence in the scope.
        plan.ExecutionStack.Push(new SetVariableAction(variableAsignment.Location, v, value));
    }

    EquationAction Construct_EquationAction(ScriptLocation location, ExecutionPlan plan, Script_Equation equation)
    {
        var op = equation.Operation;

        var equationAction = new EquationAction(location);
        // active is the node being filled. It moves down into the left child each time a nested
        // operation sits on the left.
        var active = equationAction;

        while (op is not null)
        {
            Script_Equation.MathOperation nextOp = null;

            //Find the left out.
            if (op.Left is Script_ConstantValue cLeft)
            {
                active.Left = cLeft.Value;
            }
            else if (op.Left is Script_Variable varLeft)
            {
                active.Left = new Variable(varLeft.VariableName, varLeft.IsFormVariable, varLeft.Mods);
            }
            else if (op.Left is Script_Equation)
            {
                // The child starts empty and is filled on the next pass from nextOp.
                var childEq = new EquationAction(location);
                active.Left = childEq;
                nextOp = op.Left.As<Script_Equation>().Operation;
            }
            else if (op.Left is Script_Equation.MathOperation)
            {
                var childEq = new EquationAction(location);
                active.Left = childEq;
                nextOp = op.Left.As<Script_Equation.MathOperation>();
            }
            else
            {
                throw new CompilerException(equation.Location, $"Unexpected `{op.Left}`");
            }

            //Find the right out.
            if (op.Right is Script_ConstantValue cRight)
            {
                active.Right = cRight.Value;
            }
            else if (op.Right is Script_Variable varRight)
            {
                active.Right = new Variable(varRight.VariableName, varRight.IsFormVariable, varRight.Mods);
            }
            else if (op.Right is Script_Equation eqRight)
            {
                // Right-side equations are built recursively instead of by the loop.
                active.Right = Construct_EquationAction(location, plan, eqRight);
            }
            else
            {
                throw new CompilerException(equation.Location, $"Unexpected `{op.Right}`");
            }

            active.Operator = op.Operator;

            if (active.Left is EquationAction childAction)
            {
                active = childAction;
            }

            // The loop ends when the left side is a constant or a variable. Example: (1+2)*3 fills
            // the root with Right 3 and operator *, moves into the child, then fills it with 1, 2
            // and +.
            op = nextOp;
        }

        return equationAction;
    }
}
