/*
 * Extends the framework's password key derivation so that successive GetBytes calls read from one
 * continuous stream. Base output is fetched in 20-byte blocks and kept with a read position, so a
 * request can span block and call boundaries. The constructors only forward their arguments to the
 * base class.
 */
using System.Security.Cryptography;

namespace SSLTunnel.Decryption
{
    internal class PasswordDeriveBytes : System.Security.Cryptography.PasswordDeriveBytes
    {
        /// <summary>
        /// Holds the current 20-byte block from the base class; it stays null until the first
        /// GetBytes call.
        /// </summary>
        private byte[] bytRandom = null;
        /// <summary>
        /// Marks the next unread position in bytRandom, from 0 to 20.
        /// </summary>
        private int lRandomIdx = 0;

        public PasswordDeriveBytes(string pPassword, byte[] pSalt) : base(pPassword, pSalt)
        {
        }


        public PasswordDeriveBytes(string pPassword, byte[] pSalt, string pHashName, int pIterations) : base(pPassword, pSalt, pHashName, pIterations)
        {
        }


        public PasswordDeriveBytes(string pPassword, byte[] pSalt, CspParameters pParams) : base(pPassword, pSalt, pParams)
        {
        }

        public PasswordDeriveBytes(string pPassword, byte[] pSalt, string pHashName, int pIterations, CspParameters pParams)
            : base(pPassword, pSalt, pHashName, pIterations, pParams)
        {
        }

        public override byte[] GetBytes(int pNumBytes)
        {
            int lChunkSize = 0;

            if (bytRandom == null)
            {
                bytRandom = base.GetBytes(20);
                lRandomIdx = 0;
            }

            var bytToRet = new byte[pNumBytes];
            int lToDo = pNumBytes;
            while (lToDo > 0)
            {
                // Each chunk is the smaller of what is still needed and what is left in the block.
                // For example, a request for 32 bytes copies 20, refills, then copies 12 and
                // leaves the index at 12. A following request for 16 then copies 8, refills, and
                // copies 8.
                lChunkSize = System.Math.Min(lToDo, 20 - lRandomIdx);
                System.Buffer.BlockCopy(bytRandom, lRandomIdx, bytToRet, (pNumBytes - lToDo), lChunkSize);
                lToDo -= lChunkSize;
                lRandomIdx += lChunkSize;
                // The block is refilled as soon as it is used up, so a later call never starts on
                // an exhausted block.
                if (lRandomIdx >= 20)
                {
                    bytRandom = base.GetBytes(20);
                    lRandomIdx = 0;
                }
            }

            return bytToRet;
        }
    }
    
}
