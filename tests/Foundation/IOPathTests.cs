/*
 * Checks the path helpers, using minimal Path and RelativePath subclasses that only supply
 * construction. Relative paths differing only in case fall into one hash set entry. The filter
 * moves ignored paths out and skips empty patterns. A relative path is cut only where the root is
 * a whole leading prefix, and both prioritizers keep a single folder when a root folder lies
 * inside it.
 */
using System.Collections.Generic;
using IO.filesystem.windows.Path;
using IO.Filter;
using IO.Helpers;
using IO.Path;
using Xunit;

namespace SoldeLor.Tests.Foundation
{
    public class IOPathTests
    {
        private class TestPath : Path
        {
            /// <summary>
            /// The subclass calls the initializer itself, and the base class derives Relative from
            /// root and absolute.
            /// </summary>
            public TestPath(string root, string absolute) { InitializeFromAbsolute(root, absolute); }
            public override IRelativePath ToRelativePath() => new TestRelativePath(Relative);
            protected override IPath GetNewPathInstance(string root, string absolutePath) => new TestPath(root, absolutePath);
        }

        private class TestRelativePath : RelativePath
        {
            public TestRelativePath(string relative) { Initialize(relative); }
            protected override IRelativePath GetNewPathInstance(string path) => new TestRelativePath(path);
        }

        [Fact]
        public void RelativePathsWithTheSameKeyAreEqual()
        {
            // a/B.txt and a/b.txt collapse into one set entry, while a/c.txt stays distinct.
            var set = new HashSet<IRelativePath> { new TestRelativePath("a/B.txt"), new TestRelativePath("a/b.txt") };

            Assert.Single(set);
            Assert.NotEqual(new TestRelativePath("a/c.txt"), new TestRelativePath("a/b.txt"));
        }

        [Fact]
        public void FilterOfRelativePathsMovesIgnoredOnesOut()
        {
            var filter = new PathFilter(new List<string> { @"\.tmp$" }, new List<string>());

            // Kept and ignored paths are returned separately: a/y.txt stays and a/x.tmp moves to
            // the out list.
            var kept = filter.Filter(new List<IRelativePath> { new TestRelativePath("a/x.tmp"), new TestRelativePath("a/y.txt") }, out var ignored);

            Assert.Equal("a/y.txt", Assert.Single(kept).Path);
            Assert.Equal("a/x.tmp", Assert.Single(ignored).Path);
        }

        [Fact]
        public void EmptyIgnorePatternsIgnoreNothing()
        {
            // Empty strings in either list must not match every path, and the non-empty patterns
            // still apply.
            var filter = new PathFilter(new List<string> { "", @"\.tmp$" }, new List<string> { "", @"\.bak$", "" });

            Assert.False(filter.Filter("docs/report.txt"));
            Assert.True(filter.Filter("docs/report.bak"));
        }

        [Fact]
        public void RelativeIsCutFromTheRootPrefixOnly()
        {
            Assert.Equal("a/b", new TestPath("/srv/root", "/srv/root/a/b").Relative);
            Assert.Equal("root2/a", PathHelper.GetRelativePath("/srv", "/srv/root2/a"));
            // /srv/root is not a prefix of /srv/root2/a at a folder boundary, so nothing is cut
            // and only the leading separator is dropped.
            Assert.Equal("srv/root2/a", PathHelper.GetRelativePath("/srv/root", "/srv/root2/a"));
            // A root that appears only in the middle of the path is not cut either.
            Assert.Equal("x/srv/root/a", PathHelper.GetRelativePath("/srv/root", "/x/srv/root/a"));
        }

        [Fact]
        public void AFolderEqualToTheTrunkARootFolderWidensToIsKeptOnce()
        {
            var factory = new WindowsPathFactory("/srv/root");
            var relative = factory.GetRelativePathFactory();

            // a is given as Folder and a/b as RootFolder, and both prioritizers keep only the
            // entry for a.
            var paths = new PathPrioritizer(factory).KeepRelevantRecursivePaths(new Dictionary<IPath, PathPrioritizerOptions>
            {
                [factory.CreateFromRelativePath("a")] = PathPrioritizerOptions.Folder,
                [factory.CreateFromRelativePath("a/b")] = PathPrioritizerOptions.RootFolder
            });
            var relativePaths = new RelativePathPrioritizer(relative).KeepRelevantRecursivePaths(new Dictionary<IRelativePath, PathPrioritizerOptions>
            {
                [relative.Create("a")] = PathPrioritizerOptions.Folder,
                [relative.Create("a/b")] = PathPrioritizerOptions.RootFolder
            });

            Assert.Equal("a", Assert.Single(paths).Key);
            Assert.Equal("a", Assert.Single(relativePaths).Key);
        }
    }
}
