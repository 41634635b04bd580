using System;
using System.Collections.Generic;
using System.Linq;
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental
{
    /// <summary>
    /// The checks and the error list the supplementary validators share.
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// US states, DC, territories and military post codes.
        /// </summary>
        private static readonly HashSet<string> States = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AL", "AK", "AZ", "AR", "CA", "CO", "CT", "DE", "FL", "GA", "HI", "ID", "IL", "IN", "IA", "KS", "KY",
            "LA", "ME", "MD", "MA", "MI", "MN", "MS", "MO", "MT", "NE", "NV", "NH", "NJ", "NM", "NY", "NC", "ND",
            "OH", "OK", "OR", "PA", "RI", "SC", "SD", "TN", "TX", "UT", "VT", "VA", "WA", "WV", "WI", "WY",
            "DC", "AS", "FM", "GU", "MH", "MP", "PR", "PW", "VI", "AA", "AE", "AP"
        };

        /// <summary>
        /// Adds an error to the result. message is what the user sees, error the rule broken and
        /// errorData the values that broke it; a hidden error is not shown in the client.
        /// </summary>
        public static void AddError(ref ExecutionResult ret, string errorData, string message, string error, string tin = "", int empIndex = -1, bool hidden = false, string url = null)
        {
            ret.Errors.Add(new SupplementaryValidationError(error, errorData, message, tin, empIndex, hidden, ErrorModeEnum.Error, url));
        }

        /// <summary>
        /// Whether the field is missing or blank.
        /// </summary>
        public static bool Empty(this IDictionary<string, string> values, string field)
        {
            return !values.TryGetValue(field, out var value) || string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// The W-2 totals are compared with the first row of the first W-3_SSA form (any case); a missing
        /// or empty one is reported once, and false tells the caller to compare nothing.
        /// </summary>
        public static bool VerifyW3IsPresent(ref ExecutionResult ret, Form[] forms)
        {
            var w3 = forms.FirstOrDefault(x => x.Name.Equals("w-3_ssa", StringComparison.InvariantCultureIgnoreCase));
            if (w3 != null && w3.Rows.Length > 0)
                return true;
            AddError(ref ret, "", "W-3_SSA.xml is missing from the transport.", "W-3_SSA.xml must accompany W-2_SSA.xml", "", -1, false);
            return false;
        }

        /// <summary>
        /// A state code must be a US postal code.
        /// </summary>
        public static void VerifyFieldIsValidState(ref ExecutionResult ret, string fieldName, string value, string tin, int empIndex)
        {
            if (!States.Contains(value ?? ""))
            {
                AddError(ref ret, fieldName + "=" + value, "State " + value + " is not a valid state.", fieldName + " must be a valid state code", tin, empIndex, false);
            }
        }

        /// <summary>
        /// A zip code, where given, has 5 digits and its extension 4.
        /// </summary>
        public static void VerifyFieldIsValidZip(ref ExecutionResult ret, Dictionary<string, string> values, string zip5Field, string zip4Field, string tin, string name, int empIndex)
        {
            foreach (var field in new[] { new KeyValuePair<string, int>(zip5Field, 5), new KeyValuePair<string, int>(zip4Field, 4) })
            {
                if (!values.Empty(field.Key))
                {
                    var zip = values[field.Key];
                    if (zip.Length != field.Value || !zip.All(char.IsDigit))
                    {
                        AddError(ref ret, field.Key + "=" + zip, "Employee " + name + " address has an invalid Zip Code", field.Key + " must have " + field.Value + " digits", tin, empIndex, false);
                    }
                }
            }
        }

        /// <summary>
        /// Each extended box (12 and 14) holds both its name (the code) and its value, or neither.
        /// </summary>
        public static void VerifyExtendedFieldsHaveBothNamesAndValues(ref ExecutionResult ret, Dictionary<string, List<ExtendedBox>> extended, string tin, int empIndex)
        {
            foreach (var boxes in extended)
            {
                foreach (var box in boxes.Value)
                {
                    if (string.IsNullOrEmpty(box.Name) != string.IsNullOrEmpty(box.Value))
                    {
                        AddError(ref ret, "Name=" + box.Name + " Value=" + box.Value, "Box " + boxes.Key + " must have both a code and an amount.", boxes.Key + " must have both a name and a value", tin, empIndex, false);
                    }
                }
            }
        }
    }
}
