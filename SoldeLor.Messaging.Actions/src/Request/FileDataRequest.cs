using System;
using System.IO;
using System.Linq;
using Logging;
using Messaging;
using Messaging.Client;
using Messaging.Enum;
using Messaging.Response;
using SoldeLor.Syncing;

namespace SoldeLor.Messaging.Messages.Action.Request
{
    /// <summary>
    /// Action for the FileDataRequest the server sends while it takes an upload: answers with the
    /// asked byte range [StartByte, StopByte) of the file, read through the local replica of the
    /// workspace's running sync, and reports the progress to that file's upload.
    /// </summary>
    public class FileDataRequest : MessageAction<SoldeLor.Messaging.Messages.Request.FileDataRequest>
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(FileDataRequest));

        protected override IResponseMessage Execute(ISyncClient pClient, SoldeLor.Messaging.Messages.Request.FileDataRequest pMessage)
        {
            ISync sync = SyncManager.Instance.Get(pMessage.WorkspaceName).FirstOrDefault();
            if (sync == null)
            {
                log.Warn("No running sync for workspace [" + pMessage.WorkspaceName + "] to read " + pMessage + " from");
                return new Response.FileDataRequest(pMessage.TaskID, ResponseCode.NotFound);
            }

            byte[] data;
            try
            {
                data = sync.LocalReplica.ReadFileData(pMessage.RelativePath, pMessage.StartByte, pMessage.StopByte);
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                log.Warn("File for " + pMessage + " is gone", ex);
                return new Response.FileDataRequest(pMessage.TaskID, ResponseCode.FILE_NOT_FOUND);
            }

            SyncProgressDelegator.Instance.Report(pMessage.RelativePath, SyncDataDirection.Upload, pMessage.StopByte);
            return new Response.FileDataRequest(pMessage.TaskID, ResponseCode.OK, data);
        }
    }
}
