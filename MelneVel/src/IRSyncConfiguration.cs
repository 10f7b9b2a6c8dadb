/*
 * Describes rsync settings, such as size and change-percentage limits, file extension inclusions
 * and a chunk size, together with checks that decide from file sizes, a file or a delta whether
 * rsync is required, and whether a delta or signature needs chunking.
 */
namespace MelneVel
{
    using System.Collections.Generic;

    public interface IRSyncConfiguration
    {
        List<string> FileExtensionInclusions { get; set; }

        bool IsDefault { get; }

        bool IsRsyncEnabled { get; set; }

        double MaxDeltaChangePercentage { get; set; }

        long MinFileSize { get; set; }

        int TransitionChunkSize { get; set; }

        bool NeedsChunking(DornevioFile.NmdFileDelta delta);

        bool NeedsChunking(DornevioFile.NmdFileSignature signature);

        bool RequiresRsync(long fileSize, DornevioFile.NmdFileDelta delta);

        bool RequiresRsync(DornevioFile.NmdFile file, long oldFileSize);

        bool RequiresRsync(string filePath, long fileSize, long newFileSize);
    }
}
