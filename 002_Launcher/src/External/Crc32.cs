/*
 * Wraps the System.IO.Hashing CRC-32 in a HashAlgorithm, so ComputeHash and streams can be used on
 * it. HashFinal reverses the little-endian result so the four bytes read big-endian.
 */
using System;
using System.Security.Cryptography;

namespace Launcher.External
{
    /// <summary>
    ///     CRC-32 hash algorithm (big-endian hash bytes), computed by System.IO.Hashing
    /// </summary>
    public class Crc32 : HashAlgorithm
    {
        private readonly System.IO.Hashing.Crc32 crc32 = new System.IO.Hashing.Crc32();

        public Crc32()
        {
            // HashSizeValue is in bits, so 32 means four hash bytes.
            this.HashSizeValue = 32;
        }

        public override void Initialize()
        {
            this.crc32.Reset();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            this.crc32.Append(new ReadOnlySpan<byte>(array, ibStart, cbSize));
        }

        protected override byte[] HashFinal()
        {
            byte[] hash = this.crc32.GetCurrentHash();
            // For example, a CRC of 0x12345678 comes back as 78 56 34 12 and is returned as 12 34
            // 56 78.
            Array.Reverse(hash);
            return hash;
        }
    }
}
