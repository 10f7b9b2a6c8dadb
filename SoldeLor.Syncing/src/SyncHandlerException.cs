/*
 * Exception for a failed sync handler that carries the affected path and a SyncHandleResult. The
 * static GetException helpers take the path from a DB event. Helpers without an explicit result
 * use SyncHandleResult.UnknownError.
 */
using SoldeLor.DB.Models;
using System;

namespace SoldeLor.Syncing
{
    public class SyncHandlerException : Exception
    {
        public const string UNKNOWN_PATH = "Unknown";
        public SyncHandleResult Result { get; private set; }
        /// <summary>
        /// Both constructors replace this default with the path passed in, even when that path is
        /// null.
        /// </summary>
        public string Path { get; protected set; } = UNKNOWN_PATH;

        public SyncHandlerException(string message, string pPath, SyncHandleResult pSyncHandleResult) : base(message)
        {
            Path = pPath;
            Result = pSyncHandleResult;
        }

        public SyncHandlerException(string message, Exception inner, string pPath, SyncHandleResult pSyncHandleResult) : base(message, inner)
        {
            Path = pPath;
            Result = pSyncHandleResult;
        }

        /// <summary>
        /// Reads evnt.Path directly, so a null event throws NullReferenceException before any
        /// exception object is built.
        /// </summary>
        public static SyncHandlerException GetException(string message, SoldeLor.DB.Models.Event evnt)
        {
            return new SyncHandlerException(message, evnt.Path, SyncHandleResult.UnknownError);
        }

        public static SyncHandlerException GetException(string message, Exception inner, SoldeLor.DB.Models.Event evnt)
        {
            return new SyncHandlerException(message, inner, evnt.Path, SyncHandleResult.UnknownError);
        }

        public static SyncHandlerException GetException(string message, SoldeLor.DB.Models.Event evnt, SyncHandleResult SyncHandleResult)
        {
            return new SyncHandlerException(message, evnt.Path, SyncHandleResult);
        }

        public static SyncHandlerException GetException(string message, Exception inner, SoldeLor.DB.Models.Event evnt, SyncHandleResult SyncHandleResult)
        {
            return new SyncHandlerException(message, inner, evnt.Path, SyncHandleResult);
        }
    }
}
