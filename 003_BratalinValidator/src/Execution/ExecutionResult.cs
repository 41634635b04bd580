/*
 * The outcome of a validation run: the errors it collected and the transport it checked. The
 * constructors without a plan mark runs where no mapping or no transport was available, and those
 * runs start with an empty error list.
 */
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Execution
{
	public class ExecutionResult
	{
		public ExecutionResult(ExecutionPlan plan)
		{
			// AsExecution throws if the plan still holds a compiler scope, so this constructor
			// needs a plan that has run.
			Errors = plan.Scope.AsExecution().Errors;
			Transport = plan.Scope.Transport;
			NoMapping = false;
		}

		public ExecutionResult(Transport transport)
		{
			Errors = new List<ValidationError>();
			NoMapping = true;
			Transport = transport;
		}

		public ExecutionResult()
		{
			NoMapping = true;
			NoTransport = true;
			Errors = new List<ValidationError>();
		}

		public List<ValidationError> Errors { get; set; }

		public bool IsFatal
		{
			// Error counts as fatal here, but only Fatal blocks editing. A result with only Error
			// entries is therefore both fatal and editable.
			get { return Errors.Any(x => x.Mode == ErrorModeEnum.Fatal || x.Mode == ErrorModeEnum.Error); }
		}

		public bool IsEditable
		{
			get { return !Errors.Any(x => x.Mode == ErrorModeEnum.Fatal); }
		}

		public bool NoMapping { get; set; }
		public bool NoTransport { get; set; }

		public Transport Transport { get; set; }
	}
}
