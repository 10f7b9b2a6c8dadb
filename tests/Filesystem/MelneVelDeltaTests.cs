/*
 * Checks the MelneVel signature, delta and patch cycle on two temp files. A signature is taken
 * from the old file and a delta of the new file is built against it. Applying that delta over the
 * old file must reproduce the new bytes exactly, while the delta stays small.
 */
using System;
using System.IO;
using System.Linq;
using MelneVel;
using MelneVel.DornevioFile;
using Xunit;

namespace SoldeLor.Tests.Filesystem
{
    public class MelneVelDeltaTests
    {
        [Fact]
        public void SignatureDeltaAndPatchTurnOldFileIntoNewFile()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nmd-" + Guid.NewGuid())).FullName;
            try
            {
                // The fixed seed makes the old data identical on every run.
                var random = new Random(7);
                byte[] oldData = new byte[300 * 1024];
                random.NextBytes(oldData);
                // new = old with bytes inserted near the start, a middle part changed and the tail cut
                byte[] inserted = Enumerable.Range(0, 777).Select(i => (byte)i).ToArray();
                // Builds 5000 old bytes, 777 inserted bytes and the next 100000 old bytes, for
                // 105777 bytes so far.
                byte[] newData = oldData.Take(5000).Concat(inserted).Concat(oldData.Skip(5000).Take(100000)).ToArray();
                // Flips 1000 bytes inside the copied middle part, so those blocks no longer match
                // the old file.
                for (int i = 50000; i < 51000; i++) newData[i] ^= 0x5a;
                // Appends 90001 bytes from offset 200000 and skips the old range in between, for
                // 195778 bytes in all.
                newData = newData.Concat(oldData.Skip(200000).Take(90001)).ToArray();
                string oldPath = Path.Combine(dir, "old.bin"), newPath = Path.Combine(dir, "new.bin");
                File.WriteAllBytes(oldPath, oldData);
                File.WriteAllBytes(newPath, newData);

                var signature = NmdFileSignature.Create(oldPath);
                var delta = NmdFileDelta.Create(signature, newPath);
                // The old path is both source and target, so the patch has to rewrite the file it
                // reads from.
                delta.Apply(oldPath, oldPath);

                Assert.Equal(newData, File.ReadAllBytes(oldPath));
                // only the inserted and changed bytes travel, not the whole file
                Assert.True(delta.Size < 10 * 1024, "delta size " + delta.Size);
                // The File configuration judges a delta this size worth an rsync transfer for a
                // file of this length.
                Assert.True(RSyncConfigurations.Instance.GetConfig(RSyncConfigurationKeys.File).RequiresRsync(newData.Length, delta));
                // A file compared with its own signature yields an empty delta.
                Assert.Equal(0, NmdFileDelta.Create(NmdFileSignature.Create(newPath), newPath).Size);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
