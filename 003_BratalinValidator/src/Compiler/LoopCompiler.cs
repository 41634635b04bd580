/*
 * Compiles a loop block into one LoopAction per listed source. The constructor saves the enclosing
 * stack, starts a fresh body stack and declares the iterator variable. Continue and break lines
 * become body actions. The end line restores the enclosing stack and pushes the loop actions onto
 * it.
 */
using System;
using System.Collections.Generic;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Parser;

namespace Bratalin.Validator.Compiler;

class LoopCompiler : BlockCompilerBase
{
    ScriptLine[] _arrays;
    string _itVariable;
    Stack<ExecutionAction> _executionStack;

    public LoopCompiler(ExecutionPlan plan, ScriptLine line)
    {
        if (line.Not<Script_LoopStart>())
        {
            throw new InvalidOperationException($"Type {line.GetType().Name} isn't the right type for this compiler");
        }

        _executionStack = plan.ExecutionStack;

        plan.ExecutionStack = new Stack<ExecutionAction>();

        _arrays = line.As<Script_LoopStart>().Array;
        _itVariable = line.As<Script_LoopStart>().AsVariableName;

        new Variable(_itVariable).Set(plan.Scope); //Define the iterator variable.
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
        else if (peek is Script_LoopEnd)
        {
            scriptObjects.Pop();

            //Save the execution stack as we're going to need to loop it.
            var arr = plan.ExecutionStack;

            // The body stack itself is passed to every LoopAction, not a copy, so several sources
            // share one body and one iterator.
            plan.ExecutionStack = _executionStack;

            // Sources are handled in the order listed. Items that are neither a variable nor a
            // range add nothing.
            foreach (var item in _arrays)
            {
                if (item is Script_Variable v)
                {
                    var la = new LoopAction(peek.Location, arr, new Variable(v.VariableName, v.IsFormVariable, v.Mods), new Variable(_itVariable));
                    plan.ExecutionStack.Push(la);
                }
                else if (item is Script_Range r)
                {
                    // Ranges are inclusive at both ends: 1..3 gives [1,2,3], and a start above the
                    // end gives an empty list.
                    List<int> l = new List<int>();
                    for (int i = r.Start; i <= r.End; i++)
                    {
                        l.Add(i);
                    }

                    // The list is stored under a fresh GUID-named variable. Its SetVariableAction
                    // is pushed just before the LoopAction that reads it.
                    var vn = System.Guid.NewGuid().ToString();

                    var sva = new SetVariableAction(peek.Location, new Variable(vn), l);
                    var la = new LoopAction(peek.Location, arr, new Variable(vn), new Variable(_itVariable));

                    plan.ExecutionStack.Push(sva);
                    plan.ExecutionStack.Push(la);
                }
            }

            TransitionOut(plan);
        }
        else
        {
            throw new CompilerException(peek.Location, $"`{peek}` is not valid here");
        }
    }
}
