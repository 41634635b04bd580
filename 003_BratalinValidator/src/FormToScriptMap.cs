using System.Collections.Generic;

namespace Bratalin.Validator
{
    /// <summary>
    /// One entry of a map: the scripts to run when the loaded forms are among <see cref="Forms"/>.
    /// </summary>
    public class FormToScriptMap
    {
        public IEnumerable<string> Forms { get; set; }

        public string[] Scripts { get; set; }
    }
}
