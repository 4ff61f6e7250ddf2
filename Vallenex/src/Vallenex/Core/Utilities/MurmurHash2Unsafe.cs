using System;

namespace Vallenex.Core.Utilities
{
    /// <summary>
    /// Implementation of the MurmurHash 2.0 hashing algorithm, a bit tweaked to work on all architectures (Not just CPUs that allow for unaligned reads).
    /// </summary>
    public class MurmurHash2Unsafe
    {
        /// <summary>
        /// MurmurHash2 mixing constants. Changing m, r or the seed changes every hash value.
        /// </summary>
        private const uint m = 0x5bd1e995;
        private const int r = 24;

        /// <summary>
        /// Generate a 32 bit hash from a byte array
        /// </summary>
        public uint Hash(byte[] data)
        {
            // A fixed seed keeps the one-argument overload deterministic across calls.
            return Hash(data, 0xc58f1a7b);
        }

        /// <summary>
        /// Generate a 32 bit hash from a byte array
        /// </summary>
        public uint Hash(byte[] data, uint seed)
        {
            var length = data.Length;
            // Empty input returns 0 for any seed and skips the finalizer. This also avoids taking
            // the address of data[0].
            if (length == 0)
                return 0;

            var h = seed ^ (uint)length;
            // For 7 bytes, one 4-byte block is mixed and 3 tail bytes remain.
            var remainingBytes = length & 3; // mod 4
            var numberOfLoops = length >> 2; // div 4
            unsafe
            {
                fixed (byte* firstByte = &(data[0]))
                {
                    // Each block is read as a uint in machine byte order, so results depend on
                    // endianness.
                    var realData = (uint*)firstByte;
                    while (numberOfLoops != 0)
                    {
                        var k = *realData;
                        k *= m;
                        k ^= k >> r;
                        k *= m;

                        h *= m;
                        h ^= k;
                        numberOfLoops--;
                        realData++;
                    }
                    switch (remainingBytes)
                    {
                        // Tail bytes are combined low byte first: two bytes, then the third
                        // shifted into bits 16 to 23.
                        case 3:
                            h ^= (UInt16)(*realData);
                            h ^= ((uint)(*((byte*)realData + 2))) << 16;
                            h *= m;
                            break;

                        case 2:
                            h ^= (UInt16)(*realData);
                            h *= m;
                            break;

                        case 1:
                            h ^= *((byte*)realData);
                            h *= m;
                            break;
                    }
                }
            }

            // The final avalanche spreads the last bytes' influence across all output bits.
            h ^= h >> 13;
            h *= m;
            h ^= h >> 15;

            return h;
        }
    }
}
