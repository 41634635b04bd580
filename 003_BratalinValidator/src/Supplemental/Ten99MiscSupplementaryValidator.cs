/*
 * Gives the shared 1099 supplementary checks the MISC field names and a second state. Because
 * RecptAddressString is not overridden, the base class's address field name applies.
 */
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.Supplemental
{
	public class Ten99MiscSupplementaryValidator : Ten99SupplementaryValidator
	{
		public override string Type
		{
			get { return "misc"; }
		}

		public override string State
		{
			get { return "Misc1 State"; }
		}

		public override string StateId
		{
			get { return "Misc1 State ID"; }
		}

		public override bool HasSecondState
		{
			get { return true; }
		}

		public override string StateWithholding
		{
			get { return "Misc1 State WH"; }
		}
	}
}
