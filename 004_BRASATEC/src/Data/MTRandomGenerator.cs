/*
 * Seed fills the 624-word state by a recurrence and leaves mti at 624, so the first NextUInt32
 * regenerates every word in place; later calls hand out the next word, tempered, until mti reaches
 * 624 again.
 */
namespace BRASATEC.Data
{
    /// <summary>
    /// The Mersenne Twister MT19937 of Matsumoto and Nishimura (1998): 624 words of state and a
    /// period of 2^19937 - 1, seeded by the reference initialisation.
    /// </summary>
    public class MTRandomGenerator : RandomNumberGeneratorBase
    {
        private const int N = 624;
        private const int M = 397;
        private const uint MatrixA = 0x9908b0dfU;
        private const uint UpperMask = 0x80000000U;
        private const uint LowerMask = 0x7fffffffU;

        private uint[] mt = new uint[N];
        /// <summary>
        /// Index of the next word to hand out; 624 means the state is used up.
        /// </summary>
        private int mti;

        /// <summary>
        /// Seeded with 5489, the reference default seed.
        /// </summary>
        public MTRandomGenerator()
        {
            Seed(5489);
        }

        public override void Seed(int seed)
        {
            // The cast keeps the seed's bits, so -1 becomes 4294967295; the unchecked products
            // below wrap modulo 2^32.
            mt[0] = unchecked((uint)seed);
            for (mti = 1; mti < N; mti++)
            {
                mt[mti] = unchecked(1812433253U * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti);
            }
        }

        public override uint NextUInt32()
        {
            uint y;
            if (mti >= N)
            {
                int kk;
                for (kk = 0; kk < N - M; kk++)
                {
                    y = (mt[kk] & UpperMask) | (mt[kk + 1] & LowerMask);
                    mt[kk] = mt[kk + M] ^ (y >> 1) ^ ((y & 1U) * MatrixA);
                }
                // Here kk + (M - N) wraps to the front: at kk = 227 it reads mt[0], which the
                // first loop has already replaced.
                for (; kk < N - 1; kk++)
                {
                    y = (mt[kk] & UpperMask) | (mt[kk + 1] & LowerMask);
                    mt[kk] = mt[kk + (M - N)] ^ (y >> 1) ^ ((y & 1U) * MatrixA);
                }
                // The last word pairs with the new mt[0], closing the ring.
                y = (mt[N - 1] & UpperMask) | (mt[0] & LowerMask);
                mt[N - 1] = mt[M - 1] ^ (y >> 1) ^ ((y & 1U) * MatrixA);
                mti = 0;
            }

            y = mt[mti++];

            // Tempering
            y ^= (y >> 11);
            y ^= (y << 7) & 0x9d2c5680U;
            y ^= (y << 15) & 0xefc60000U;
            y ^= (y >> 18);

            return y;
        }
    }
}
