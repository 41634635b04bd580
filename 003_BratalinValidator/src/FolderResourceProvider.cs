using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Parser;

namespace Bratalin.Validator
{
    /// <summary>
    /// Finds a script's resources in the folder next to it: included and compiled scripts by
    /// their file name, lists in <c>name.list</c> (one item a line), maps in <c>name.map</c> (one
    /// entry a line: <c>form, form = script, script</c>). A missing file gives null.
    /// </summary>
    public class FolderResourceProvider : IResourceProvider
    {
        private readonly string _folder;
        private readonly TransportProvider _transport;

        public FolderResourceProvider(string folder, TransportProvider transport)
        {
            _folder = folder;
            _transport = transport;
        }

        public string[] LoadList(string name)
        {
            var path = Path.Combine(_folder, name + ".list");
            return File.Exists(path) ? File.ReadAllLines(path).Where(x => x.Trim().Length > 0).ToArray() : null;
        }

        public IEnumerable<FormToScriptMap> LoadMap(string name)
        {
            var path = Path.Combine(_folder, name + ".map");
            // A missing map is a map with no entries.
            if (!File.Exists(path))
                return new FormToScriptMap[0];

            return File.ReadAllLines(path)
                       .Where(x => x.Contains("="))
                       .Select(x => x.Split('='))
                       .Select(x => new FormToScriptMap { Forms = Items(x[0]), Scripts = Items(x[1]) })
                       .ToArray();
        }

        /// <summary>
        /// Compiles the named script and readies it to run on the transport.
        /// </summary>
        public ExecutionPlan LoadCompiledScript(IDebugger debugger, OutputBase output, IResourceProvider resourceProvider, TransportProvider transportProvider, string name)
        {
            using (var script = LoadScript(output, name))
            {
                if (script == null)
                    return null;

                var plan = new ScriptPlanGenerator(resourceProvider, debugger, output).Generate(script);
                var compiled = plan.Scope;
                plan.SetScope(ScopeMode.Execution, output, debugger, resourceProvider, transportProvider);
                // The defined types stay known while it runs (list-types).
                plan.Scope.Consume(compiled);
                return plan;
            }
        }

        public TokenizerBase LoadScript(OutputBase output, string name)
        {
            var path = Path.Combine(_folder, name);
            return File.Exists(path) ? new TextReaderTokenizer(File.OpenText(path), name) : null;
        }

        public TransportProvider LoadTransport()
        {
            return _transport;
        }

        private static string[] Items(string list)
        {
            return list.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
        }
    }
}
