/*
 * A request for one part of a file's signature. Part and ChunkSize select the slice, and the
 * relative path is normalized.
 */
using IO.Path;
using Messaging.Enum;
using Messaging.Request;
using System.Runtime.Serialization;

namespace SoldeLor.Messaging.Messages.Request
{
    public class GetFileSignature : RequestMessage
    {
        private string _relativePath;

        public GetFileSignature(System.Guid pTaskID, string pRelativePath, int pPart, int pChunkSize)
        {
            TaskID = pTaskID;
            RelativePath = pRelativePath;
            Part = pPart;
            ChunkSize = pChunkSize;
        }

        [System.Runtime.Serialization.DataMember]
        public string RelativePath
        {
            get => _relativePath;

            // The value is routed through PathHelper.NormalizeRelativePath before it is stored, so
            // the constructor argument and later assignments all end up in normalized form.
            set
            {
                _relativePath = PathHelper.NormalizeRelativePath(value);
            }
        }

        [System.Runtime.Serialization.DataMember]
        public int Part { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int ChunkSize { get; set; }

        /// <summary>
        /// Part and ChunkSize are not part of the text.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + " - RelativePath: [" + RelativePath + "]";
        }
    }
}
