namespace BRASATEC.Data
{
    /// <summary>
    /// A seedable source of uniform random numbers. The same seed gives the same sequence.
    /// </summary>
    public interface IRandomNumberGenerator
    {
        void Seed(int seed);

        /// <summary>
        /// A uniform 32-bit value.
        /// </summary>
        uint NextUInt32();

        /// <summary>
        /// A uniform value in [0, max).
        /// </summary>
        double NextDouble(double max);

        /// <summary>
        /// A uniform integer in [0, max).
        /// </summary>
        int NextInt32(int max);
    }

    /// <summary>
    /// Derives the double and integer draws from the 32-bit draws of a generator.
    /// </summary>
    public abstract class RandomNumberGeneratorBase : IRandomNumberGenerator
    {
        public abstract void Seed(int seed);

        public abstract uint NextUInt32();

        /// <summary>
        /// 53 random bits from two 32-bit draws, scaled to [0, max).
        /// </summary>
        public double NextDouble(double max)
        {
            ulong a = NextUInt32() >> 5;
            ulong b = NextUInt32() >> 6;
            return (a * 67108864.0 + b) * (1.0 / 9007199254740992.0) * max;
        }

        public int NextInt32(int max)
        {
            return (int)(NextDouble(1.0) * max);
        }
    }
}
