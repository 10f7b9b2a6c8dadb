namespace MelneVel.DornevioFile
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// The difference between an old file (known only by its <see cref="NmdFileSignature"/>) and a
    /// new one: blocks to copy from the old file and the new bytes in between. Applied to the old
    /// file it gives the new file.
    /// </summary>
    public class NmdFileDelta
    {
        private const int HeaderSize = 16;
        private const int CopyEntrySize = 12;
        private const int DataEntrySize = 4;
        private const int MaxLiteralLength = 1024 * 1024;

        public int BlockSize { get; set; }

        /// <summary>The length of the old file the delta applies to.</summary>
        public long BaseFileSize { get; set; }

        /// <summary>The number of blocks in the old file's signature.</summary>
        public long BaseBlockCount { get; set; }

        /// <summary>The length of the file the delta produces.</summary>
        public long FileSize { get; set; }

        public List<NmdDeltaInstruction> Instructions { get; set; } = new List<NmdDeltaInstruction>();

        /// <summary>True when the new file equals the old one block for block.</summary>
        public bool IsIdentical =>
            FileSize == BaseFileSize &&
            (Instructions.Count == 0 && FileSize == 0 ||
             Instructions.Count == 1 && Instructions[0].IsCopy && Instructions[0].BlockIndex == 0 && Instructions[0].BlockCount == BaseBlockCount);

        /// <summary>
        /// The size of the delta in bytes as it is transferred; 0 when there is nothing to change.
        /// </summary>
        public long Size => IsIdentical ? 0 : HeaderSize + Instructions.Sum(i => i.IsCopy ? CopyEntrySize : DataEntrySize + (long)i.Data.Length);

        public static NmdFileDelta Create(NmdFileSignature signature, string newFilePath)
        {
            using (var stream = new FileStream(newFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return Create(signature, stream);
            }
        }

        /// <summary>
        /// Computes the delta that turns the file of <paramref name="signature"/> into <paramref name="newData"/>:
        /// a window of one block slides over the new data with a rolling weak sum; where the weak
        /// sum and then the strong hash match a block of the old file, that block is copied,
        /// otherwise the byte is sent.
        /// </summary>
        public static NmdFileDelta Create(NmdFileSignature signature, Stream newData)
        {
            int bs = signature.BlockSize;
            int blockCount = signature.WeakSums.Count;
            var delta = new NmdFileDelta { BlockSize = bs, BaseFileSize = signature.FileSize, BaseBlockCount = blockCount };

            var lookup = new Dictionary<uint, List<int>>();
            for (int i = 0; i < blockCount; i++)
            {
                if (!lookup.TryGetValue(signature.WeakSums[i], out var list))
                    lookup[signature.WeakSums[i]] = list = new List<int>();
                list.Add(i);
            }
            int lastLength = blockCount == 0 ? 0 : (int)(signature.FileSize - (long)(blockCount - 1) * bs);

            byte[] buf = new byte[Math.Max(bs * 8, 64 * 1024)];
            int pos = 0, end = 0;
            bool eof = false;
            var literal = new MemoryStream();
            long expectedNext = 0;

            bool Ensure(int need)
            {
                if (end - pos >= need)
                    return true;
                if (eof)
                    return false;
                Buffer.BlockCopy(buf, pos, buf, 0, end - pos);
                end -= pos;
                pos = 0;
                while (end < buf.Length && end - pos < need)
                {
                    int read = newData.Read(buf, end, buf.Length - end);
                    if (read <= 0)
                    {
                        eof = true;
                        break;
                    }
                    end += read;
                }
                return end - pos >= need;
            }

            void FlushLiteral()
            {
                if (literal.Length == 0)
                    return;
                delta.Instructions.Add(new NmdDeltaInstruction { Data = literal.ToArray() });
                delta.FileSize += literal.Length;
                literal.SetLength(0);
            }

            void AddCopy(int index, int length)
            {
                FlushLiteral();
                var last = delta.Instructions.LastOrDefault();
                if (last != null && last.IsCopy && last.BlockIndex + last.BlockCount == index)
                    last.BlockCount++;
                else
                    delta.Instructions.Add(new NmdDeltaInstruction { BlockIndex = index, BlockCount = 1 });
                delta.FileSize += length;
                expectedNext = index + 1;
            }

            int FindBlock(uint weak, int offset, int length)
            {
                if (!lookup.TryGetValue(weak, out var candidates))
                    return -1;
                byte[] strong = null;
                int found = -1;
                foreach (int index in candidates)
                {
                    int blockLength = index == blockCount - 1 ? lastLength : bs;
                    if (blockLength != length)
                        continue;
                    if (strong == null)
                        strong = NmdBlockChecksum.Strong(buf, offset, length);
                    if (!strong.SequenceEqual(signature.StrongSums[index]))
                        continue;
                    if (index == expectedNext)
                        return index;
                    if (found < 0)
                        found = index;
                }
                return found;
            }

            bool haveWeak = false;
            uint weakSum = 0;
            while (true)
            {
                if (Ensure(bs))
                {
                    if (!haveWeak)
                    {
                        weakSum = NmdBlockChecksum.Weak(buf, pos, bs);
                        haveWeak = true;
                    }
                    int match = FindBlock(weakSum, pos, bs);
                    if (match >= 0)
                    {
                        AddCopy(match, bs);
                        pos += bs;
                        haveWeak = false;
                        continue;
                    }
                    literal.WriteByte(buf[pos]);
                    if (Ensure(bs + 1))
                        weakSum = NmdBlockChecksum.Roll(weakSum, bs, buf[pos], buf[pos + bs]);
                    else
                        haveWeak = false;
                    pos++;
                    if (literal.Length >= MaxLiteralLength)
                        FlushLiteral();
                }
                else
                {
                    // Less than a block is left: it can only match the old file's short last block.
                    int rest = end - pos;
                    if (rest > 0)
                    {
                        int match = rest == lastLength ? FindBlock(NmdBlockChecksum.Weak(buf, pos, rest), pos, rest) : -1;
                        if (match >= 0)
                            AddCopy(match, rest);
                        else
                            literal.Write(buf, pos, rest);
                        pos = end;
                    }
                    break;
                }
            }
            FlushLiteral();
            return delta;
        }

        /// <summary>
        /// Writes the new file to <paramref name="output"/>, reading copied blocks from the old
        /// file <paramref name="baseData"/> (which must be seekable).
        /// </summary>
        public void Apply(Stream baseData, Stream output)
        {
            byte[] buffer = new byte[64 * 1024];
            foreach (var instruction in Instructions)
            {
                if (!instruction.IsCopy)
                {
                    output.Write(instruction.Data, 0, instruction.Data.Length);
                    continue;
                }
                long offset = instruction.BlockIndex * BlockSize;
                long length = Math.Min((long)instruction.BlockCount * BlockSize, BaseFileSize - offset);
                baseData.Seek(offset, SeekOrigin.Begin);
                while (length > 0)
                {
                    int read = baseData.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
                    if (read <= 0)
                        throw new InvalidDataException("The old file is shorter than the delta expects");
                    output.Write(buffer, 0, read);
                    length -= read;
                }
            }
        }

        /// <summary>
        /// Applies the delta to the old file at <paramref name="basePath"/> and writes the result to
        /// <paramref name="targetPath"/>, which may be the old file itself: the result is written
        /// beside it first and then moved in place.
        /// </summary>
        public void Apply(string basePath, string targetPath)
        {
            string tempPath = targetPath + ".nmdtmp";
            using (var baseStream = new FileStream(basePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var output = new FileStream(tempPath, FileMode.Create, FileAccess.Write))
            {
                Apply(baseStream, output);
            }
            if (File.Exists(targetPath))
                File.Delete(targetPath);
            File.Move(tempPath, targetPath);
        }
    }
}
