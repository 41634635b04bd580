/*
 * Implements the script function that returns the lowercase English name of a date's weekday, or
 * today's weekday when called with no arguments. Execute checks the argument count and type,
 * parses the text with DateTime.TryParse, and raises a RuntimeException at the call's Location for
 * bad input.
 */
using System;
using System.Linq;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    internal class GetDayOfTheWeek : FunctionCallBase
    {
        private static readonly FunctionSignature[] _signatures;

        static GetDayOfTheWeek()
        {
            _signatures = new FunctionSignature[] {
                new FunctionSignature(new [] { new ParameterInfo("date", "Date, d/m/yyyy") }, "String", "Returns the day of the week from the date supplied.")
            };
        }

        public override FunctionSignature[] Signatures => _signatures;

        public GetDayOfTheWeek(ScriptLocation location) : base(location) { }

        public override string Name => "get-day-of-the-week";

        public override object Execute(Execution.Scope scope, object[] args, object[] rawArgs)
        {
            DateTime dt = DateTime.Now;
            // With no arguments the result is today's weekday; DayOfWeek.Saturday, for example,
            // becomes "saturday" after ToString and ToLower.
            if (args.Length == 0)
            {
                dt = DateTime.Now.Date;
                return dt.DayOfWeek.ToString().ToLower();
            }
            else if (args.Length > 1)
            {
                throw Error("This function only uses one argument");
            }

            if (args[0].Not<string>())
                throw new Execution.RuntimeException(Location, "`{0}` is unexpected here", args[0]);

            // TryParse follows the current culture's date format, so the same text can read as a
            // different date under another culture setting.
            if (!DateTime.TryParse((args[0] as string), out dt))
            {
                throw new Execution.RuntimeException(Location, "`{0}` is not a valid date", args[0]);

            }
            return dt.DayOfWeek.ToString().ToLower();
        }

        /// <summary>
        /// Formats the message with args and puts the backticked function name in front, giving
        /// "`get-day-of-the-week` This function only uses one argument".
        /// </summary>
        private Execution.RuntimeException Error(string message, params object[] args)
        {
            return new Execution.RuntimeException(Location, "`" + Name + "` " + string.Format(message, args));
        }
    }
}
