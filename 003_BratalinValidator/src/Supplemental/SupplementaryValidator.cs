using System;
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental
{
    /// <summary>
    /// A hard-coded validator that checks a transport beside the script. The validators of a fiscal
    /// year stand in the namespace <c>Supplemental.FY&lt;year&gt;</c>; those of <c>Static</c> and
    /// <c>NoTransport</c> belong to no year. Each runs only on a transport it accepts.
    /// </summary>
    public abstract class SupplementaryValidator
    {
        private const string BaseNamespace = "Bratalin.Validator.Supplemental";

        /// <summary>
        /// Checks the transport and returns the errors found.
        /// </summary>
        public abstract ExecutionResult Run(TransportProvider trans, OutputBase output);

        /// <summary>
        /// Whether this validator applies to the transport.
        /// </summary>
        protected abstract bool ShouldUseProvider(Transport trans);

        /// <summary>
        /// Whether the transport holds a form of that name, in any letter case.
        /// </summary>
        protected bool HasForm(Transport trans, string formName)
        {
            return trans.Forms.Any(x => string.Equals(x.Name, formName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Whether a fiscal year (e.g. "2025") has its own validators.
        /// </summary>
        public static bool HasFiscalYear(string fiscalYear)
        {
            return Validators().Any(x => x.Namespace == BaseNamespace + ".FY" + fiscalYear);
        }

        /// <summary>
        /// Runs the validators of the fiscal year, of Static and of NoTransport that accept the
        /// transport, in the order of their names, and returns all their errors. An exception a
        /// validator throws is thrown on with the validator's name in its message.
        /// </summary>
        public static List<ValidationError> RunAll(string fiscalYear, TransportProvider provider, OutputBase output)
        {
            var namespaces = new[] { BaseNamespace + ".FY" + fiscalYear, BaseNamespace + ".Static", BaseNamespace + ".NoTransport" };
            var transport = provider.Load();
            var errors = new List<ValidationError>();
            foreach (var type in Validators().Where(x => namespaces.Contains(x.Namespace)).OrderBy(x => x.FullName, StringComparer.Ordinal))
            {
                var validator = (SupplementaryValidator)Activator.CreateInstance(type);
                if (validator.ShouldUseProvider(transport))
                {
                    try
                    {
                        errors.AddRange(validator.Run(provider, output).Errors);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("Supplementary validator {0} failed: {1}", type.FullName.Substring(BaseNamespace.Length + 1), ex.Message), ex);
                    }
                }
            }
            return errors;
        }

        private static IEnumerable<Type> Validators()
        {
            return typeof(SupplementaryValidator).Assembly.GetTypes().Where(x => !x.IsAbstract && typeof(SupplementaryValidator).IsAssignableFrom(x));
        }
    }
}
