/*
 * Compiles an if statement with its else-if and else branches into one IfAction pushed onto the
 * enclosing execution stack. The constructor saves the enclosing stack, starts a fresh one for the
 * if body and compiles the condition. Each else line closes the body collected so far and opens a
 * new branch. The end line closes the last branch, restores the enclosing stack and attaches the
 * branch list. Continue and break lines become actions in the current branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Parser;

namespace Bratalin.Validator.Compiler;

class IfCompiler : BlockCompilerBase
{
    Stack<ExecutionAction> _executionStack;
    object _condition;
    ScriptLocation _startLocation;
    IfAction _ifAction = null;
    /// <summary>
    /// Branches in source order. Each gets a placeholder stack that is filled in when the next else
    /// or the end line is reached.
    /// </summary>
    List<IfActionBase> _elses = new List<IfActionBase>();

    public IfCompiler(ExecutionPlan plan, ScriptLine ifscript)
    {
        if (ifscript.Not<Script_IfStart>())
        {
            throw new InvalidOperationException($"Type {ifscript.GetType().Name} isn't the right type for this compiler");
        }

        _startLocation = ifscript.Location;
        // Restored at the end line, where the finished IfAction is pushed onto it.
        _executionStack = plan.ExecutionStack;

        plan.ExecutionStack = new Stack<ExecutionAction>();

        var cond = ifscript.As<Script_IfStart>().BoolStatement;

        if (cond is Script_Variable)
        {
            _condition = new Variable(cond.As<Script_Variable>().VariableName, cond.As<Script_Variable>().IsFormVariable, cond.As<Script_Variable>().Mods);
        }
        else if (cond is Script_FunctionCall)
        {
            // The condition is compiled through a one-line stack onto the fresh stack, then popped
            // off so it becomes the condition rather than a body statement.
            Compile<Script_FunctionCall>(plan, new Stack<ScriptLine>(new[] { cond }));
            _condition = plan.ExecutionStack.Pop();
        }
        else if (cond is Script_Condition)
        {
            Compile<Script_Condition>(plan, new Stack<ScriptLine>(new[] { cond }));
            _condition = plan.ExecutionStack.Pop();
        }
        else if (cond is not null)
        {
            throw new CompilerException(_startLocation, $"`{cond}` isn't valid.");
        }
    }

    protected override void BlockCompile(ScriptLine peek, ExecutionPlan plan, Stack<ScriptLine> scriptObjects)
    {
        if (peek is Script_LoopFlowControl)
        {
            scriptObjects.Pop();
            if (peek.As<Script_LoopFlowControl>().Mode == Parser.Script_LoopFlowControl.ControlType.Continue)
            {
                plan.ExecutionStack.Push(new ContinueAction(peek.Location));
            }
            else if (peek.As<Script_LoopFlowControl>().Mode == Parser.Script_LoopFlowControl.ControlType.Break)
            {
                plan.ExecutionStack.Push(new BreakAction(peek.Location));
            }
        }
        else if (peek is Script_IfEnd end)
        {
            scriptObjects.Pop();

            var ifExecutionStack = new Stack<ExecutionAction>(plan.ExecutionStack.Reverse().ToArray());
            plan.ExecutionStack = _executionStack;

            // With no else seen, the collected statements are the if body. Otherwise they belong
            // to the last branch, whose placeholder stack is replaced.
            if (_ifAction is null)
            {
                _ifAction = new Bratalin.Validator.Execution.IfAction(_startLocation, ifExecutionStack, _condition);
            }
            else
            {
                _elses.Last().ExecutionStack = ifExecutionStack;
            }
            _ifAction.Elses = _elses;

            plan.ExecutionStack.Push(_ifAction);
            TransitionOut(plan);
        }
        else if (peek is Script_Else el)
        {
            scriptObjects.Pop();

            var condition = el.BoolStatement;
            if (condition is null)
            {
                // A plain else is rejected only when the previous branch is an ElseAction that is
                // not an ElseIfAction, so else after else fails.
                if (_elses.Count > 0 && _elses.Last() is not Execution.ElseIfAction && _elses.Last() is Execution.ElseAction)
                {
                    throw new CompilerException(peek.Location, $"`else` isn't valid here");
                }
                var elseAction = new ElseAction(peek.Location, new Stack<ExecutionAction>());
                _elses.Add(elseAction);
            }
            else
            {
                // An else-if is rejected once an ElseAction is the last branch.
                if (_elses.Count > 0 && _elses.Last() is Execution.ElseAction)
                {
                    throw new CompilerException(peek.Location, $"`else if` isn't valid here.");
                }
                object cond = null;
                if (condition is Script_Variable v)
                {
                    cond = new Variable(v.VariableName, v.IsFormVariable, v.Mods);
                }
                else if (condition is Script_FunctionCall)
                {
                    Compile<Script_FunctionCall>(plan, new Stack<ScriptLine>(new[] { condition }));
                    cond = plan.ExecutionStack.Pop();
                }
                else if (condition is Script_Condition)
                {
                    Compile<Script_Condition>(plan, new Stack<ScriptLine>(new[] { condition }));
                    cond = plan.ExecutionStack.Pop();
                }
                else
                {
                    throw new CompilerException(peek.Location, $"`{condition}` isn't valid.");
                }

                var elseAction = new ElseIfAction(peek.Location, new Stack<ExecutionAction>(), cond);
                _elses.Add(elseAction);
            }

            // The first else closes the if body: the collected statements become the IfAction
            // body, and the stack is cleared for the new branch.
            if (_ifAction is null)
            {
                //Save off the `if` actions.
                var a = plan.ExecutionStack.Reverse().ToArray();

                //Create the if action.
                _ifAction = new IfAction(_startLocation, new Stack<ExecutionAction>(a), _condition);
                plan.ExecutionStack.Clear();
            }
            else
            {
                // The new branch is last, so the statements just collected belong to the one
                // before it. With if, else if A, else, reaching else gives branches [A, else], and
                // A at index 0 takes the body.
                _elses[_elses.Count - 2].ExecutionStack = new Stack<ExecutionAction>(plan.ExecutionStack.Reverse().ToArray());
                plan.ExecutionStack.Clear();
            }
        }
        else
        {
            throw new CompilerException(peek.Location, $"`{peek}` is not valid here");
        }
    }
}
