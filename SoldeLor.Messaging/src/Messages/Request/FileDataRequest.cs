/*
 * A request for a byte range of one file in a workspace. The range is given by StartByte and
 * StopByte, together with a ProcessedBytes count, a normalized relative path and a task ID.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using IO;
using IO.Path;
using Messaging.Enum;
using Messaging.Request;

namespace SoldeLor.Messaging.Messages.Request
{
    public class FileDataRequest : RequestMessage
    {
        private string _relativePath;

        public string WorkspaceName { get; set; }

        public FileDataRequest(Guid pTaskID, string pRelativePath, long pStartByte, long pStopByte, long pProcessedBytes, string pWorkspaceName)
        {
            TaskID = pTaskID;
            RelativePath = pRelativePath;
            // The three byte values are stored exactly as passed. Nothing here checks that
            // StartByte does not exceed StopByte or that any of them is non-negative, so the
            // sender owns those rules.
            StartByte = pStartByte;
            StopByte = pStopByte;
            ProcessedBytes = pProcessedBytes;
            WorkspaceName = pWorkspaceName;
        }

        [System.Runtime.Serialization.DataMember]
        public string RelativePath
        {
            get => _relativePath;

            // The stored path is whatever PathHelper.NormalizeRelativePath returns for the
            // assigned value, so the constructor's argument is normalized too.
            set
            {
                _relativePath = PathHelper.NormalizeRelativePath(value);
            }
        }

        [System.Runtime.Serialization.DataMember]
        public long StartByte { get; set; }

        [System.Runtime.Serialization.DataMember]
        public long StopByte { get; set; }

        [System.Runtime.Serialization.DataMember]
        public long ProcessedBytes { get; set; }

        /// <summary>
        /// The byte range is not included in the text, only the workspace and path.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + " - WorkspaceName: [" + WorkspaceName + "] - RelativePath: [" + RelativePath + "]";
        }
    }
}
