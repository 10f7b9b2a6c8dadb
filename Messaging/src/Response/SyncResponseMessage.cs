using System;
using System.Collections.Generic;
using Messaging.Enum;

namespace Messaging.Response
{
    /// <summary>
    /// A sync reply that may also carry a status per failed relative path.
    /// </summary>
    public class SyncResponseMessage : ResponseMessage
    {
        public Dictionary<string, ResponseCode> ProblemPaths { get; set; }

        public SyncResponseMessage(Guid pID, ResponseCode pStatus) : base(pID, pStatus)
        {
        }

        public SyncResponseMessage(Guid pID, ResponseCode pStatus, Dictionary<string, ResponseCode> pProblemPaths) : base(pID, pStatus)
        {
            ProblemPaths = pProblemPaths;
        }
    }
}
