using System;

namespace IO.filesystem.Watcher
{
    /// <summary>
    /// Represents a watcher that can watch a <see cref="IFilesystem"/>.
    /// </summary>
    public interface IFilesystemWatcher : IDisposable
    {
        /// <summary>
        /// Occurs when the <see cref="IFilesystemWatcher"/> is started.
        /// </summary>
        event EventHandler Started;

        /// <summary>
        /// Occurs when the <see cref="IFilesystemWatcher"/> is Pauzed.
        /// </summary>
        event EventHandler Pauzed;

        /// <summary>
        /// Occurs when the <see cref="IFilesystemWatcher"/> is Stopped.
        /// </summary>
        event EventHandler Stopped;

        /// <summary>
        /// Occurs when a <see cref="Exception"/> occurs within the <see cref="IFilesystemWatcher"/>.
        /// </summary>
        event EventHandler<ErrorHandling.ErrorEventArgs> Error;

        /// <summary>
        /// Occurs when the <see cref="IFilesystemWatcher"/> has <see cref="FilesystemEvent">FilesystemEvents</see> and they
        /// are written to the internal queue.
        /// </summary>
        event EventHandler<FSChangeEventArgs> PathsChanged;

        /// <summary>
        /// Returns the Name of the <see cref="IFilesystemWatcher"/>.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets or sets a value indicating how many times the watcher will try to restart itself after an error has occurred.
        /// -1 will enabled a endless retry.
        /// </summary>
        int MaxRetriesOnError { get; set; }

        /// <summary>
        /// Starts the <see cref="IFilesystemWatcher"/>.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the <see cref="IFilesystemWatcher"/>.
        /// </summary>
        void Stop();

        /// <summary>
        /// Pauzes the <see cref="IFilesystemWatcher"/>.
        /// </summary>
        void Pauze();

        /// <summary>
        /// Flushes the internal queue, writing all <see cref="FilesystemEvent">FilesystemEvents</see> in the queue.
        /// </summary>
        void Flush();
    }
}
