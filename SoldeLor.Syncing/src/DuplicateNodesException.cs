/*
 * Exception carrying the PathOrigin of duplicate nodes; the message defaults to an empty string.
 */
using Problems.Sync;
using System;

namespace SoldeLor.Syncing
{
    public class DuplicateNodesException : Exception
    {
        public PathOrigin Origin { get; private set; }

        public DuplicateNodesException(PathOrigin pPathOrigin, string pMessage = "") : base(pMessage)
        {
            Origin = pPathOrigin;
        }
    }
}
