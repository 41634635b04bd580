using System;
using System.Globalization;
using System.IO;
using Bratalin.Validator;
using Bratalin.Validator.Execution;
using Bratalin.Validator.OutputProviders;

namespace Bratalin.Tests.Validator
{
    /// <summary>
    /// Runs the validator's start on a script written to a fresh folder (with any resource files
    /// beside it) and the sample Windows-layout transport.
    /// </summary>
    internal sealed class ValidatorRun : IDisposable
    {
        public static readonly string Data = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ValidatorRun).Assembly.CodeBase).LocalPath), "data", "validator");

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "bratalin-" + Guid.NewGuid().ToString("N"));

        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

        public int Code;
        public string Out;
        public string Err;

        public ValidatorRun(string script, params string[] files)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "test.vs"), script);
            for (var i = 0; i + 1 < files.Length; i += 2)
                File.WriteAllText(Path.Combine(Folder, files[i]), files[i + 1]);
        }

        /// <summary>Script text in, exit code, output and error text out.</summary>
        public static ValidatorRun Start(string script, params string[] files)
        {
            return StartOn("sample_win", script, files);
        }

        /// <summary>The same on another transport folder under the test data.</summary>
        public static ValidatorRun StartOn(string transport, string script, params string[] files)
        {
            var run = new ValidatorRun(script, files);
            run.Run(Path.Combine(run.Folder, "test.vs"), Path.Combine(Data, transport), "12-3456789");
            run.Dispose();
            return run;
        }

        public ValidatorRun Run(params string[] args)
        {
            var stdout = new StringWriter();
            var stderr = new StringWriter();
            Code = Program.Run(args, stdout, stderr);
            Out = stdout.ToString().Replace("\r\n", "\n");
            Err = stderr.ToString().Replace("\r\n", "\n");
            return this;
        }

        /// <summary>The compiled plan of the script, ready to run with the given debugger.</summary>
        public ExecutionPlan Compile(IDebugger debugger, TextWriter writer)
        {
            var transport = Program.LoadTransport(Path.Combine(Data, "sample_win"), "12-3456789");
            var resources = new FolderResourceProvider(Folder, transport);
            return resources.LoadCompiledScript(debugger, new ConsoleOutput(writer), resources, transport, "test.vs");
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = _culture;
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }
    }
}
