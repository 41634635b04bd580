using System.IO;

namespace Bratalin.Validator.OutputProviders
{
    /// <summary>
    /// Writes each line to a text writer; the start hands it the console.
    /// </summary>
    public class ConsoleOutput : OutputBase
    {
        private readonly TextWriter _writer;

        public ConsoleOutput(TextWriter writer)
        {
            _writer = writer;
        }

        public override void WriteLine(object value)
        {
            _writer.WriteLine(value);
        }
    }
}
