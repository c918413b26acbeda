/*
 * Bit-level and byte-order helpers for integer types, enum flag helpers that work on boxed values,
 * byte-size formatting, and conversions between byte arrays and hex or text. The TurnBitOn,
 * TurnBitOff and IsBitOn overloads share one rule: a position outside the type's width leaves the
 * value unchanged, or gives false. The day-of-week conversions build on TurnBitOn and IsBitOn,
 * storing each day in the bit whose index equals its DayOfWeek number.
 */
namespace Zentevik.Platform
{
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// mehtods for converting several data types
    /// for detailed information see http://msdn.microsoft.com/en-us/library/bb531487.aspx
    /// </summary>
    public static class ConversionHelper
    {
        /// <summary>
        /// 1024 to the third power; declared as long because the name suggests a gigabyte-scale
        /// value.
        /// </summary>
        public const long BytesPerGiga = 1073741824;

        public const int BytesPerMega = 1048576;

        public const int BytesPerKilo = 1024;

        public const int BitsPerByte = 8;

        public const int BitsPerShort = 16;

        public const int BitsPerInt = 32;

        public const int BitsPerLong = 64;

        public const int KilobytesPerMega = 1024;

        /// <summary>
        /// 1024 * 1024 kilobytes make one gigabyte.
        /// </summary>
        public const int KilobytesPerGiga = 1048576;

        public static short TurnBitOn(short value, int position)
        {
            if (position < 0 || position > 15)
            {
                return value;
            }

            // Returning early when the bit is already set is what makes the addition below behave
            // like a bitwise OR; adding an already set bit would carry into higher bits instead.
            if (IsBitOn(value, position))
            {
                return value;
            }

            short bitValue = (short)(1 << position);

            // Position 15 gives 1 << 15 = 32768, which is -32768 as a short, but the sum is still
            // correct modulo 2^16: value 5 with position 15 gives -32763, which is 0x8005.
            return (short)(value + bitValue);
        }

        public static int TurnBitOn(int value, int position)
        {
            if (position < 0 || position > 31)
            {
                return value;
            }

            if (IsBitOn(value, position))
            {
                return value;
            }

            int bitValue = 1 << position;

            // The bit is known to be clear here, so adding it equals OR: value 5 (0101) with
            // position 1 gives 5 + 2 = 7 (0111).
            return value + bitValue;
        }

        public static long TurnBitOn(long value, int position)
        {
            if (position < 0 || position > 63)
            {
                return value;
            }

            if (IsBitOn(value, position))
            {
                return value;
            }

            // The 1L literal keeps the shift 64-bit; a plain 1 would be an int shift, which uses
            // only the low 5 bits of the count.
            long bitValue = 1L << position;

            return value + bitValue;
        }

        public static byte TurnBitOn(byte value, int position)
        {
            if (position < 0 || position > 7)
            {
                return value;
            }

            if (IsBitOn(value, position))
            {
                return value;
            }

            byte bitValue = (byte)(1 << position);

            return (byte)(value + bitValue);
        }

        public static ushort TurnBitOn(ushort value, int position)
        {
            if (position < 0 || position > 15)
            {
                return value;
            }

            if (IsBitOn(value, position))
            {
                return value;
            }

            ushort bitValue = (ushort)(1 << position);

            return (ushort)(value + bitValue);
        }

        public static uint TurnBitOn(uint value, int position)
        {
            if (position < 0 || position > 31)
            {
                return value;
            }

            if (IsBitOn(value, position))
            {
                return value;
            }

            uint bitValue = 1u << position;

            return value + bitValue;
        }

        public static byte TurnBitOff(byte value, int position)
        {
            if (position < 0 || position > 7)
            {
                return value;
            }

            // The subtraction below only clears the bit if the bit is set, so a clear bit is
            // returned unchanged here first.
            if (IsBitOn(value, position) == false)
            {
                return value;
            }

            // Subtracting a set bit clears exactly that bit: value 7 (0111) with position 1 gives
            // 7 - 2 = 5 (0101); the AND with value then returns the same 5.
            byte bitValue = (byte)(value - (1 << position));

            return (byte)(value & bitValue);
        }

        public static short TurnBitOff(short value, int position)
        {
            if (position < 0 || position > 15)
            {
                return value;
            }

            if (IsBitOn(value, position) == false)
            {
                return value;
            }

            short bitValue = (short)(value - (1 << position));

            return (short)(value & bitValue);
        }

        public static int TurnBitOff(int value, int position)
        {
            if (position < 0 || position > 31)
            {
                return value;
            }

            if (IsBitOn(value, position) == false)
            {
                return value;
            }

            // Example with value 7 and position 2: 7 - 4 = 3, and 7 & 3 = 3.
            int bitValue = value - (1 << position);

            return value & bitValue;
        }

        public static long TurnBitOff(long value, int position)
        {
            if (position < 0 || position > 63)
            {
                return value;
            }

            if (IsBitOn(value, position) == false)
            {
                return value;
            }

            long bitValue = value - (1L << position);

            return value & bitValue;
        }

        public static bool IsBitOn(short value, int position)
        {
            if (position < 0 || position > 15)
            {
                return false;
            }

            // Widening to int sign-extends negative shorts, but positions are limited to 0 through
            // 15, so only the original 16 bits are ever tested.
            return IsBitOn((int)value, position);
        }

        public static bool IsBitOn(int value, int position)
        {
            if (position < 0 || position > 31)
            {
                return false;
            }

            // At position 31 this is int.MinValue, and the equality test still works for negative
            // values because only that bit is masked.
            int bitValue = 1 << position;

            return (value & bitValue) == bitValue;
        }

        public static bool IsBitOn(long value, int position)
        {
            if (position < 0 || position > 63)
            {
                return false;
            }

            long bitValue = 1L << position;

            return (value & bitValue) == bitValue;
        }

        public static bool IsBitOn(byte value, int position)
        {
            if (position < 0 || position > 7)
            {
                return false;
            }

            byte bitValue = (byte)(1 << position);

            return (value & bitValue) == bitValue;
        }
        public static bool IsBitOn(ushort value, int position)
        {
            if (position < 0 || position > 15)
            {
                return false;
            }

            ushort bitValue = (ushort)(1 << position);

            return (value & bitValue) == bitValue;
        }
        public static bool IsBitOn(uint value, int position)
        {
            if (position < 0 || position > 31)
            {
                return false;
            }

            // The cast makes the shift unsigned, so position 31 yields 0x80000000 rather than a
            // negative int.
            uint bitValue = (uint)1 << position;

            return (value & bitValue) == bitValue;
        }
        public static bool IsFlagOn(object value, object enumValue)
        {
            // Unboxing to int works only for boxed int values or enums whose underlying type is
            // int; any other boxed type throws InvalidCastException.
            int valueInt = (int)value;
            int enumValueInt = (int)enumValue;

            // All bits of enumValue must be set, so a zero flag value always reports true.
            return (valueInt & enumValueInt) == enumValueInt;
        }

        public static bool IsFlagOff(object value, object enumValue)
        {
            return IsFlagOn(value, enumValue) == false;
        }

        public static object SetFlag(object value, object enumValue)
        {
            int valueInt = (int)value;
            int enumValueInt = (int)enumValue;

            // The result is a boxed int, not the enum type, so callers must cast it back.
            return valueInt | enumValueInt;
        }

        public static object ClearFlag(object value, object enumValue)
        {
            int valueInt = (int)value;
            int enumValueInt = (int)enumValue;

            // Clears only the bits set in enumValue: 0b0111 with flag 0b0010 gives 0b0101.
            return valueInt & ~enumValueInt;
        }

        public static int GetLowWord(int value)
        {
            // For a negative value the result is still the low 16 bits as a non-negative int: -1
            // gives 65535.
            return value & 0xffff;
        }

        public static uint GetMostSignicantDoubleWord(UInt64 value)
        {
            // Takes the upper 32 bits; ConvertToUlong reverses this together with
            // GetLeastSignificantDoubleWord.
            return (uint)((value & 0xffffffff00000000) >> BitsPerInt);
        }

        public static uint GetLeastSignificantDoubleWord(UInt64 value)
        {
            return (uint)(value & 0xffffffff);
        }

        public static short GetLowByte(short value)
        {
            return (short)(value & 0xff);
        }

        #region Formatting methods

        /// <summary>
        /// Scales a byte count to the largest 1024-based unit that keeps the number at least 1, and
        /// formats it with one decimal using the current culture's separators.
        /// </summary>
        public static string FormatPrettyByte(long value)
        {
            string[] sizes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

            if (value < 0)
            {
                // Negative sizes are formatted as their magnitude with a leading minus sign.
                return "-" + FormatPrettyByte(-value);
            }

            if (value == 0)
            {
                return string.Format("{0:n1} bytes", 0m);
            }

            // The integer part of log base 1024 picks the unit index: 1536 gives a log of about
            // 1.06, so the index is 1 (KB).
            int i = (int)System.Math.Log(value, 1024);

            // Dividing by 1024^i via a shift of i * 10 bits: 1536 / 1024 = 1.5, which formats as
            // "1.5 KB".
            decimal value1 = (decimal)value / (1L << (i * 10));

            return string.Format("{0:n1} {1}", value1, sizes[i]);
        }

        public static ushort SwapByteOrder(ushort value)
        {
            // 0x1234 becomes 0x3400 here, and the next line adds 0x12, giving 0x3412.
            ushort swapped = (ushort)((0x00FF & value) << 8);
            swapped += (ushort)((0xFF00 & value) >> 8);

            return swapped;
        }

        /// <summary>
        /// Swap the bytes in this array of bytes.
        /// </summary>
        /// <param name="byteArray">The array of bytes to swap in place</param>
        public static void SwapBytes(byte[] byteArray)
        {
            // Only whole byte pairs can be swapped, so an odd length throws; an empty array passes
            // this check and is left unchanged.
            if (byteArray.Length % 2 != 0)
            {
                throw new ArgumentException(
                    StringHelper.Format("SwapBytes: byteArray must be even sized. Is:{0}", byteArray.Length));
            }

            if (byteArray.Length > 1)
            {
                // Swaps each adjacent pair in place: [01 02 03 04] becomes [02 01 04 03].
                for (int index = 0; index < byteArray.Length; index += 2)
                {
                    var lobyte = byteArray[index];
                    byteArray[index] = byteArray[index + 1];
                    byteArray[index + 1] = lobyte;
                }
            }
        }

        /// <summary>
        /// Convert uint value from big endian to little endian or vice versa.
        /// x86 systems expect numbers in little endian while most network protocols in big.
        /// (The name swap is misleading here,
        /// since it implies a conversion between big to little.
        /// But it's actually not.)
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <returns>The converted value</returns>
        public static uint Swap(uint value)
        {
            // Each byte is moved to the mirror position, so 0x11223344 becomes 0x44332211.
            uint result = (value & 0x000000FF) << 24;
            result += (value & 0x0000FF00) << 8;
            result += (value & 0x00FF0000) >> 8;
            result += (value & 0xFF000000) >> 24;

            return result;
        }

        /// <summary>
        /// Swap the two 16-bit words of a uint value.
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <returns>The converted value</returns>
        public static uint SwapWordOrder(uint value)
        {
            // Exchanges the two 16-bit halves: 0x11223344 becomes 0x33441122.
            uint result = (value & 0xFFFF0000) >> BitsPerShort;
            result += (value & 0x0000FFFF) << BitsPerShort;

            return result;
        }

        /// <summary>
        /// Reverse the order of the four 16-bit words of an 8 byte value.
        /// </summary>
        /// <param name="value">value to be swapped in ulong.</param>
        /// <returns>Returns the value that is swapped.</returns>
        public static ulong SwapWordOrder(ulong value)
        {
            // The first step swaps the 32-bit halves: 0x1111222233334444 becomes
            // 0x3333444411112222.
            ulong result = (value & 0x00000000FFFFFFFFL) << BitsPerInt
                          | (value & 0xFFFFFFFF00000000L) >> BitsPerInt;

            // The second step swaps the 16-bit words within each half, giving 0x4444333322221111.
            result = (result & 0x0000FFFF0000FFFFL) << BitsPerShort
                     | (result & 0xFFFF0000FFFF0000L) >> BitsPerShort;

            return result;
        }

        public static ulong ConvertToUlong(uint mostSignificantWord, uint leastSignificantWord)
        {
            // The least significant value is widened to ulong and ORed into the low 32 bits, below
            // the shifted most significant value.
            return ((ulong)mostSignificantWord << BitsPerInt) | leastSignificantWord;
        }

        public static byte ToByte(DayOfWeekList days)
        {
            // DayOfWeek numbers run from Sunday = 0 to Saturday = 6, so each day sets the bit of
            // the same index: Monday and Friday give bits 1 and 5, which is 0x22 (34). Bit 7 is
            // never set.
            byte value = 0;

            if (days.Contains(DayOfWeek.Sunday))
            {
                value = ConversionHelper.TurnBitOn(value, (int)DayOfWeek.Sunday);
            }

            if (days.Contains(DayOfWeek.Monday))
            {
                value = ConversionHelper.TurnBitOn(value, (int)DayOfWeek.Monday);
            }

            if (days.Contains(DayOfWeek.Tuesday))
            {
                value = ConversionHelper.TurnBitOn(value, (int)DayOfWeek.Tuesday);
            }

            if (days.Contains(DayOfWeek.Wednesday))
            {
                value = ConversionHelper.TurnBitOn(value, (int)DayOfWeek.Wednesday);
            }

            if (days.Contains(DayOfWeek.Thursday))
            {
                value = ConversionHelper.TurnBitOn(value, (int)DayOfWeek.Thursday);
            }

            if (days.Contains(DayOfWeek.Friday))
            {
                value = ConversionHelper.TurnBitOn(value, (int)DayOfWeek.Friday);
            }

            if (days.Contains(DayOfWeek.Saturday))
            {
                value = ConversionHelper.TurnBitOn(value, (int)DayOfWeek.Saturday);
            }

            return value;
        }

        public static DayOfWeekList ToDayOfWeekList(byte dayofWeekEnum)
        {
            // Inverse of ToByte. Days are added in Sunday-to-Saturday order whatever the input,
            // and bit 7 is ignored.
            DayOfWeekList days = new DayOfWeekList();

            if (IsBitOn(dayofWeekEnum, (int)DayOfWeek.Sunday))
            {
                days.Add(DayOfWeek.Sunday);
            }

            if (IsBitOn(dayofWeekEnum, (int)DayOfWeek.Monday))
            {
                days.Add(DayOfWeek.Monday);
            }

            if (IsBitOn(dayofWeekEnum, (int)DayOfWeek.Tuesday))
            {
                days.Add(DayOfWeek.Tuesday);
            }

            if (IsBitOn(dayofWeekEnum, (int)DayOfWeek.Wednesday))
            {
                days.Add(DayOfWeek.Wednesday);
            }

            if (IsBitOn(dayofWeekEnum, (int)DayOfWeek.Thursday))
            {
                days.Add(DayOfWeek.Thursday);
            }

            if (IsBitOn(dayofWeekEnum, (int)DayOfWeek.Friday))
            {
                days.Add(DayOfWeek.Friday);
            }

            if (IsBitOn(dayofWeekEnum, (int)DayOfWeek.Saturday))
            {
                days.Add(DayOfWeek.Saturday);
            }

            return days;
        }

        /// <summary>
        /// converts a byte array to a string
        /// </summary>
        /// <param name="byteArray">the byte array</param>
        /// <param name="includeSeparators">include the dash separators</param>
        /// <returns>the string</returns>
        public static string ToHexString(byte[] byteArray, bool includeSeparators = true)
        {
            // BitConverter gives uppercase pairs joined by dashes, for example "0A-1B"; without
            // separators the result is "0A1B".
            string str = BitConverter.ToString(byteArray);
            if (includeSeparators)
            {
                return str;
            }
            else
            {
                return str.Replace("-", string.Empty);
            }
        }

        public static byte[] ToByteArray(string hexString, bool swapCharsPerByte)
        {
            const int hexRadix = 16;

            // Dashes and spaces are removed so that both ToHexString forms and space-separated
            // input parse the same way.
            string localHexString = hexString.Replace("-", string.Empty);
            localHexString = localHexString.Replace(" ", string.Empty);

            // Integer division drops a trailing odd character.
            int numberChars = localHexString.Length / 2;
            byte[] bytes = new byte[numberChars];

            for (int i = 0; i < numberChars; i++)
            {
                string hexValue = localHexString.Substring(i * 2, 2);
                if (swapCharsPerByte)
                {
                    // Swapping the two characters reads "1A" as "A1", which gives 0xA1.
                    hexValue = StringHelper.Format("{0}{1}", hexValue.Substring(1, 1), hexValue.Substring(0, 1));
                }

                // Convert.ToByte throws FormatException for any non-hex character.
                bytes[i] = Convert.ToByte(hexValue, hexRadix);
            }

            return bytes;
        }

        public static string ToAscii(string unicodeString)
        {
            ASCIIEncoding ascii = new ASCIIEncoding();
            // ASCIIEncoding replaces each character outside ASCII with '?', so the round trip
            // replaces those characters with question marks.
            byte[] asciiBytes = ascii.GetBytes(unicodeString);
            string asciiString = ascii.GetString(asciiBytes);

            return asciiString;
        }

        public static T ChangeType<T>(object value)
        {
            // Convert.ChangeType throws InvalidCastException when value does not implement
            // IConvertible.
            return (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Convert string as presented to users.
        /// </summary>
        /// <param name="byteArray">String to format</param>
        /// <returns></returns>
        public static string ToPrintableString(byte[] byteArray)
        {
            string outString = string.Empty;

            if (byteArray == null)
            {
                return outString;
            }

            bool stringDecoded = false;
            // The second constructor argument makes decoding throw on invalid UTF-8 instead of
            // inserting replacement characters, which is what lets the catch below detect
            // undecodable input.
            UTF8Encoding encoder = new UTF8Encoding(false, true); // throw exceptions on weird chars
            try
            {
                outString = encoder.GetString(byteArray);
                stringDecoded = true;
            }
            catch (Exception)
            {
                // nothing to do, we haven't decoded the string
            }

            if (!stringDecoded)
            {
                // don't understand the encoding for display, create default presentation from the hex values.
                for (int i = 0; i < byteArray.Length; i++)
                {
                    // Bytes that are not valid UTF-8 are shown as lowercase hex with no
                    // separators: [0xC3, 0x28] gives "c328".
                    outString = StringHelper.Format("{0}{1:x2}", outString, byteArray[i]);
                }
            }

            return outString;
        }
        #endregion
    }
}
