using System;

namespace Bratalin.Validator
{
    /// <summary>
    /// Where a token, line, action or error stands in a script: the script's name and the
    /// 1-based line. It formats as <c>name:line</c>.
    /// </summary>
    [Serializable]
    public class ScriptLocation
    {
        private readonly string _scriptName;
        private readonly int _line;

        public ScriptLocation(string scriptName, int line)
        {
            _scriptName = scriptName;
            _line = line;
        }

        public override string ToString()
        {
            return _scriptName + ":" + _line;
        }
    }
}
