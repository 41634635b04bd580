/*
 * Abstract base for building an ExecutionPlan from a tokenizer. It only holds the resource
 * provider, debugger and output that subclasses work with, all fixed by the constructor.
 */
using System;
using Bratalin.Crypto.External;
using Bratalin.Forms;
using Bratalin.Forms.FileSystem;
using Bratalin.Forms.Readers;
using Bratalin.Validator;
using Bratalin.Validator.Error;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Log;
using Bratalin.Validator.Parser;

namespace Bratalin.Validator
{
    [Serializable]
    public abstract class ExecutionPlanGenerator
    {
        public IResourceProvider ResourceProvider { get; private set; }
        public OutputBase Out { get; private set; }
        public IDebugger Debugger { get; private set; }

        public abstract ExecutionPlan Generate(TokenizerBase script);
        /// <summary>
        /// This overload also receives an existing plan; what is done with it is left to each
        /// subclass.
        /// </summary>
        public abstract ExecutionPlan Generate(TokenizerBase tokenizerBase, ExecutionPlan plan);

        protected ExecutionPlanGenerator(IResourceProvider provider, IDebugger debugger, OutputBase output)
        {
            ResourceProvider = provider;
            Out = output;
            Debugger = debugger;
        }
    }
}
