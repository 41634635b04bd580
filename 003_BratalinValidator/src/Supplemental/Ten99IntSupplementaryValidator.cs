/*
 * Gives the shared 1099 supplementary checks the INT field names and a second state. It adds no
 * rules of its own.
 */
namespace Bratalin.Validator.Supplemental
{
	public class Ten99IntSupplementaryValidator : Ten99SupplementaryValidator
	{
		public override string Type { get { return "int"; } }
		public override string State { get { return "INT1 State"; } }
		public override string StateId { get { return "INT1 StateID"; } }
		public override bool HasSecondState { get { return true; } }
		public override string StateWithholding { get { return "INT1 State Withheld"; } }
		public override string RecptAddressString { get { return "RecptAddress"; } }
	}
}
