/*
 * Holds the delta-transfer thresholds and answers three questions: whether a file qualifies before
 * any delta exists (sizes and extension), whether a finished delta is small enough relative to the
 * file, and whether a signature or delta exceeds TransitionChunkSize.
 */
namespace MelneVel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MelneVel.DornevioFile;

    /// <summary>
    /// The delta-transfer rules: a file goes as a delta when rsync is enabled, both sizes reach
    /// <see cref="MinFileSize"/>, its extension is included (an empty list includes all) and the
    /// delta stays within <see cref="MaxDeltaChangePercentage"/> of the file size.
    /// </summary>
    public class RSyncConfiguration : IRSyncConfiguration
    {
        public List<string> FileExtensionInclusions { get; set; } = new List<string>();

        /// <summary>
        /// RSyncConfigurations creates configurations with this set to true for keys that were
        /// never set.
        /// </summary>
        public bool IsDefault { get; }

        public bool IsRsyncEnabled { get; set; } = true;

        public double MaxDeltaChangePercentage { get; set; } = 50;

        public long MinFileSize { get; set; } = 64 * 1024;

        public int TransitionChunkSize { get; set; } = 4 * 1024 * 1024;

        public RSyncConfiguration() : this(false) { }

        public RSyncConfiguration(bool isDefault)
        {
            IsDefault = isDefault;
        }

        public bool NeedsChunking(NmdFileDelta delta)
        {
            return delta != null && delta.Size > TransitionChunkSize;
        }

        public bool NeedsChunking(NmdFileSignature signature)
        {
            return signature != null && signature.Size > TransitionChunkSize;
        }

        public bool RequiresRsync(long fileSize, NmdFileDelta delta)
        {
            if (!IsRsyncEnabled || delta == null || fileSize <= 0)
                return false;
            // For example, a 1,000,000-byte file with a 300,000-byte delta gives a ratio of 30,
            // within the default 50; an identical file's delta has Size 0 and always passes.
            return delta.Size * 100.0 / fileSize <= MaxDeltaChangePercentage;
        }

        public bool RequiresRsync(NmdFile file, long oldFileSize)
        {
            return file != null && RequiresRsync(file.Path, file.Size, oldFileSize);
        }

        public bool RequiresRsync(string filePath, long fileSize, long newFileSize)
        {
            if (!IsRsyncEnabled || fileSize < MinFileSize || newFileSize < MinFileSize)
                return false;
            if (FileExtensionInclusions == null || FileExtensionInclusions.Count == 0)
                return true;
            // Dots are trimmed on both sides, so "txt" and ".txt" entries match alike; a file
            // without an extension compares as "".
            string extension = System.IO.Path.GetExtension(filePath ?? "").TrimStart('.');
            return FileExtensionInclusions.Any(e => string.Equals(e.TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase));
        }
    }
}
