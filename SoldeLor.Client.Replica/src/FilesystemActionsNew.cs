/*
 * Reads and changes files and directories through the given IFileSystem, turning disk entries into
 * FileNode and DirectoryNode objects on the shared root, with times as whole Unix seconds. A file
 * is replaced by deleting the target and moving a temporary file into its place; ApplyProperties
 * then writes the node's write time and attributes. LocalRootNode identifies a root by its full
 * path without a trailing separator, and roots compare by that string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using IPath = IO.Path.IPath;
using System.Linq;
using System.Security.Cryptography;
using IO;
using IO.Path;

namespace SoldeLor.FileSystem
{
    /// <summary>
    /// The replica's disk operations, on the given file system under the root.
    /// </summary>
    public class FilesystemActionsNew : IFileSystemActionsNew
    {
        private readonly IRootNode root;
        private readonly IFileSystem fileSystem;
        /// <summary>
        /// ClientFileSystemActions passes null here; only GetChildren uses the factory.
        /// </summary>
        private readonly IPathFactory pathFactory;

        public FilesystemActionsNew(IRootNode pRoot, IFileSystem pFileSystem, IPathFactory pPathFactory)
        {
            root = pRoot;
            fileSystem = pFileSystem;
            pathFactory = pPathFactory;
        }

        /// <summary>
        /// Returns a file node, a directory node, or null when nothing exists at the path. The file
        /// check runs first.
        /// </summary>
        public INodeInfo GetNode(IPath pPath)
        {
            if (fileSystem.File.Exists(pPath.Absolute))
                return ToFileNode(fileSystem.FileInfo.FromFileName(pPath.Absolute), pPath);
            if (fileSystem.Directory.Exists(pPath.Absolute))
                return ToDirectoryNode(fileSystem.DirectoryInfo.FromDirectoryName(pPath.Absolute), pPath);
            return null;
        }

        /// <summary>
        /// Directories come first, then files, each sorted by ordinal name so the order does not
        /// depend on culture or on the disk. Example: B, a, C sort as B, C, a. A missing directory
        /// gives an empty list.
        /// </summary>
        public List<INodeInfo> GetChildren(IPath pPath)
        {
            var result = new List<INodeInfo>();
            if (!fileSystem.Directory.Exists(pPath.Absolute))
                return result;
            var dir = fileSystem.DirectoryInfo.FromDirectoryName(pPath.Absolute);
            foreach (var d in dir.GetDirectories().OrderBy(d => d.Name, StringComparer.Ordinal))
                result.Add(ToDirectoryNode(d, pathFactory.CreateFromAbsolutePath(d.FullName)));
            foreach (var f in dir.GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal))
                result.Add(ToFileNode(f, pathFactory.CreateFromAbsolutePath(f.FullName)));
            return result;
        }

        /// <summary>
        /// Computes the MD5 of the whole file as 32 lowercase hex digits with no dashes. The share
        /// flags let the file be read while another handle writes to it or deletes it.
        /// </summary>
        public string ComputeHash(IPath pPath)
        {
            using (var md5 = MD5.Create())
            using (var stream = fileSystem.File.Open(pPath.Absolute, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
        }

        public void CreateDirectory(IPath pPath) => fileSystem.Directory.CreateDirectory(pPath.Absolute);

        /// <summary>
        /// A file is set to Normal first because a read-only file cannot be deleted. A directory is
        /// deleted with all its contents. A missing path does nothing.
        /// </summary>
        public void Delete(IPath pPath)
        {
            if (fileSystem.File.Exists(pPath.Absolute))
            {
                fileSystem.File.SetAttributes(pPath.Absolute, FileAttributes.Normal);
                fileSystem.File.Delete(pPath.Absolute);
            }
            else if (fileSystem.Directory.Exists(pPath.Absolute))
                fileSystem.Directory.Delete(pPath.Absolute, true);
        }

        /// <summary>
        /// Creates any missing parent directories and removes an existing target, clearing its
        /// attributes first so read-only files go too. The temp file is moved only after that,
        /// because Move fails when the target exists.
        /// </summary>
        public void PlaceFile(string pTempFile, IFileNode pNode)
        {
            var target = pNode.Path.Absolute;
            fileSystem.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
            if (fileSystem.File.Exists(target))
            {
                fileSystem.File.SetAttributes(target, FileAttributes.Normal);
                fileSystem.File.Delete(target);
            }
            fileSystem.File.Move(pTempFile, target);
            ApplyProperties(pNode);
        }

        /// <summary>
        /// Attributes are reset to Normal before the write time is set, so a read-only file still
        /// accepts it. A write time of 0 or less is left as it is. ReadOnly and Hidden are then set
        /// from the node. Directories and missing files are skipped.
        /// </summary>
        public void ApplyProperties(INodeInfo pNode)
        {
            var target = pNode.Path.Absolute;
            if (pNode is IFileNode file && fileSystem.File.Exists(target))
            {
                fileSystem.File.SetAttributes(target, FileAttributes.Normal);
                if (file.LastWriteTimeUtc > 0)
                    fileSystem.File.SetLastWriteTimeUtc(target, FromUnix(file.LastWriteTimeUtc));
                var attributes = FileAttributes.Normal;
                if (pNode.ReadOnly) attributes |= FileAttributes.ReadOnly;
                if (pNode.Hidden) attributes |= FileAttributes.Hidden;
                fileSystem.File.SetAttributes(target, attributes);
            }
        }

        /// <summary>
        /// Reads from pStartByte up to but not including pStopByte, with the stop clamped to the
        /// file length. Example: a 100-byte file read from 90 to 200 gives 10 bytes; a start at or
        /// past the stop gives an empty array.
        /// </summary>
        public byte[] Read(IPath pPath, long pStartByte, long pStopByte)
        {
            using (var stream = fileSystem.File.Open(pPath.Absolute, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                var length = (int)Math.Max(0, Math.Min(pStopByte, stream.Length) - pStartByte);
                var buffer = new byte[length];
                stream.Seek(pStartByte, SeekOrigin.Begin);
                int read = 0;
                // Stream.Read may return fewer bytes than asked for, so this loops until the
                // buffer is full. If the stream ends early, the rest of the buffer stays zero.
                while (read < length)
                {
                    int n = stream.Read(buffer, read, length - read);
                    if (n == 0) break;
                    read += n;
                }
                return buffer;
            }
        }

        private FileNode ToFileNode(IFileInfo info, IPath pPath) => new FileNode(root, pPath)
        {
            Size = info.Length,
            CreationTimeUtc = ToUnix(info.CreationTimeUtc),
            LastWriteTimeUtc = ToUnix(info.LastWriteTimeUtc),
            Hidden = (info.Attributes & FileAttributes.Hidden) != 0,
            ReadOnly = (info.Attributes & FileAttributes.ReadOnly) != 0
        };

        private DirectoryNode ToDirectoryNode(IDirectoryInfo info, IPath pPath) => new DirectoryNode(root, pPath)
        {
            Hidden = (info.Attributes & FileAttributes.Hidden) != 0
        };

        /// <summary>
        /// Whole seconds since the Unix epoch, truncated to int; local times are converted to UTC
        /// first.
        /// </summary>
        public static int ToUnix(DateTime utc) => (int)(utc.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

        public static DateTime FromUnix(int seconds) => new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds);
    }

    /// <summary>
    /// Root folder of a local replica; its path is the folder's full path.
    /// </summary>
    public class LocalRootNode : ILocalRootNode
    {
        public LocalRootNode(IDirectoryInfo pRoot)
        {
            // The trailing separator is trimmed so a root given with it and one given without it
            // compare equal.
            Path = pRoot.FullName.TrimEnd(System.IO.Path.DirectorySeparatorChar);
        }

        public string Path { get; }

        /// <summary>
        /// Two roots are equal when their path strings match exactly, which is an ordinal,
        /// case-sensitive comparison.
        /// </summary>
        public bool Equals(IRootNode p) => p != null && p.Path == Path;

        public override bool Equals(object obj) => obj is IRootNode r && Equals(r);

        public override int GetHashCode() => Path.GetHashCode();
    }
}
