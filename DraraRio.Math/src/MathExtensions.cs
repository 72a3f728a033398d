/*
 * Clamps values of each built-in integer, floating-point and decimal type into a range, and hands
 * out random integer noise from one shared generator. InitNoise creates the generator lazily.
 * Until InitNoise has been called, GetNoiseINT returns 0 for every input, so callers must
 * initialise first to get any noise.
 */
using System;

namespace DraraRio.Math
{
    public static class MathExtensions
    {
        /// <summary>
        /// Takes the smaller of x and b, then the larger of that and a. With a 2 and b 10, x 15
        /// gives 10 and x 1 gives 2. If a exceeds b the result is always a. Each overload below
        /// works the same way for its own type.
        /// </summary>
        public static byte Bound(this byte x, byte a, byte b)
        {
            return System.Math.Max(a, System.Math.Min(b, x));
        }

        public static decimal Bound(this decimal x, decimal a, decimal b)
        {
            return System.Math.Max(a, System.Math.Min(b, x));
        }

        public static double Bound(this double x, double a, double b)
        {
            return System.Math.Max(a, System.Math.Min(b, x));
        }

        public static float Bound(this float x, float a, float b)
        {
            return System.Math.Max(a, System.Math.Min(b, x));
        }

        public static int Bound(this int x, int a, int b)
        {
            return System.Math.Max(a, System.Math.Min(b, x));
        }

        public static long Bound(this long x, long a, long b)
        {
            return System.Math.Max(a, System.Math.Min(b, x));
        }

        public static sbyte Bound(this sbyte x, sbyte a, sbyte b)
        {
            return System.Math.Max(a, System.Math.Min(b, x));
        }

        public static short Bound(this short x, short a, short b)
        {
            return System.Math.Max(a, System.Math.Min(b, x));
        }

        public static uint Bound(this uint x, uint a, uint b)
        {
            return System.Math.Max(a, System.Math.Min(b, x));
        }

        public static ulong Bound(this ulong x, ulong a, ulong b)
        {
            return System.Math.Max(a, System.Math.Min(b, x));
        }

        public static ushort Bound(this ushort x, ushort a, ushort b)
        {
            return System.Math.Max(a, System.Math.Min(b, x));
        }

        /// <summary>
        /// Shared by all callers and null until InitNoise runs. InitNoise leaves an existing
        /// instance alone, so repeated calls keep one sequence going.
        /// </summary>
        static private Random random;
        public enum NoiseType
        {
            Uniform = 0,
            WhiteLinearNoise = 1
        }
        static public void InitNoise()
        {
            if (random == null)
            {
                random = new Random();
            }
        }
        /// <summary>
        /// For Uniform and WhiteLinearNoise, returns an integer in [0, sigma), so sigma 10 gives 0 to 9 and sigma 0
        /// gives 0. A negative sigma makes Random.Next throw.
        /// </summary>
        static public int GetNoiseINT(NoiseType type, int sigma)
        {
            if (random == null)
                return 0;
            // Both named noise types draw the same way. Any other enum value falls through to 0.
            switch (type)
            {
                case NoiseType.Uniform:
                case NoiseType.WhiteLinearNoise:
                    return random.Next(sigma);
            }
            return 0;
        }
    }
}
