/*
 * Holds the current script location and a run state that Stop, Resume and Pause only assign.
 * SetLocation stores the new location first and then raises OnLocationChanged with it, but only
 * when a handler is attached.
 */
using System;
using System.Diagnostics;

namespace Bratalin.Validator.Execution
{
    [Serializable]
    public class Debugger : IDebugger
    {
        public event DelegateScriptLocation OnLocationChanged;

        public ScriptLocation Location { get; private set; }

        public DebuggerRunState RunState { get; private set; }

        public void Stop()
        {
            RunState = DebuggerRunState.Canceled;
        }

        public void Resume()
        {
            RunState = DebuggerRunState.Running;
        }

        public void Pause()
        {
            RunState = DebuggerRunState.Paused;
        }

        public void SetLocation(ScriptLocation location)
        {
            Location = location;
            if (OnLocationChanged != null)
            {
                OnLocationChanged(Location);
            }
        }
    }
}
