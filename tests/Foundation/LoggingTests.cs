/*
 * Checks that a logger group built from one workspace's index, sync and problem logs plus the
 * application log finds a log by exact name, by tag and by tag pattern.
 */
using Logging;
using Logging.Targets;
using Xunit;

namespace SoldeLor.Tests.Foundation
{
    public class LoggingTests
    {
        [Fact]
        public void LogGroupFindsTheWorkspaceLogByNameAndByTag()
        {
            var group = LogManager.GetNamedLoggers(
                LogTargets.IndexLog("w1"), LogTargets.SyncLog("w1"), LogTargets.ProblemLog("w1"), LogTargets.ApplicationLog);

            Assert.Equal(LogTargets.ApplicationLog, group.GetLog(LogTargets.ApplicationLog).Name);
            Assert.Equal(LogTargets.SyncLog("w1"), group.GetLogFromRegex(LogTargets.AllSyncLogTag).Name);
            Assert.Equal(LogTargets.ProblemLog("w1"), group.GetLog(LogTargets.AllProblemLogTag).Name);
            // The same workspace's filesystem log was never added to the group, so the lookup
            // yields null.
            Assert.Null(group.GetLog(LogTargets.FilesystemLog("w1")));
        }
    }
}
