using System;

namespace Bratalin.Validator
{
    /// <summary>
    /// The validator's start.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.Error.WriteLine("usage: Bratalin.Validator <script> <transport>");
            return 2;
        }
    }
}
