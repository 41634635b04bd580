/*
 * Compiles the statements inside one block by peeking at the next parsed line and choosing a path.
 * Plain statements are handed to the compiler mapped for their type. If and loop starts are popped
 * and replaced by a nested block compiler. End-script and fail-define lines push their actions
 * straight onto the plan. Any other line goes to the subclass's BlockCompile. NextState tells the
 * caller which block compiler takes the following lines, and TransitionTo and TransitionOut keep
 * the variable scope levels and the CompilerScope block stack moving together.
 */
using System;
using System.Collections.Generic;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Parser;

namespace Bratalin.Validator.Compiler
{
	internal abstract class BlockCompilerBase : ObjectCompilerBase
	{
		protected BlockCompilerBase()
		{
			// A fresh block handles its own lines until a transition replaces or clears NextState.
			NextState = this;
		}

        public BlockCompilerBase NextState { get; set; }

        protected abstract void BlockCompile(ScriptLine peek, ExecutionPlan plan, Stack<ScriptLine> scriptObjects);

        protected void TransitionTo<T>(ExecutionPlan plan, ScriptLine line) where T : BlockCompilerBase
        {
            // The scope level is pushed before the new block is constructed, so it is already open
            // while the constructor runs, and TransitionOut later pops it.
            plan.Scope.PushScope();
            try
            {
                // T must have a constructor that accepts the plan and the line. Reflection wraps
                // anything that constructor throws in a TargetInvocationException.
                NextState = Activator.CreateInstance(typeof(T), plan, line) as T;
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                // The block's own error, such as a CompilerException from an if condition.
                throw ex.InnerException;
            }
            plan.Scope.AsCompiler().PushBlock(NextState);
        }

        protected void TransitionOut(ExecutionPlan plan)
        {
            // Null tells the caller that this block has closed. The pops below undo the two pushes
            // made in TransitionTo.
            NextState = null;
            plan.Scope.PopScope();
            plan.Scope.AsCompiler().PopBlock();
        }

		public override void Compile(ExecutionPlan plan, Stack<ScriptLine> scriptObjects)
		{
			// The line is only peeked here, because the mapped compilers take their lines off the
			// stack themselves.
			ScriptLine line = scriptObjects.Peek();
			if (line is Script_VariableAsignment)
			{
				Compile<Script_VariableAsignment>(plan, scriptObjects);
			}
			else if (line is Script_FunctionCall)
			{
				Compile<Script_FunctionCall>(plan, scriptObjects);
			}
			else if (line is Script_LoopStart)
			{
				// Block starts are popped here because the nested compiler receives the line
				// through its constructor, not from the stack.
				Script_LoopStart startLoop = scriptObjects.Pop().As<Script_LoopStart>();
				TransitionTo<LoopCompiler>(plan, startLoop);
			}
			else if (line is Script_Validate)
			{
				Compile<Script_Validate>(plan, scriptObjects);
			}
			else if (line is Script_IfStart)
			{
				Script_IfStart ifStart = line.As<Script_IfStart>();
				scriptObjects.Pop();
				TransitionTo<IfCompiler>(plan, ifStart);
			}
			else if (line is Include_PreprocessorScriptLine)
			{
				Compile<Include_PreprocessorScriptLine>(plan, scriptObjects);
			}
			else if (line is Script_EndScript)
			{
				scriptObjects.Pop();
				// Run stops when it pops an EndAction, so nothing after it executes.
				plan.ExecutionStack.Push(new EndAction(line.Location));
			}
			else if (line is Script_FailDefine)
			{
				scriptObjects.Pop();
				plan.ExecutionStack.Push(new FailDefineAction(line.Location));
			}
			else
			{
				BlockCompile(line, plan, scriptObjects);
			}
		}
	}
}
