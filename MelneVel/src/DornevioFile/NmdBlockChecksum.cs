namespace MelneVel.DornevioFile
{
    using System.Security.Cryptography;

    /// <summary>
    /// The checksums of one block: the rolling weak sum (rsync style, two 16-bit sums) and the
    /// strong MD5 hash that confirms a weak match.
    /// </summary>
    public static class NmdBlockChecksum
    {
        public static uint Weak(byte[] data, int offset, int count)
        {
            uint a = 0, b = 0;
            for (int i = 0; i < count; i++)
            {
                a += data[offset + i];
                b += (uint)(count - i) * data[offset + i];
            }
            return (a & 0xffff) | (b << 16);
        }

        /// <summary>
        /// Moves the weak sum of a window of <paramref name="count"/> bytes one byte on: <paramref name="outByte"/>
        /// leaves at the front, <paramref name="inByte"/> enters at the end.
        /// </summary>
        public static uint Roll(uint weak, int count, byte outByte, byte inByte)
        {
            uint a = weak & 0xffff;
            uint b = weak >> 16;
            a = (a - outByte + inByte) & 0xffff;
            b = (b - (uint)count * outByte + a) & 0xffff;
            return a | (b << 16);
        }

        public static byte[] Strong(byte[] data, int offset, int count)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(data, offset, count);
            }
        }
    }
}
