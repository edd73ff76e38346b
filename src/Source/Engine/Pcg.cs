namespace WelveRex.Source.Engine
{
    /// <summary>
    /// PCG32 (XSH RR) random generator: 64-bit state, 32-bit output. The same seed always gives
    /// the same sequence.
    /// </summary>
    public class Pcg
    {
        private const ulong Multiplier = 6364136223846793005UL;
        private const ulong Increment = 1442695040888963407UL;

        private ulong mState;

        public Pcg(int seed)
        {
            NextUInt();
            mState += (uint)seed;
            NextUInt();
        }

        public uint NextUInt()
        {
            ulong old = mState;
            mState = old * Multiplier + Increment;
            uint xorShifted = (uint)(((old >> 18) ^ old) >> 27);
            int rot = (int)(old >> 59);
            return (xorShifted >> rot) | (xorShifted << (-rot & 31));
        }

        /// <summary>
        /// Uniform in [minInclusive, maxExclusive); draws below the threshold are rejected so no
        /// value is favoured.
        /// </summary>
        public int Next(int minInclusive, int maxExclusive)
        {
            uint range = (uint)(maxExclusive - minInclusive);
            uint threshold = (0u - range) % range;
            while (true)
            {
                uint r = NextUInt();
                if (r >= threshold)
                {
                    return minInclusive + (int)(r % range);
                }
            }
        }
    }
}
