using System;
using System.Collections.Generic;
using Messaging.Enum;

namespace Messaging
{
    /// <summary>
    /// A request the other side answered with a failure status; ProblemPaths holds the status of
    /// each failed relative path when the reply listed them.
    /// </summary>
    public class SyncException : Exception
    {
        public ResponseCode Code { get; private set; }

        public Dictionary<string, ResponseCode> ProblemPaths { get; private set; }

        public SyncException(string pMessage, ResponseCode pCode)
            : this(pMessage, pCode, null)
        {
        }

        public SyncException(string pMessage, ResponseCode pCode, Dictionary<string, ResponseCode> pProblemPaths)
            : base(pMessage)
        {
            Code = pCode;
            ProblemPaths = pProblemPaths ?? new Dictionary<string, ResponseCode>();
        }
    }
}
