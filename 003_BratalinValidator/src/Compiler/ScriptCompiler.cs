/*
 * Turns parsed script lines into an ExecutionPlan using a stack of block compilers, starting with
 * a RootCompiler. On each pass the current compiler consumes lines, and its NextState then decides
 * what happens. Null closes the block and resumes the enclosing one; a different compiler opens a
 * nested block; the compiler itself means stay. Compilation ends when no lines remain, and it must
 * end back at the root.
 */
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Parser;

namespace Bratalin.Validator.Compiler
{
    class ScriptCompiler
    {
        private BlockCompilerBase _currentState;

        protected Stack<ScriptLine> ScriptObjects { get; set; }


        public ScriptCompiler(IEnumerable<ScriptLine> scriptObjects)
        {
            // Reversing before building the stack puts the first script line on top.
            ScriptObjects = new Stack<ScriptLine>(scriptObjects.Reverse());
            _currentState = new RootCompiler();
        }

        public void Run(ExecutionPlan plan)
        {
            var checkStack = new Stack<BlockCompilerBase>();
            checkStack.Push(_currentState);

            while (ScriptObjects.Count > 0)
            {
                _currentState.Compile(plan, ScriptObjects);

                // After either kind of switch, NextState is reset to the compiler itself, so
                // staying put is the default on its next pass.
                if (_currentState.NextState == null)
                {
                    checkStack.Pop();
                    _currentState.NextState = _currentState;
                    _currentState = checkStack.Peek();
                }
                else if (!ReferenceEquals(checkStack.Peek(), _currentState.NextState))
                {
                    var nextState = _currentState.NextState;
                    _currentState.NextState = _currentState;
                    _currentState = nextState;
                    checkStack.Push(_currentState);
                }
            }

            // Ending in any compiler other than the root means some block was still open when the
            // lines ran out.
            if (_currentState.Not<RootCompiler>())
            {
                throw new CompilerException(new ScriptLocation("", -1), "Script does not end properly.");
            }
        }
    }
}
