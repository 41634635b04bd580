/*
 * Calls the validator's pieces directly: loading, saving and hashing an update file, the timer's
 * report on disposal, pausing, resuming and stopping a compiled plan through a Debugger, and
 * running a block action twice. ValidatorRun supplies the temporary folder holding test.vs and
 * compiles that script against the sample Windows transport.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Bratalin.Validator;
using Bratalin.Validator.Execution;
using Xunit;

namespace Bratalin.Tests.Validator
{
    /// <summary>
    /// UpdateFile, CodeTimer and the Debugger as library calls.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void UpdateFileLoadsSavesAndHashes()
        {
            using (var run = new ValidatorRun("abc"))
            {
                var path = Path.Combine(run.Folder, "update.txt");
                File.WriteAllText(path, "HASH&#13;&#10;~/scripts/main.vs\n~/switch.xml\n");
                var loaded = UpdateFile.Load(null, path, null);
                // Load resolves each ~/ path against the folder holding the update file, so
                // ~/scripts/main.vs becomes run.Folder + /scripts/main.vs.
                Assert.Equal(("HASH", run.Folder + "/scripts/main.vs", run.Folder + "/switch.xml"), (loaded.ScriptHash, loaded.ScriptLocation, loaded.SwitchboardLocation));

                var copy = Path.Combine(run.Folder, "copy.txt");
                UpdateFile.Save(copy, loaded);
                // Save writes one value per line, in the order hash, script, switchboard, and
                // writes the resolved paths rather than the ~/ forms.
                Assert.Equal(new[] { "HASH", run.Folder + "/scripts/main.vs", run.Folder + "/switch.xml" }, File.ReadAllLines(copy));
                // The expected digest is fixed uppercase hex over test.vs, which the constructor
                // filled with the script text.
                Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", UpdateFile.HashThatFileYo(Path.Combine(run.Folder, "test.vs")));
            }
        }

        [Fact]
        public void CodeTimerReportsOnDispose()
        {
            var reports = new List<CodeTimer>();
            var timer = new CodeTimer(reports.Add);
            // Stop freezes the elapsed ticks but reports nothing; only Dispose hands the timer to
            // the callback, once, and leaves the ticks as they were.
            timer.Stop();
            var stopped = timer.Watch.ElapsedTicks;
            Assert.Empty(reports);
            timer.Dispose();
            Assert.Equal((1, stopped, false), (reports.Count, timer.Watch.ElapsedTicks, timer.Watch.IsRunning));
        }

        [Fact]
        public async Task DebuggerSeesEachLocationAndPausesResumesAndStops()
        {
            using (var run = new ValidatorRun("print 1\nloop 1 to 2 as $i\nprint $i\nend loop"))
            {
                var debugger = new Debugger();
                var locations = new List<string>();
                debugger.OnLocationChanged += l => locations.Add(l.ToString());
                var output = new StringWriter();
                var plan = run.Compile(debugger, output);

                // Pausing before Run halts the plan before it prints anything. Run goes on a
                // worker task because it blocks while paused, and the delay gives it time to reach
                // that point.
                debugger.Pause();
                var running = Task.Run(() => plan.Run(debugger, null, null));
                await Task.Delay(300);
                Assert.Equal(("", DebuggerRunState.Paused), (output.ToString(), debugger.RunState));
                debugger.Resume();
                await running;
                Assert.Equal("1\n1\n2\n", output.ToString().Replace("\r\n", "\n"));
                Assert.Equal(new[] { "test.vs:1", "test.vs:4", "test.vs:4", "test.vs:3", "test.vs:3" }, locations);

                var stopped = run.Compile(debugger, output);
                // Stop before Run cancels the second plan: Run returns on this thread and the
                // shared writer gains no text.
                debugger.Stop();
                stopped.Run(debugger, null, null);
                Assert.Equal(DebuggerRunState.Canceled, debugger.RunState);
                Assert.Equal("1\n1\n2\n", output.ToString().Replace("\r\n", "\n"));
            }
        }

        [Fact]
        public void BlockActionRunsItsActionsEachTime()
        {
            using (var run = new ValidatorRun(""))
            {
                var output = new StringWriter();
                // The empty script is compiled only to get a scope whose printed output reaches
                // this writer.
                var plan = run.Compile(new Debugger(), output);
                var at = new ScriptLocation("test.vs", 1);
                new Variable("x").Set(plan.Scope, "a");
                var block = new BlockAction(at, new ExecutionAction[] { new PrintVariableAction(at, new Variable("x")) });
                block.Execute(plan.Scope);
                block.Execute(plan.Scope);
                Assert.Equal("$x = a\n$x = a\n", output.ToString().Replace("\r\n", "\n"));
            }
        }
    }
}
