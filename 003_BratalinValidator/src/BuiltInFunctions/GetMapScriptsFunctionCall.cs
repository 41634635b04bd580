/*
 * Implements the script function that finds which scripts apply to the loaded form set. It loads
 * the named map through scope.ResourceProvider and keeps only the entries whose Forms include the
 * name of every loaded form. It returns the single match's Scripts, an empty array when nothing
 * matches, or an error when several entries match.
 */
using System;
using System.Linq;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    internal class GetMapScriptsFunctionCall : FunctionCallBase
    {
        private static readonly FunctionSignature[] _signatures;

        public override FunctionSignature[] Signatures
        {
            get { return _signatures; }
        }

        static GetMapScriptsFunctionCall()
        {
            _signatures = new FunctionSignature[] {
                new FunctionSignature(new [] { new ParameterInfo("String", "Name of the map to use")}, "String", "Gets all the scripts that are mapped to the loaded forms.")
            };
        }

        public GetMapScriptsFunctionCall(ScriptLocation location) : base(location) { }

        public override string Name
        {
            get { return "get-map-scripts"; }
        }

        public override object Execute(Execution.Scope scope, object[] args, object[] rawArgs)
        {
            if(args.Length != 1)
            {
                throw new Execution.RuntimeException(Location, "`get-map-scripts` requires one argument, the name of the map.");
            }
            var mapname = "";
            if(args[0] is string)
            {
                mapname = args[0] as string;
            }
            else
            {
                throw new Execution.RuntimeException(Location, "`get-map-scripts` requires one argument, the name of the map.");
            }
            var maps = scope.ResourceProvider.LoadMap(mapname).AsEnumerable();
            // Each pass adds one more Where filter. With forms A and B loaded, an entry listing A,
            // B and C stays, while an entry listing only A is dropped. With no forms loaded no
            // filter is added, so every entry matches.
            foreach (var form in scope.Transport.Forms)
            {
                maps = maps.Where(x => x.Forms.Any(y => y == form.Name));
            }

            var mapsarr = maps.ToArray();
            if (mapsarr.Length == 0)
            {
                return new string[0];
            }
            if(mapsarr.Length > 1)
            {
                throw new Execution.RuntimeException(Location, "There are more than one rules that match the loaded form set.");
            }
            return mapsarr.First().Scripts;
        }
    }
}
