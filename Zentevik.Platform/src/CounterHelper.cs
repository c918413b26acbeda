/*
 * Increments counters that wrap back to zero at the type's maximum, instead of overflowing to the
 * signed minimum. For example, a short at 32767 becomes 0 rather than -32768, and a byte at 255
 * becomes 0. Values below the maximum, negative ones included, are simply incremented.
 */
namespace Zentevik.Platform
{
    using System.Diagnostics.CodeAnalysis;

    public static class CounterHelper
    {
        public static byte Increment(byte arg)
        {
            if (arg != byte.MaxValue)
            {
                return ++arg;
            }
            else
            {
                return 0;
            }
        }

        public static short Increment(short arg)
        {
            if (arg != short.MaxValue)
            {
                return ++arg;
            }
            else
            {
                return 0;
            }
        }

        public static ushort Increment(ushort arg, ushort seed = 0)
        {
            if (arg != ushort.MaxValue)
            {
                return ++arg;
            }
            else
            {
                // The ushort overload restarts at seed rather than at 0, so 65535 with seed 1
                // gives 1.
                return seed;
            }
        }

        public static int Increment(int arg)
        {
            if (arg != int.MaxValue)
            {
                return ++arg;
            }
            else
            {
                return 0;
            }
        }

        public static uint Increment(uint arg)
        {
            if (arg != uint.MaxValue)
            {
                return ++arg;
            }
            else
            {
                return 0;
            }
        }
    }
}
