/*
 * Exceptions for failed replica comparisons. The cancelled variant derives from the general one,
 * so catching ReplicaComparerException also catches cancellations. EventOrderer looks for the
 * cancelled type when it reports a cancelled sort.
 */
using System;

namespace SoldeLor.Syncing
{
    public class CancelledReplicaComparerException : ReplicaComparerException
    {
        /// <summary>
        /// Runs the base's parameterless constructor, so the message is "ReplicaComparer
        /// Exception".
        /// </summary>
        public CancelledReplicaComparerException() { }
        public CancelledReplicaComparerException(Exception inner) : base("ReplicaComparer cancelled ", inner) { }
    }

    public class ReplicaComparerException : Exception
    {
        public ReplicaComparerException() : base("ReplicaComparer Exception") { }
        public ReplicaComparerException(Exception inner) : base("ReplicaComparer Exception", inner) { }
        public ReplicaComparerException(string message, Exception inner) : base(message, inner) { }
    }
}
