/*
 * Reads and writes a three-line update descriptor holding a script hash, a script location and a
 * switchboard location. Load reads the text directly from a local or UNC path, or through a
 * WebClient from the supplied factory for other URIs. It then replaces ~ in both locations with
 * the folder part of the descriptor's own path. HashThatFileYo gives a file's SHA-256 as uppercase
 * hex without dashes, the form to compare with ScriptHash.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace Bratalin.Validator
{
    public class UpdateFile
    {
        /// <summary>
        /// The factory is called only for non-file URIs, and the client it returns is disposed
        /// here.
        /// </summary>
        public static UpdateFile Load(Action<string> log, string path, Func<WebClient> getClientIfItsReallyNecessary)
        {
            if (log == null)
            {
                // A null log becomes a no-op, so the calls below need no null checks.
                log = _ => { };
            }
            
            var rtn = new UpdateFile();
            // new Uri throws on a relative or malformed path, before anything is logged.
            Uri uri = new Uri(path);
            string file = "";
            try
            {
                log("Trying to download " + uri.ToString());
                if (uri.IsFile || uri.IsUnc)
                {
                    file = File.ReadAllText(path);
                }
                else
                {
                    using (WebClient client = getClientIfItsReallyNecessary())
                    {
                        file = client.DownloadString(path);
                    }
                }
            }
            catch (System.Exception)
            {
                log("Failed to download " + uri.ToString());
                // throw; rethrows after logging and keeps the original stack trace.
                throw;
            }
            
            // Turns escaped CR LF pairs back into real line breaks before the text is read line by
            // line.
            file = file.Replace("&#13;&#10;", Environment.NewLine);
            using (var reader = new StringReader(file))
            {
                // A missing line reads as null, and the Replace calls below then throw.
                rtn.ScriptHash = reader.ReadLine();
                rtn.ScriptLocation = reader.ReadLine();
                rtn.SwitchboardLocation = reader.ReadLine();
                string path2 = path.Replace(uri.Segments[uri.Segments.Length - 1], "").TrimEnd(new[] { '\\', '/' });
                rtn.ScriptLocation = rtn.ScriptLocation.Replace("~",path2);
                rtn.SwitchboardLocation = rtn.SwitchboardLocation.Replace("~",path2);
            }
            
            return rtn;
        }

        public static void Save(string path, UpdateFile file)
        {
            // Writes the properties in the line order Load reads them.
            File.WriteAllLines(path, new string[] {file.ScriptHash, file.ScriptLocation, file.SwitchboardLocation});
        }

        public static string HashThatFileYo(string path)
        {
            using (var reader = File.OpenRead(path))
            using (var sha256 = new SHA256Managed())
                return BitConverter.ToString(sha256.ComputeHash(reader)).Replace("-", string.Empty);
        }
        
        public string ScriptHash { get; set; }
        public string ScriptLocation { get; set; }
        public string SwitchboardLocation { get; set; }
    }
}
