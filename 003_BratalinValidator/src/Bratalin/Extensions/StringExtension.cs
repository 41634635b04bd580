/*
 * String helpers for word casing, integer and type-converter checks, delimited appends, and
 * conversion to a stream or a lazy sequence of lines. The type checks and conversions go through
 * TypeDescriptor.GetConverter and catch every exception, so a failure shows up as false, default
 * or null instead of a throw. The methods share no state.
 */
namespace Bratalin.Extensions
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;

    #endregion

    internal static class StringExtension
    {
        /// <summary>
        /// Converts a string to camal case and makes each letter upper or lower.
        /// </summary>
        /// <param name="str">The string to convert.</param>
        /// <returns>The modified string.</returns>
        public static string ToCamelCase(this string str)
        {
            // Each word gets a space in front of it, and the final Trim drops the leading one, so
            // runs of spaces collapse: "hELLO   wORLD" gives "Hello World", and a one-letter word
            // such as "a" becomes "A".
            var acc = "";
            foreach (string x in str.Split(@" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                acc += " ";
                if (x.Length == 1)
                {
                    acc += x.ToUpper();
                }
                else
                {
                    acc += x.Substring(0, 1).ToUpper();
                    acc += x.Substring(1).ToLower();
                }
            }

            return acc.Trim();
        }

        public static bool IsInteger(this string str)
        {
            int i;
            return int.TryParse(str, out i);
        }

        public static string AppendDelimitedItem(this string str, string p_sAppend, string p_sDelimiter)
        {
            var sReturn = str;

            // Only an empty start skips the delimiter: "a" with "b" and "," gives "a,b", while ""
            // gives "b".
            if (sReturn != string.Empty)
                sReturn += p_sDelimiter;

            sReturn += p_sAppend;

            return sReturn;
        }

        public static bool Is<T>(this string input)
        {
            try
            {
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
                converter.ConvertFromString(input);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static bool Is(this string input, Type targetType)
        {
            try
            {
                TypeConverter converter = TypeDescriptor.GetConverter(targetType);
                converter.ConvertFromString(input);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static T To<T>(this string input)
        {
            try
            {
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
                return (T)converter.ConvertFromString(input);
            }
            catch
            {
                // Any conversion failure yields default(T), so "abc".To<int>() returns 0, which
                // looks the same as a parsed "0".
                return default(T);
            }
        }

        public static object To(this string input, Type targetType)
        {
            try
            {
                TypeConverter converter = TypeDescriptor.GetConverter(targetType);
                return converter.ConvertFromString(input);
            }
            catch
            {
                // On failure, value types get their default instance and reference types get null.
                if (targetType.IsValueType)
                {
                    return Activator.CreateInstance(targetType);
                }
                return null;
            }
        }

        public static Stream ToStream(this string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            // Flush moves the buffered text into the stream, and the position reset lets readers
            // start at the beginning; the writer is not disposed, because disposing it would close
            // the stream.
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        public static IEnumerable<string> ToLines(this string input)
        {
            using (var sr = new StringReader(input))
            {
                // Runs lazily; lines split on \n, \r or \r\n without their terminators, and the
                // reader is disposed when enumeration ends or stops early.
                string line = sr.ReadLine();
                while (line != null)
                {
                    yield return line;
                    line = sr.ReadLine();
                }
            }
        }
    }
}
