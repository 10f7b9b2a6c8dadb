/*
 * A request for one part of a file's delta, computed against a signature the sender supplies. Part
 * and ChunkSize select which piece is returned. Unlike the workspace-scoped requests, it carries
 * no workspace name.
 */
using IO.Path;
using Messaging.Enum;
using Messaging.Request;
using System.Runtime.Serialization;

namespace SoldeLor.Messaging.Messages.Request
{
    public class GetFileDelta : RequestMessage
    {
        private string _relativePath;

        public GetFileDelta(System.Guid pTaskID, string pRelativePath, byte[] pSignature, int pPart, int pChunkSize)
        {
            TaskID = pTaskID;
            // Arrays are reference types, so the request holds the caller's signature array
            // itself; changes made to that array afterwards show up here.
            Signature = pSignature;
            RelativePath = pRelativePath;
            Part = pPart;
            ChunkSize = pChunkSize;
        }

        [System.Runtime.Serialization.DataMember]
        public string RelativePath
        {
            get => _relativePath;
          
            // Path normalization happens here, so the order of the assignments in the constructor
            // does not matter.
            set
            {
               _relativePath = PathHelper.NormalizeRelativePath(value);
            }
        }

        [System.Runtime.Serialization.DataMember]
        public byte[] Signature { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int Part { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int ChunkSize { get; set; }

        public override string ToString()
        {
            return base.ToString() + " - RelativePath: [" + RelativePath + "]";
        }
    }
}
