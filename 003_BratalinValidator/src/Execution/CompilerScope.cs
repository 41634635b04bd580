/*
 * A compile-time scope that also holds a stack of the open block compilers. Compilers use it to
 * ask whether they sit inside a given kind of block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.Compiler;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Execution
{
    [Serializable]
	internal class CompilerScope : Scope
    {
        public Stack<BlockCompilerBase> BlockStack { get; set; }

		public CompilerScope(Transport transport, ExecutionPlan plan, OutputBase output, IDebugger debugger, IResourceProvider resourceProvider) : base(transport, plan, output, debugger, resourceProvider)
		{
			BlockStack = new Stack<BlockCompilerBase>();
		}

        public void PushBlock(BlockCompilerBase block)
        {
            BlockStack.Push(block);
        }

        public void PopBlock()
        {
            // Popping an empty stack throws, so every pop must match an earlier PushBlock.
            BlockStack.Pop();
        }

        /// <summary>
        /// Without recursion only the innermost block is checked. With recursion any enclosing
        /// block counts. Inside an if within a loop, InBlock&lt;LoopCompiler&gt;(false) is false
        /// and InBlock&lt;LoopCompiler&gt;(true) is true. An empty stack gives false either way.
        /// </summary>
        public bool InBlock<T>(bool recursive) where T:BlockCompilerBase
        {
            if (BlockStack.Count == 0)
            {
                return false;
            }

            if (!recursive)
            {
                if (BlockStack.Peek().Not<T>())
                {
                    return false;
                }

                return true;
            }
            else
            {
                return BlockStack.Any(x => x is T);
            }
        }
	}
}
