namespace Vallenex.Core.Utilities
{
    public static class IntHelpers
    {
        /// <summary>
        /// Rotates bits to the left by the specified number of bits.
        /// This operation defers the dropped bit at the beginning of the 64-bit
        /// variable to the end of the variable.
        /// </summary>
        /// <param name="original">
        /// The <see langword="ulong"/> value to rotate.
        /// </param>
        /// <param name="bits">
        /// Number of bits by which to rotate each element. 
        /// </param>
        /// <returns>
        /// A new <see langword="ulong"/> with the bits rotated.
        /// </returns>
        public static ulong RotateLeft(this ulong original, int bits)
        {
            // C# masks ulong shift counts to 6 bits. With bits 0 both shifts leave the value
            // unchanged, so it is returned as is. 0x8000000000000001 rotated left by 1 gives 0x3.
            return (original << bits) | (original >> (64 - bits));
        }

        /// <summary>
        /// Rotates bits to the right by the specified number of bits.
        /// This operation defers the dropped bit at the end of the 64-bit
        /// variable to the beginning of the variable.
        /// </summary>
        /// <param name="original">
        /// The <see langword="ulong"/> value to rotate.
        /// </param>
        /// <param name="bits">
        /// Number of bits by which to rotate each element. 
        /// </param>
        /// <returns>
        /// A new <see langword="ulong"/> with the bits rotated.
        /// </returns>

        public static ulong RotateRight(this ulong original, int bits)
        {
            // 0x1 rotated right by 1 gives 0x8000000000000000.
            return (original >> bits) | (original << (64 - bits));
        }

        /// <summary>
        /// Reads 8 bytes from pos in machine byte order. Only bb[pos] is bounds-checked, so pos + 8
        /// must not exceed the length.
        /// </summary>
        public static unsafe ulong GetUInt64(this byte[] bb, int pos)
        {
            // we only read aligned longs, so a simple casting is enough
            fixed (byte* pbyte = &bb[pos])
            {
                return *((ulong*)pbyte);
            }
        }
    }
}
