/*
 * Gives the shared 1099 supplementary checks the W-2G field names, with no second state. It limits
 * state checks to a single state code.
 */
namespace Bratalin.Validator.Supplemental
{
	public class Ten99W2gSupplementaryValidator : Ten99SupplementaryValidator
	{
		public override string Type { get { return "w2g"; } }
		public override string State { get { return "G State State"; } }
		public override string StateId { get { return "G StateID"; } }
		public override bool HasSecondState { get { return false; } }
		public override string StateWithholding { get { return "G State Withheld"; } }
		public override string RecptAddressString { get { return "RecptAddress"; } }

		/// <summary>
		/// Returns true only for exactly "LA", so the comparison is case-sensitive and "la" returns
		/// false.
		/// </summary>
		protected override bool IsCheckableState(string state)
		{
			return state == "LA";
		}
	}
}
