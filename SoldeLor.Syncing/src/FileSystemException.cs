/*
 * Exceptions that carry the path a file-system failure concerns, with or without an inner
 * exception. The derived exception adds a sync error value.
 */
using System;

namespace SoldeLor.Syncing
{
    public class FileSystemException : Exception
    {
        public const string UNKNOWN_PATH = "Unknown";
        /// <summary>
        /// Both constructors replace this default with the path they receive, even when that path
        /// is null.
        /// </summary>
        public string Path { get; protected set; } = UNKNOWN_PATH;

        public FileSystemException(string message, string path) : base(message)
        {
            Path = path;
        }

        public FileSystemException(string message, Exception inner, string path) : base(message, inner)
        {
            Path = path;
        }
    }


    public class SyncErrorFileSystemException : FileSystemException
    {
        public Problems.Sync.SyncError Error { get; private set; }

        public SyncErrorFileSystemException(string message, string path, Problems.Sync.SyncError error) : base(message, path)
        {
            Error = error;
        }

        public SyncErrorFileSystemException(string message, Exception inner, string path, Problems.Sync.SyncError error) : base(message, inner, path)
        {
            Error = error;
        }
    }
}
