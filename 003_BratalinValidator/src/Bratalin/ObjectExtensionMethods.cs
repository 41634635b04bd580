using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace Bratalin
{
	public static class ObjectExtensionMethods
	{
        /// <summary>
        /// Determines if an object is not of the given type constraint.
        /// </summary>
        [DebuggerStepThrough]
        public static bool Not<T>(this Object o)
        {
            return o is T == false;
        }

        /// <summary>
        /// Casts the object as a given type.
        /// 
        /// Assumes the object is castable to the type.
        /// Throws an exception if the object cannot be cast. no safety guard here.
        /// 
        /// However pretty succinct, if you are worried that the cast is wrong then
        /// this is not the method you should use.
        /// </summary>
        [DebuggerStepThrough]
        public static T As<T>(this Object o)
        {
            return (T)o;
        }

        public static object ReadPrivateField<T>(this T obj, string name)
        {
            return typeof(T).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField).GetValue(obj);
        }

        public static void SetPrivateField<T>(this T obj, string name, object val)
        {
            typeof(T).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField).SetValue(obj, val);
        }
    }
    public static class X
    {
        private static readonly Random _rnd = new Random();

        public class RetryOptions
        {
            public int RetryCount { get; set; }
            public bool ThrowOnFailure { get; set; }
            public bool ThrowFullException { get; set; }

            public RetryOptions(int retryCount = 4, bool throwOnFailure = true, bool throwFullException = false)
            {
                RetryCount = retryCount;
                ThrowOnFailure = throwOnFailure;
                ThrowFullException = throwFullException;
            }
        }

        public class PeriodicRetryOptions
        {
            public enum TimeModes
            {
                Static,
                Random,
                Increasing
            }

            public TimeModes TimeMode { get; }

            public TimeSpan StaticTimeSpan { get; set; } = TimeSpan.FromSeconds(1);
            public TimeSpan InitialIncreasing { get; set; } = TimeSpan.FromSeconds(1);
            public int IncreasingMultiplier { get; set; } = 1;
            public Range<TimeSpan> RandomTimeSpanRange { get; set; } = new Range<TimeSpan>(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(10));

            public PeriodicRetryOptions(TimeSpan staticTimeSpan)
            {
                TimeMode = TimeModes.Static;
                StaticTimeSpan = staticTimeSpan;
            }

            public PeriodicRetryOptions(TimeSpan randomMinimum, TimeSpan randomMaximum, RangeBoundOptions boundOptions = null)
            {
                TimeMode = TimeModes.Random;

                RandomTimeSpanRange = new Range<TimeSpan>(randomMinimum, randomMaximum);

                if (boundOptions != null)
                {
                    RandomTimeSpanRange.BoundOptions = boundOptions;
                }
            }
            public PeriodicRetryOptions(Range<TimeSpan> randomTimeSpanRange)
            {
                TimeMode = TimeModes.Random;
                RandomTimeSpanRange = randomTimeSpanRange;
            }

            public PeriodicRetryOptions(TimeSpan initialIncreasing, int increasingMultiplier)
            {
                TimeMode = TimeModes.Increasing;
                InitialIncreasing = initialIncreasing;
                IncreasingMultiplier = increasingMultiplier;
            }

            public PeriodicRetryOptions(TimeModes mode)
            {
                TimeMode = mode;
            }
        }

        public delegate void XAction();
        public static bool Try(XAction action)
        {
            Exception x;
            return Try(action, out x);
        }
        public static bool Try(XAction action, out Exception exception)
        {
            try
            {
                exception = null;
                action();
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        public static void Retry(XAction a, int count = 5, bool throwOnFail = true)
        {
            Retry(a, new RetryOptions(count - 1, throwOnFail));
        }

        public static void Retry(XAction a, RetryOptions retryOptions)
        {
            Retry(a, retryOptions, null);
        }

        public static void Retry(XAction a, PeriodicRetryOptions periodicRetryOptions)
        {
            Retry(a, null, periodicRetryOptions);
        }

        public static void Retry(XAction a, RetryOptions retryOptions, PeriodicRetryOptions periodicRetryOptions)
        {
            if (retryOptions == null)
            {
                retryOptions = new RetryOptions();
            }
            for (int i = -1; i < retryOptions.RetryCount; i++)
            {
                try
                {
                    a();
                    break;
                }
                catch (Exception ex)
                {
                    if (i == retryOptions.RetryCount - 1)
                    {
                        if (retryOptions.ThrowOnFailure)
                        {
                            if (!retryOptions.ThrowFullException)
                            {
                                while (ex.InnerException != null)
                                {
                                    ex = ex.InnerException;
                                }

                                throw ex;
                            }
                            throw;
                        }
                        break;
                    }
                }

                if (periodicRetryOptions == null)
                {
                    Thread.Sleep(((i + 1) * 1000));
                }
                else
                {
                    switch (periodicRetryOptions.TimeMode)
                    {
                        case PeriodicRetryOptions.TimeModes.Static:
                            {
                                Thread.Sleep((int)periodicRetryOptions.StaticTimeSpan.TotalMilliseconds);
                            }
                            break;
                        case PeriodicRetryOptions.TimeModes.Random:
                        default:
                            {
                                Thread.Sleep(SecurityUtilities.GenerateRandomCryptoInteger(
                                    (int)periodicRetryOptions.RandomTimeSpanRange.Minimum.TotalMilliseconds,
                                    (int)periodicRetryOptions.RandomTimeSpanRange.Maximum.TotalMilliseconds));
                            }
                            break;
                        case PeriodicRetryOptions.TimeModes.Increasing:
                            {
                                Thread.Sleep(((i + 1) * periodicRetryOptions.IncreasingMultiplier) * (int)periodicRetryOptions.InitialIncreasing.TotalMilliseconds);
                            }
                            break;
                    }
                }
            }
        }

        public static void IgnoranceIsBliss(XAction blissfulAction)
        {
            try
            {
                blissfulAction();
            }
            catch
            {
            }
        }

        public delegate TResult XFunc<out TResult>();

        // Same as Retry, except it is max time based
        public static bool WhileUntil(XFunc<bool> condition, TimeSpan length)
        {
            DateTime until = DateTime.Now.AddMilliseconds(length.TotalMilliseconds);
            DateTime now = DateTime.Now;

            while (now < until)
            {
                if (condition())
                {
                    return true;
                }

                now = DateTime.Now;
                Thread.Sleep(10);
            }

            return false;
        }

		#region Optimize

        public static bool Debug
        {
            get
            {
#if DEBUG
                return true;
#else
				return false;
#endif
            }
        }

		#endregion
	}
    public static class Range
    {
        private static readonly Random _rnd = new Random();

        public static TResult GetRandomValue<TResult>(TResult min, TResult max)
            where TResult : IComparable<TResult>
        {
            return GetRandomValue(new Range<TResult>(min, max));
        }

        public static TResult GetRandomValue<TResult>(Range<TResult> range)
            where TResult : IComparable<TResult>
        {
            if (!range.IsValid())
            {
                throw new Exception("Range is not valid.");
            }

            if (typeof(TResult) == typeof(int))
            {
                return (TResult)Convert.ChangeType(_rnd.Next(
                    (int)Convert.ChangeType(range.Minimum, typeof(int)),
                    (int)Convert.ChangeType(range.Maximum, typeof(int))), typeof(TResult));
            }
            else if (typeof(TResult) == typeof(double))
            {
                decimal min = (decimal)Convert.ChangeType(range.Minimum, typeof(decimal));
                decimal diff = (decimal)Convert.ChangeType(range.Maximum, typeof(decimal)) - min;
                return (TResult)Convert.ChangeType((decimal)_rnd.NextDouble() * diff + min, typeof(TResult));
            }
            else
            {
                throw new NotSupportedException("Randomizing the values from the underlying type " + typeof(TResult).Name + " is not supported.");
            }
        }
    }
    public partial class Range<T> where T : IComparable<T>
    {
        private const string InvalidToStringSuffix = "; INVALID";

        public T Minimum { get; set; }
        public T Maximum { get; set; }
        public RangeBoundOptions BoundOptions { get; set; } = new RangeBoundOptions();

        public Range(T minMax)
        {
            Minimum = minMax;
            Maximum = minMax;
        }

        public Range(T min, T max)
        {
            Minimum = min;
            Maximum = max;
        }

        public override string ToString()
        {
            return string.Format("[{0}{1}", Minimum, BoundOptions.MinimumBounds == RangeBoundOptions.Bounds.Exclusive ? "E" : "")
                + string.Format(" - {0}{1}", Maximum, BoundOptions.MaximumBounds == RangeBoundOptions.Bounds.Exclusive ? "E" : "")
                + (IsValid() ? "" : InvalidToStringSuffix) + "]";
        }

        public bool IsValid()
        {
            return Minimum.CompareTo(Maximum) <= 0 && (!Minimum.Equals(Maximum) || (BoundOptions.MinimumBounds != RangeBoundOptions.Bounds.Exclusive && BoundOptions.MaximumBounds != RangeBoundOptions.Bounds.Exclusive));
        }

        public bool IsInRange(Range<T> outerRange)
        {
            return IsValid() && outerRange.IsValid() && outerRange.Contains(Minimum) && outerRange.Contains(Maximum);
        }

        public bool ContainsRange(Range<T> innerRange)
        {
            return IsValid() && innerRange.IsValid() && Contains(innerRange.Minimum) && Contains(innerRange.Maximum);
        }

        public T GetRandomValue()
        {
            return GetRandomValue(this);
        }

        public static T GetRandomValue(T min, T max)
        {
            return GetRandomValue(new Range<T>(min, max));
        }

        public static T GetRandomValue(Range<T> range)
        {
            return Range.GetRandomValue(range);
        }
    }
    public class RangeBoundOptions
    {
        public Bounds MinimumBounds { get; set; }
        public Bounds MaximumBounds { get; set; }

        public RangeBoundOptions()
        {
            MinimumBounds = Bounds.Inclusive;
            MaximumBounds = Bounds.Inclusive;
        }

        public RangeBoundOptions(Bounds minimumBounds, Bounds maximumBounds)
        {
            MinimumBounds = minimumBounds;
            MaximumBounds = maximumBounds;
        }

        public enum Bounds
        {
            Inclusive,
            Exclusive
        }
    }
    class SecurityUtilities
    {
        // Provides a random double between 0 and 1 based on the cryptographic random strength provider.
        public static double GenerateRandomCryptoDouble()
        {
            byte[] rndBytes = new byte[8];
            System.Security.Cryptography.RNGCryptoServiceProvider rng =
                new System.Security.Cryptography.RNGCryptoServiceProvider();
            rng.GetBytes(rndBytes);
            rng.Dispose();

            return BitConverter.ToUInt64(rndBytes, 0) / 2048UL / (double)(1UL << 53);
        }

        // Provides a random integer between a min (inclusive) and a max (exclusive) based
        // on the cryptographic random strength provider.
        public static int GenerateRandomCryptoInteger(int min, int max)
        {
            System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
            uint scale = uint.MaxValue;
            while (scale == uint.MaxValue)
            {
                // Get four random bytes.

                byte[] rndBytes = new byte[4];
                rng.GetBytes(rndBytes);

                // Convert that into an uint.
                scale = BitConverter.ToUInt32(rndBytes, 0);
            }
            rng.Dispose();

            // Add min to the scaled difference between max and min.
            return (int)(min + (max - min) * (scale / (double)uint.MaxValue));
        }
    }
}
