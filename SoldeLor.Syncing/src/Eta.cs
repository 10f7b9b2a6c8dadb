/*
 * Holds a sync's estimated remaining time and its progress. A TimeSpan of TimeSpan.MaxValue stands
 * for an unknown estimate and prints as "N/A". Eta is the mutable internal copy, and GetReadOnly
 * hands out a ReadonlyEta snapshot for public readers.
 */
using System;

namespace SoldeLor.Syncing
{
    internal class Eta
    {
        private const string naEtaValue = "N/A";
        internal TimeSpan TimeSpan;
        internal double Progression;

        internal Eta()
        {
        }

        public override string ToString()
        {
            if (TimeSpan.Equals(TimeSpan.MaxValue))
            {
                return naEtaValue;
            }

            return TimeSpan.ToString();
        }

        /// <summary>
        /// A format string applies only to a known estimate; MaxValue still yields "N/A" whatever
        /// format is given.
        /// </summary>
        public string ToString(string format)
        {
            if (TimeSpan.Equals(TimeSpan.MaxValue))
            {
                return naEtaValue;
            }

            return TimeSpan.ToString(format);
        }

        /// <summary>
        /// TimeSpan and double are value types, so the snapshot keeps the values of this moment and
        /// later writes to this Eta do not change it.
        /// </summary>
        public ReadonlyEta GetReadOnly()
        {
            return new ReadonlyEta(TimeSpan, Progression);
        }
    }

    public class ReadonlyEta
    {
        private const string naEtaValue = "N/A";
        private TimeSpan eta;
        public double Progression { get; private set; }

        internal ReadonlyEta(TimeSpan eta, double progression)
        {
            this.eta = eta;
            this.Progression = progression;
        }

        public override string ToString()
        {
            if (eta.Equals(TimeSpan.MaxValue))
            {
                return naEtaValue;
            }

            return eta.ToString();
        }

        public string ToString(string format)
        {
            if (eta.Equals(TimeSpan.MaxValue))
            {
                return naEtaValue;
            }

            return eta.ToString(format);
        }
    }
}
