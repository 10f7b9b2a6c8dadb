/*
 * Turns a byte array into a string: decoded text in the default encoding, uppercase hex digits
 * either run together or as comma-separated 0x-prefixed bytes, or Base64.
 */
namespace MelneVel.Extensions.Byte
{
    using System;
    using System.Linq;

    public static class ByteExtensions
    {
        public static string ToTextString(this Byte[] bytes)
        {
            return System.Text.Encoding.Default.GetString(bytes);
        }

        public static string ToBitString(this Byte[] bytes)
        {
            // BitConverter writes {0x0A, 0xFF} as "0A-FF", and dropping the dashes gives "0AFF".
            return BitConverter.ToString(bytes).Replace("-", String.Empty);
        }

        public static string ToSeparatedBitString(this Byte[] bytes)
        {
            // Gives {0x0A, 0xFF} as "0x0A,0xFF", and an empty array gives an empty string.
            var byteStrings = BitConverter.ToString(bytes).Split(new[] {'-'}, StringSplitOptions.RemoveEmptyEntries)
                                          .Select(s => "0x" + s);
            return String.Join(",", byteStrings);
        }

        public static string ToBase64String(this Byte[] bytes)
        {
            // Gives {0x0A, 0xFF} as "Cv8=".
            return Convert.ToBase64String(bytes);
        }
    }
}
