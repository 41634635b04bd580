using System;
using System.Collections.Generic;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Preparer;
using Bratalin.Validator.Supplemental;
using Bratalin.Validator.TransportProviders;
using Bratalin.Validator.Utils;

namespace Bratalin.Validator.Supplemental
{
    /// <summary>
    /// The W2 object is used internally by the W2 Supplementary Validator to
    /// store the Employee Row information.  A W2 object is created for each 
    /// employee you are reporting on.
    /// </summary>
    public class W2
    {
        /// <summary>
        /// The SSN of the employee reporting
        /// </summary>
        public string Ssn { get; set; }

        /// <summary>
        /// Set of name/value pairs that are values about the reporting company instead of the employee
        /// </summary>
        public Dictionary<string, string> CompanyValues { get; set; }

        /// <summary>
        /// Set of name/value pairs of the extended values
        /// </summary>
        public Dictionary<string, List<ExtendedBox>> ExtendedValues { get; set; }

        public List<StateBox> States { get; set; }

        public List<LocalBox> Locals { get; set; }

        public Dictionary<string, string> Values { get; set; }

        /// <summary>
        /// The index of where in the form rows this W2 was defined
        /// </summary>
        public int EmpIndex { get; set; }
        
        public W2()
        {
            // CompanyValues keeps the default comparer, so its keys are case-sensitive, unlike
            // ExtendedValues and Values below.
            this.CompanyValues = new Dictionary<string, string>();
            // Extended box names match regardless of case and culture, so "Box12" and "BOX12"
            // share one list of entries.
            this.ExtendedValues = new Dictionary<string, List<ExtendedBox>>(StringComparer.InvariantCultureIgnoreCase);
            this.States = new List<StateBox>();
            this.Locals = new List<LocalBox>();
            // Values looks up names ignoring case under the current culture, so matching can
            // follow the machine's culture settings.
            this.Values = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Determines if this W2 is the same as the given
        /// </summary>
        /// <param name="w2">The W2 to compare</param>
        /// <returns>True if the same, false otherwise</returns>
        public bool Equals(W2 w2)
        {
            if (w2 == null)
            {
                return false;
            }

            // Hands off to Equals(string) on the other W2 with this SSN, so the same blank and
            // null rules apply to both sides.
            return w2.Equals(this.Ssn);
        }

        /// <summary>
        /// Determines if the given SSN is the same as this W2
        /// </summary>
        /// <param name="ein">The SSN to compare</param>
        /// <returns>True if the same, false otherwise</returns>
        public bool Equals(string ein)
        {
            // A null SSN on either side never matches, even when both are null.
            if (this.Ssn == null || ein == null)
            {
                return false;
            }

            // Blank SSNs never count as equal, so two employee rows without an SSN stay separate
            // instead of merging.
            if (this.Ssn.Equals(""))
            {
                return false;
            }

            if (ein.Equals(""))
            {
                return false;
            }

            // The comparison is ordinal and exact, so "123-45-6789" and "123456789" are different
            // employees.
            return this.Ssn.Equals(ein);
        }
        
    }

    public class StateBox
    {
        public string State { get; set; }

        public string StateId { get; set; }

        public string StateWages { get; set; }

        public string StateWithheld { get; set; }

        public string W2Name { get; set; }

        /// <summary>
        /// Links a state entry to its local entry; LocalBox.AssociatedState holds the link in the
        /// other direction.
        /// </summary>
        public LocalBox AssociatedLocal { get; set; }

        public StateBox()
        {
        }

        /// <summary>
        /// Only the four reported values count; W2Name and AssociatedLocal do not make a box
        /// non-empty.
        /// </summary>
        public bool IsEmpty() => string.IsNullOrEmpty(this.State) && string.IsNullOrEmpty(this.StateId) && string.IsNullOrEmpty(this.StateWages) && string.IsNullOrEmpty(this.StateWithheld);
    }

    public class LocalBox
    {
        public string Local { get; set; }

        public string LocalWages { get; set; }

        public string LocalWithheld { get; set; }

        public string W2Name { get; set; }

        public StateBox AssociatedState { get; set; }

        public LocalBox()
        {
        }

        /// <summary>
        /// Only the local name and amounts count; W2Name and AssociatedState are ignored.
        /// </summary>
        public bool IsEmpty() => string.IsNullOrEmpty(this.Local) && string.IsNullOrEmpty(this.LocalWages) && string.IsNullOrEmpty(this.LocalWithheld);
    }

    public class ExtendedBox
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public ExtendedBox()
        {
        }
    }
}
