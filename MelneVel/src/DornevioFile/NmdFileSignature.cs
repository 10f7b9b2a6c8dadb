namespace MelneVel.DornevioFile
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The signature of a file: for each block of <see cref="BlockSize"/> bytes its weak and strong
    /// checksums. The side that holds the other version computes an <see cref="NmdFileDelta"/>
    /// against it.
    /// </summary>
    public class NmdFileSignature
    {
        public const int DefaultBlockSize = 2048;
        private const int HeaderSize = 16;
        private const int BlockEntrySize = 4 + 16;

        public int BlockSize { get; set; }

        /// <summary>The length of the signed file.</summary>
        public long FileSize { get; set; }

        public List<uint> WeakSums { get; set; } = new List<uint>();

        public List<byte[]> StrongSums { get; set; } = new List<byte[]>();

        /// <summary>The size of the signature in bytes, as it is transferred.</summary>
        public long Size => HeaderSize + (long)WeakSums.Count * BlockEntrySize;

        /// <summary>
        /// Picks the block size for a file: <see cref="DefaultBlockSize"/>, grown for big files so
        /// that a signature stays under about 16384 blocks.
        /// </summary>
        public static int BlockSizeFor(long fileSize)
        {
            long size = DefaultBlockSize;
            while (fileSize / size > 16384 && size < 1024 * 1024)
                size *= 2;
            return (int)size;
        }

        public static NmdFileSignature Create(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return Create(stream, BlockSizeFor(stream.Length));
            }
        }

        public static NmdFileSignature Create(Stream data, int blockSize)
        {
            if (blockSize <= 0)
                throw new ArgumentOutOfRangeException(nameof(blockSize));
            var signature = new NmdFileSignature { BlockSize = blockSize };
            byte[] block = new byte[blockSize];
            int read;
            while ((read = ReadFull(data, block, 0, blockSize)) > 0)
            {
                signature.WeakSums.Add(NmdBlockChecksum.Weak(block, 0, read));
                signature.StrongSums.Add(NmdBlockChecksum.Strong(block, 0, read));
                signature.FileSize += read;
            }
            return signature;
        }

        internal static int ReadFull(Stream data, byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = data.Read(buffer, offset + total, count - total);
                if (read <= 0)
                    break;
                total += read;
            }
            return total;
        }
    }
}
