using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SoldeLor.Syncing
{
    public enum SyncDataDirection
    {
        Upload,
        Download
    }

    public interface ISyncDataHandler : ISyncHandler, IDisposable
    {
        long ProcessedDataSize { get; }
        long RemainingDataSize { get; }
        long TotalDataSize { get; }

        void OnSyncDataProcessed(SyncDataDirection direction, long processedData);
    }

    public interface IUploadDataHandler : ISyncDataHandler { }

    public interface IDownloadDataHandler : ISyncDataHandler { }

    /// <summary>
    /// Passes the bytes a transfer has moved to the data handlers of that path, which turn them
    /// into progress.
    /// </summary>
    public class SyncProgressDelegator
    {
        public static SyncProgressDelegator Instance { get; } = new SyncProgressDelegator();

        private readonly List<ISyncDataHandler> handlers = new List<ISyncDataHandler>();

        public void Subscribe(ISyncDataHandler handler)
        {
            lock (handlers)
                if (!handlers.Contains(handler))
                    handlers.Add(handler);
        }

        public void Unsubscribe(ISyncDataHandler handler)
        {
            lock (handlers)
                handlers.Remove(handler);
        }

        /// <summary>
        /// Reports processed bytes of the file at the relative path to the handlers of that path.
        /// </summary>
        public void Report(string relativePath, SyncDataDirection direction, long processedData)
        {
            List<ISyncDataHandler> targets;
            lock (handlers)
                targets = handlers.Where(h => string.Equals(h.CompareEvent?.Event?.Path, relativePath, StringComparison.OrdinalIgnoreCase)).ToList();
            targets.ForEach(h => h.OnSyncDataProcessed(direction, processedData));
        }
    }

    public interface IUploadDataMonitor : IDisposable
    {
        Guid SyncId { get; }
        long BytesToTransfer { get; }
        TimeSpan Elapsed { get; }
    }

    /// <summary>
    /// Times one transfer from creation to Stop (or Dispose).
    /// </summary>
    public abstract class DataMonitor : IDisposable
    {
        private readonly Stopwatch watch = Stopwatch.StartNew();
        private bool stopped;

        protected DataMonitor(Guid pSyncId, long pBytesToTransfer)
        {
            SyncId = pSyncId;
            BytesToTransfer = pBytesToTransfer;
        }

        public Guid SyncId { get; }
        public long BytesToTransfer { get; }
        public TimeSpan Elapsed => watch.Elapsed;

        public virtual void Stop()
        {
            watch.Stop();
        }

        public void Dispose()
        {
            if (stopped)
                return;
            stopped = true;
            Stop();
        }
    }

    /// <summary>
    /// Keeps the speed of the last transfers, from which handlers estimate how long theirs take.
    /// </summary>
    public class DataUploadDownloadManager
    {
        public static DataUploadDownloadManager Instance { get; } = new DataUploadDownloadManager();

        /// <summary>Bytes per second of the last measured upload, 0 when none was measured.</summary>
        public long UploadBytesPerSecond { get; private set; }

        public void ProcessMonitorData(UploadDataMonitor monitor)
        {
            var seconds = monitor.Elapsed.TotalSeconds;
            if (seconds > 0 && monitor.BytesToTransfer > 0)
                UploadBytesPerSecond = (long)(monitor.BytesToTransfer / seconds);
        }
    }
}
