/*
 * Implements get-current-date, which takes no arguments and returns today's date in US Central
 * time as a day/month/year string. It starts from UTC and applies a fixed five- or six-hour
 * offset, chosen by that zone's daylight-saving rule.
 */
using System;
using Bratalin.Validator.Execution;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    class GetCurrentDate : FunctionCallBase
    {
        static readonly FunctionSignature[] _signatures
        = {
              new FunctionSignature(
                          param:new ParameterInfo[]{},
                          returnType:"String",
                          description:"Returns the current date(in central time) as a string.")
          };
        public override FunctionSignature[] Signatures => _signatures;

        public GetCurrentDate(ScriptLocation location) : base(location)
        {
        }
        public override string Name => "get-current-date";
        public override object Execute(Scope scope, object[] args, object[] rawArgs)
        {
            if(args.Length != 0)
            {
                throw Error("This function doesn't use any arguments");
            }
            var currentTime = DateTime.UtcNow;
            // The daylight-saving check uses the central zone (its tz id on Unix, its Windows id
            // elsewhere), not the server's local one.
            var central = TimeZoneInfo.FindSystemTimeZoneById(Environment.OSVersion.Platform == PlatformID.Unix ? "America/Chicago" : "Central Standard Time");
            var isDST = central.IsDaylightSavingTime(currentTime);

            // Subtracts 5 hours during daylight saving and 6 otherwise, so 03:00 UTC falls on the
            // previous day in Central time.
            var centralTime = currentTime.AddHours(isDST ? -5 : -6);
            // Day and month come first and have no leading zero, e.g. the 3rd of July gives 3/7
            // followed by the four-digit year. The "/" is replaced by the current culture's date
            // separator.
            return centralTime.ToString("d/M/yyyy");
        }

        private RuntimeException Error(string message, params object[] args)
        {
            return new RuntimeException(Location, "`" + Name + "` " + string.Format(message, args));
        }
    }
}
