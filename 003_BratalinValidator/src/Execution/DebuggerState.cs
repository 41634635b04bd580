/*
 * Callback signature for reporting that a debugger's state changed, passing that debugger.
 */
namespace Bratalin.Validator.Execution
{
    public delegate void DelegateDebuggerStateChanged(IDebugger debugger);
}
