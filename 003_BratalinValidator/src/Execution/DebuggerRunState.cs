/*
 * Callback type carrying a ScriptLocation, and the four states a debugger run reports.
 */
namespace Bratalin.Validator.Execution
{
    #region Delegates

    public delegate void DelegateScriptLocation(ScriptLocation location);

    #endregion

    public enum DebuggerRunState
    {
        Running,

        Paused,

        Finished,

        Canceled
    }
}
