namespace BRASATEC.Data
{
    /// <summary>
    /// Marsaglia's xorshift128 generator (2003): four 32-bit words of state and a period of
    /// 2^128 - 1. Fast and small, for the many short seeded streams of a simulation.
    /// </summary>
    public class XorShiftRandomGenerator : RandomNumberGeneratorBase
    {
        private uint x, y, z, w;

        /// <summary>
        /// Starts from Marsaglia's published state.
        /// </summary>
        public XorShiftRandomGenerator()
        {
            Seed(123456789);
        }

        /// <summary>
        /// The seed replaces the first word; the others restart from the published state, so the
        /// state is never all zero.
        /// </summary>
        public override void Seed(int seed)
        {
            x = unchecked((uint)seed);
            y = 362436069U;
            z = 521288629U;
            w = 88675123U;
        }

        public override uint NextUInt32()
        {
            uint t = x ^ (x << 11);
            x = y;
            y = z;
            z = w;
            w = w ^ (w >> 19) ^ (t ^ (t >> 8));
            return w;
        }
    }
}
