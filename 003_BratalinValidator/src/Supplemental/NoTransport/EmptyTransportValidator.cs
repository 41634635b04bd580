/*
 * Configures the shared 1099 validator under the type "NoTransport". Every column name and the
 * recipient address string are empty, there is no second state, and no state is ever treated as
 * checkable.
 */
using Bratalin.Validator.Execution;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator.Supplemental.NoTransport;

public class EmptyTransportValidator : Ten99SupplementaryValidator
{
    public override string Type => "NoTransport";
    public override string State => "";
    public override string StateId => "";
    public override bool HasSecondState => false;
    public override string RecptAddressString => "";
    public override string StateWithholding => "";
    protected override bool IsCheckableState(string state) => false;
}
