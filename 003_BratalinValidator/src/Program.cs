using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Bratalin.Validator.Compiler;
using Bratalin.Validator.Execution;
using Bratalin.Validator.Parser;
using Bratalin.Validator.Supplemental;
using Bratalin.Validator.TransportProviders;

namespace Bratalin.Validator
{
    /// <summary>
    /// The validator's start: runs a script on a transport, then, with <c>--fy &lt;year&gt;</c>, the
    /// supplementary validators of that fiscal year; prints what the script prints and then all
    /// errors. Exit code 0 when the result is not fatal, 1 when it is, 2 for wrong
    /// arguments, 3 when the script or the transport can't be read, compiled or run.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            return Run(args, Console.Out, Console.Error);
        }

        internal static int Run(string[] args, TextWriter stdout, TextWriter stderr)
        {
            var fiscalYear = TakeOption(ref args, "--fy");
            var aesKey = TakeOption(ref args, "--aes-key");
            if (args.Length != 3)
            {
                stderr.WriteLine("usage: Bratalin.Validator <script> <transport> <ein> [--fy <year>] [--aes-key <key or key file>]");
                return 2;
            }
            if (fiscalYear != null && !SupplementaryValidator.HasFiscalYear(fiscalYear))
            {
                stderr.WriteLine("No supplementary validators for fiscal year `{0}`", fiscalYear);
                return 2;
            }
            if (aesKey != null && File.Exists(aesKey))
            {
                aesKey = File.ReadAllText(aesKey).TrimEnd('\r', '\n');
            }

            var scriptPath = Path.GetFullPath(args[0]);
            var output = new ConsoleOutput(stdout);
            var debugger = new Debugger();
            var scriptRan = false;
            try
            {
                var transport = LoadTransport(args[1], args[2], aesKey);
                var resources = new FolderResourceProvider(Path.GetDirectoryName(scriptPath), transport);
                var plan = resources.LoadCompiledScript(debugger, output, resources, resources.LoadTransport(), Path.GetFileName(scriptPath));
                if (plan == null)
                {
                    stderr.WriteLine("Unable to find script `{0}`", scriptPath);
                    return 3;
                }

                plan.Run(debugger, output, transport);
                scriptRan = true;
                var result = new ExecutionResult(plan);
                if (fiscalYear != null)
                {
                    result.Errors.AddRange(SupplementaryValidator.RunAll(fiscalYear, transport, output));
                }
                foreach (var error in result.Errors)
                {
                    var location = error.Location?.ToString();
                    var message = error.Message;
                    if (error is SupplementaryValidationError supplementary)
                    {
                        // No script line but the transport row (none for whole-form checks); a
                        // hidden error's message is a placeholder, so the rule and its values.
                        location = supplementary.EmpIndex < 0 ? "" : "row " + supplementary.EmpIndex;
                        message = supplementary.HiddenInClient ? supplementary.Error.Trim() + " (" + supplementary.ErrorData + ")" : message;
                    }
                    stdout.WriteLine("{0}[{1}] {2}{3}", error.Mode, location, message, string.IsNullOrEmpty(error.HelpUrl) ? "" : " - " + error.HelpUrl);
                }
                return result.IsFatal ? 1 : 0;
            }
            catch (ParserException ex)
            {
                return Fail(stderr, "Parse error", ex.Location, ex.Message);
            }
            catch (CompilerException ex)
            {
                return Fail(stderr, "Compile error", ex.Location, ex.Message);
            }
            catch (RuntimeException ex)
            {
                return Fail(stderr, "Runtime error", ex.Location, ex.Message);
            }
            catch (ValidationException ex)
            {
                return Fail(stderr, "Validation error", ex.Location, ex.OriginalMessage);
            }
            catch (Exception ex) when (ex is UnsupportedTransportException || ex is IOException)
            {
                stderr.WriteLine("Transport error: {0}", ex.Message);
                return 3;
            }
            catch (Exception ex) when (!scriptRan)
            {
                // Anything else the script throws stops it at the line being run, on one line.
                return Fail(stderr, "Runtime error", debugger.Location, ex.Message.Replace(Environment.NewLine, " "));
            }
            catch (Exception ex)
            {
                // A supplementary validator's exception, which names the validator.
                stderr.WriteLine(ex.Message.Replace(Environment.NewLine, " "));
                return 3;
            }
        }

        /// <summary>
        /// The transport provider for the path (the first of TransportProviderBase.Providers that
        /// recognises it), with its transport read; aesKey decrypts encrypted transports. Whatever
        /// keeps the transport from being read is thrown as an UnsupportedTransportException.
        /// </summary>
        internal static TransportProvider LoadTransport(string path, string ein, string aesKey = null)
        {
            try
            {
                var provider = TransportProviderBase.Load(path, ein, aesKey) as TransportProvider;
                if (provider == null)
                {
                    throw new UnsupportedTransportException(path, "not a transport folder, transport.xml, folder holding transport.xml, AFH history file or zip archive");
                }
                provider.Load();
                return provider;
            }
            catch (CryptographicException ex)
            {
                throw new UnsupportedTransportException(path, "the AES key does not decrypt it (" + ex.Message + ")");
            }
            catch (Exception ex) when (!(ex is UnsupportedTransportException || ex is IOException))
            {
                throw new UnsupportedTransportException(path, ex.Message);
            }
        }

        /// <summary>
        /// Removes an option and its value from after the three positional arguments; returns the
        /// value, or null when the option isn't there.
        /// </summary>
        private static string TakeOption(ref string[] args, string name)
        {
            var list = new List<string>(args);
            var i = list.IndexOf(name, Math.Min(3, list.Count));
            if (i < 0 || i + 1 >= list.Count)
            {
                return null;
            }
            var value = list[i + 1];
            list.RemoveRange(i, 2);
            args = list.ToArray();
            return value;
        }

        private static int Fail(TextWriter stderr, string kind, ScriptLocation location, string message)
        {
            stderr.WriteLine("{0}[{1}] {2}", kind, location, message);
            return 3;
        }
    }
}
