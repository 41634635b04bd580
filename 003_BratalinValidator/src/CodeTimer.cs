/*
 * Times a block of code from construction until Dispose, then passes itself to an optional
 * callback so a using block can report elapsed time.
 */
using System;
using System.Diagnostics;

namespace Bratalin.Validator
{
    public class CodeTimer : IDisposable
    {
        private readonly Stopwatch _watch;
        private readonly Action<CodeTimer> _onFinish;

        public Stopwatch Watch { get { return _watch; } }

        public CodeTimer(Action<CodeTimer> onFinish)
        {
            _onFinish = onFinish;

            _watch = new Stopwatch();
            _watch.Start();
        }

        public void Stop()
        {
            _watch.Stop();
        }

        public void Dispose()
        {
            // Stopping an already stopped Stopwatch has no effect, so calling Stop earlier is
            // fine.
            _watch.Stop();

            if (_onFinish != null)
            {
                _onFinish(this);
            }
        }
    }
}
