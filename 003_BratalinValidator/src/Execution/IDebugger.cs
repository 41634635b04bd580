/*
 * Contract for a script debugger: it exposes the current ScriptLocation and DebuggerRunState,
 * declares OnLocationChanged carrying a location, and lets callers Stop, Resume, Pause or
 * SetLocation.
 */
namespace Bratalin.Validator.Execution
{
    #region Using Directives

    using Parser;

    #endregion

    public interface IDebugger
    {
        #region Public Events

        event DelegateScriptLocation OnLocationChanged;

        #endregion

        #region Public Properties

        ScriptLocation Location { get; }

        DebuggerRunState RunState { get; }

        #endregion

        #region Public Methods and Operators

        void Stop();

        void Resume();

        void Pause();

        void SetLocation(ScriptLocation location);
        #endregion
    }
}
