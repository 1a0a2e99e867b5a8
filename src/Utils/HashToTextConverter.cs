using System;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    /// <summary>
    /// Turns a digest into lowercase hex with one or two digits per byte. Leading zeros are
    /// dropped, so 0x0A becomes "a". The output length varies, and different digests can give the
    /// same text.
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
            // HashAlgorithm instances are not thread-safe. The lock serialises callers of this
            // overload only, and the byte[] overload below uses the same instance without it.
            lock (mHasher)
            {
                // ASCII encoding turns every non-ASCII character into '?', so strings that differ
                // only in such characters hash the same.
                byte[] messageHash = Encoding.ASCII.GetBytes(message);
                messageHash = mHasher.ComputeHash(messageHash);
                hash = string.Empty;
                for (var i = 0; i < messageHash.Length; i++)
                {
                    hash += messageHash[i].ToString("x", ci).ToLower(ci);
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
            var messageHash = mHasher.ComputeHash(message);
            var hash = string.Empty;
            for (var i = 0; i < messageHash.Length; i++)
            {
                hash += messageHash[i].ToString("x", ci).ToLower(ci);
            }
            return hash;
        }
    }
}
