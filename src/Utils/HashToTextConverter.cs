using System;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    /// <summary>
    /// Turns a digest into lowercase hex with two digits per byte, so 0x0A becomes "0a". Strings
    /// are hashed as their UTF-8 bytes.
    /// </summary>
    public class HashToTextConverter
    {
        private readonly HashAlgorithm mHasher;
        private readonly System.Globalization.CultureInfo ci;

        public HashToTextConverter(HashAlgorithm usedAlgorithm)
        {
            mHasher = usedAlgorithm;
            // The invariant culture keeps the hex formatting and lowercasing the same whatever the
            // thread culture is.
            ci = new System.Globalization.CultureInfo(string.Empty);
        }

        /// <summary>
        /// Computes the hash from the given message.
        /// </summary>
        /// <param name="message">The message for which the hash will be computed.</param>
        /// <returns>The hash as a string (hexadecimal character representation)</returns>
        public virtual string ComputeMessageHash(string message)
        {
            string hash = null;
            // HashAlgorithm instances are not thread-safe. The lock serialises the callers of both
            // overloads, which share the instance.
            lock (mHasher)
            {
                byte[] messageHash = Encoding.UTF8.GetBytes(message);
                messageHash = mHasher.ComputeHash(messageHash);
                hash = string.Empty;
                for (var i = 0; i < messageHash.Length; i++)
                {
                    hash += messageHash[i].ToString("x2", ci).ToLower(ci);
                }
            }
            return hash;
        }

        /// <summary>
        /// Computes the hash from the given message.
        /// </summary>
        /// <param name="message">The message for which the hash will be computed.</param>
        /// <returns>The hash as a string (hexadecimal character representation)</returns>
        public virtual string ComputeMessageHash(byte[] message)
        {
            byte[] messageHash;
            lock (mHasher)
                messageHash = mHasher.ComputeHash(message);
            var hash = string.Empty;
            for (var i = 0; i < messageHash.Length; i++)
            {
                hash += messageHash[i].ToString("x2", ci).ToLower(ci);
            }
            return hash;
        }
    }
}
