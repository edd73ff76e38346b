using System;

namespace WelveRex {
	/// <summary>
	/// Xorshift generator with a 128-bit state (x, y, z, w). The same seed always reproduces the
	/// same sequence. The NextBytes scratch buffer is static and shared by every instance.
	/// </summary>
	public class THFastRandom {
		public THFastRandom() {
			Reinitialise(Environment.TickCount);
		}

		public THFastRandom(int seed) {
			Reinitialise(seed);
		}

		public const Int32 CONSTANT_SEED = 1934232355;

		/// <summary>
		/// 1/2^31 maps a 31-bit value into [0, 1). REAL_UNIT_UINT is 1/2^32, for a full 32-bit
		/// value.
		/// </summary>
		private const double REAL_UNIT_INT = 1.0 / (0x7FFFFFFF + 1.0);
		private const double REAL_UNIT_UINT = 1.0 / (0xFFFFFFFF + 1.0);

		private const UInt32 Y = 842502087;
		private const UInt32 Z = 3579807591;
		private const UInt32 W = 273326509;

		private UInt32 x;
		private UInt32 y;
		private UInt32 z;
		private UInt32 w;

		private Int32 mSeed;

		/// <summary>
		/// Only x takes the seed. y, z and w reset to fixed nonzero constants, so the state is
		/// never all zero, which would make xorshift output only zeros.
		/// </summary>
		internal void Reinitialise(int seed) {
			x = (UInt32)seed;
			y = Y;
			z = Z;
			w = W;
			mSeed = seed;
		}

		public Int32 GetSeed() {
			return mSeed;
		}

		private static uint[] mScratch = new uint[1024 * 1024];

		/// <summary>
		/// Result is in [0, int.MaxValue). A masked value equal to int.MaxValue is redrawn, which
		/// advances the state once more.
		/// </summary>
		public Int32 Next() {
			UInt32 t = x ^ (x << 11);
			x = y; y = z; z = w;
			UInt32 result = (w = w ^ (w >> 19) ^ (t ^ (t >> 8)));
			UInt32 final = (result & 0x7FFFFFFF);
			if (final == (UInt32)0x7FFFFFFF) {
				return Next();
			}
			return (Int32)(final);
		}

		/// <summary>
		/// Result is in [0, upperBound), and upperBound 0 always gives 0. Example: raw 0x40000000 ×
		/// 2^-31 = 0.5, then × 10 gives 5.
		/// </summary>
		public Int32 Next(Int32 upperBound) {
			if (upperBound < 0) {
				throw new ArgumentOutOfRangeException("upperBound", "upperBound must be >=0");
			}

			UInt32 t = (x ^ (x << 11));
			x = y; y = z; z = w;

			// The explicit int cast before the first multiplication gives better performance.
			// See comments in NextDouble.
			return (Int32)(REAL_UNIT_INT * (Int32)(0x7FFFFFFF & (w = w ^ (w >> 19) ^ (t ^ (t >> 8)))) * upperBound);
		}

		public Int32 Next(Int32 lowerBound, Int32 upperBound) {
			if (lowerBound > upperBound) {
				throw new ArgumentOutOfRangeException("upperBound", "upperBound must be >=lowerBound");
			}

			UInt32 t = (x ^ (x << 11));
			x = y; y = z; z = w;

			// The explicit int cast before the first multiplication gives better performance.
			// See comments in NextDouble.
			Int32 range = upperBound - lowerBound;
			// A negative range means upperBound - lowerBound overflowed Int32, for example
			// lowerBound int.MinValue with upperBound 1.
			if (range < 0) {
				// If range is <0 then an overflow has occured and must resort to using long integer arithmetic instead (slower).
				// We also must use all 32 bits of precision, instead of the normal 31, which again is slower.  
				return lowerBound + (Int32)(REAL_UNIT_UINT * (double)(w = w ^ (w >> 19) ^ (t ^ (t >> 8))) * ((long)upperBound - (long)lowerBound));
			}

			// 31 bits of precision will suffice if range<=int.MaxValue. This allows us to cast to an int and gain
			// a little more performance.
			return lowerBound + (Int32)(REAL_UNIT_INT * (int)(0x7FFFFFFF & (w = w ^ (w >> 19) ^ (t ^ (t >> 8)))) * (range));
		}


		public double NextDouble() {
			UInt32 t = (x ^ (x << 11));
			x = y; y = z; z = w;

			// Here we can gain a 2x speed improvement by generating a value that can be cast to an int instead of the more easily available uint.
			// If we then explicitly cast to an int the compiler will then cast the int to a double to perform the multiplication, this final shift is faster than a ulong to double cast.  
			return REAL_UNIT_INT * (int)(0x7FFFFFFF & (w = w ^ (w >> 19) ^ (t ^ (t >> 8))));
		}

		public float NextFloat() {
			return (float)NextDouble();
		}

		public float NextFloat(float lowerBound, float upperBound) {
			return lowerBound + NextFloat() * (upperBound - lowerBound);
		}

		internal void NextBytes(byte[] buffer) {
			// Buffers needing more than 1024*1024 whole words return without being written.
			if (((buffer.Length >> 2) > mScratch.Length)) {
				return;
			}

			// The state is copied to locals and written back after the loop. Words fill the
			// scratch from the highest index down.
			UInt32 locX = x, locY = y, locZ = z, locW = w;
			for (int i = (buffer.Length >> 2) - 1; i >= 0; i--) {
				UInt32 t = (locX ^ (locX << 11));
				locX = locY; locY = locZ; locZ = locW;
				locW = locW ^ (locW >> 19) ^ (t ^ (t >> 8));
				mScratch[i] = locW;
			}
			Buffer.BlockCopy(mScratch, 0, buffer, 0, buffer.Length);
			x = locX; y = locY; z = locZ; w = locW;
		}

		public UInt32 NextUInt() {
			UInt32 t = (x ^ (x << 11));
			x = y; y = z; z = w;
			return (w = (w ^ (w >> 19)) ^ (t ^ (t >> 8)));
		}

		public Int32 NextInt() {
			UInt32 t = (x ^ (x << 11));
			x = y; y = z; z = w;
			return (0x7FFFFFFF & (Int32)(w = (w ^ (w >> 19)) ^ (t ^ (t >> 8))));
		}

		private uint bitBuffer;
		private uint bitMask = 1;
		/// <summary>
		/// One 32-bit draw serves 32 calls, reading bits from the most significant down. A clear
		/// bit gives true. The next draw happens once bit 0 has been used.
		/// </summary>
		public bool NextBool() {
			if (bitMask == 1) {
				UInt32 t = (x ^ (x << 11));
				x = y; y = z; z = w;
				bitBuffer = (w = w ^ (w >> 19) ^ (t ^ (t >> 8)));
				bitMask = 0x80000000;

				return ((bitBuffer & bitMask) == 0);
			}

			return (((bitBuffer & (bitMask >>= 1)) == 0));
		}
	}
}
