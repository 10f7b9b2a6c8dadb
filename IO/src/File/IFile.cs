/*
 * Declares the file abstraction and its factory, plus a flags enum whose values equal
 * System.IO.FileAttributes bit for bit, so Hidden|ReadOnly is 0x0003 in both.
 */
using System;

namespace IO.File
{
    [Flags]
    public enum FileAttributes
    {
        ReadOnly = 0x0001,
        Hidden = 0x0002,
        System = 0x0004,
        Directory = 0x0010,
        Archive = 0x0020,
        Device = 0x0040,
        Normal = 0x0080,
        Temporary = 0x0100,
        SparseFile = 0x0200,
        ReparsePoint = 0x0400,
        Compressed = 0x0800,
        Offline = 0x1000,
        NotContentIndexed = 0x2000,
        Encrypted = 0x4000,
        IntegrityStream = 0x8000,
        NoScrubData = 0x20000,
    }

    public interface IFile
    {
        #region Methods
        bool Exists(string path);
        /// <summary>
        /// Returns the System.IO enum, not the one declared above, which inside IO.File would
        /// shadow it.
        /// </summary>
        System.IO.FileAttributes GetAttributes(string path);
        #endregion
    }

    public interface IFileFactory
    {
        #region Model
        IFile File { get; }
        #endregion
    }
}
