/*
 * A response that lists directories. Its node-list constructor turns each directory node into a
 * JsonNodeInfo for transport, and GetDirectoryNodes rebuilds RemoteDirectoryNode objects from
 * those entries on the receiving side.
 */
using Messaging.Enum;
using Messaging.Response;
using IO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SoldeLor.Messaging.Messages.Response
{
    public class GetDirectories : SyncResponseMessage
    {
        public GetDirectories(Guid pID, ResponseCode pStatus) : base(pID, pStatus) { }

        public GetDirectories(Guid pID, ResponseCode pStatus, Dictionary<string, ResponseCode> pProblemPaths) : base(pID, pStatus, pProblemPaths) { }

        [JsonConstructor]
        public GetDirectories(Guid pTaskID, ResponseCode pStatus, List<IDirectoryNode> pNodes) : base(pTaskID, pStatus)
        {
            // TaskID is assigned here from the same value that is passed to the base constructor.
            TaskID = pTaskID;

            // The list is created even when pNodes is null, so this path always yields a non-null,
            // possibly empty Directories.
            Directories = new List<JsonNodeInfo>();

            if (pNodes != null)
            {
                foreach (IDirectoryNode directory in pNodes)
                {
                    // Each element must really be a DirectoryNode; any other IDirectoryNode makes
                    // this cast throw InvalidCastException.
                    DirectoryNode node = (DirectoryNode)directory;

                    Directories.Add(new JsonNodeInfo(node));
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
        public List<JsonNodeInfo> Directories { get; set; }

        public List<IDirectoryNode> GetDirectoryNodes()
        {
            List<IDirectoryNode> nodes = new List<IDirectoryNode>();

            // Directories must be non-null here. The status-only and problem-path constructors do
            // not assign it.
            foreach (JsonNodeInfo nodeInfo in Directories)
            {
                // Each entry gets its own new RemoteRootNode, so the rebuilt nodes share no root
                // object.
                nodes.Add(new RemoteDirectoryNode(new RemoteRootNode(), nodeInfo));
            }

            return nodes;
        }
    }
}
