/*
 * A run-time scope that collects the validation errors found while the plan runs, alongside the
 * variables and transport of its base scope.
 */
using System;
using System.Collections.Generic;
using Bratalin.Validator.BuiltInFunctions.TypeDefinitions;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Execution
{
    [Serializable]
	internal class ExecutionScope : Scope
    {
        public List<ValidationError> Errors { get; set; }
        public ExecutionPlanGenerator PlanGenerator { get; private set; }

		public ExecutionScope(Transport transport, ExecutionPlan plan, OutputBase output, IDebugger debugger, IResourceProvider resourceProvider) : base(transport, plan, output, debugger, resourceProvider)
		{
			Errors = new List<ValidationError>();
		}
	}
}
