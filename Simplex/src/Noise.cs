using System;

namespace Simplex
{
    /// <summary>
    /// Classic simplex noise in one, two and three dimensions; every result lies in [-1, 1].
    /// </summary>
    public static class Noise
    {
        private static readonly byte[] Perm = BuildPermutation();

        private static byte[] BuildPermutation()
        {
            var source = new byte[256];
            for (var i = 0; i < 256; i++)
                source[i] = (byte)i;
            // A fixed shuffle, so the noise field is the same in every run.
            var random = new Random(1337);
            for (var i = 255; i > 0; i--)
            {
                var j = random.Next(i + 1);
                var t = source[i];
                source[i] = source[j];
                source[j] = t;
            }
            var perm = new byte[512];
            for (var i = 0; i < 512; i++)
                perm[i] = source[i & 255];
            return perm;
        }

        private static int FastFloor(float x)
        {
            return x > 0 ? (int)x : (int)x - 1;
        }

        private static float Grad(int hash, float x)
        {
            var h = hash & 15;
            var grad = 1.0f + (h & 7);
            if ((h & 8) != 0)
                grad = -grad;
            return grad * x;
        }

        private static float Grad(int hash, float x, float y)
        {
            var h = hash & 7;
            var u = h < 4 ? x : y;
            var v = h < 4 ? y : x;
            return ((h & 1) != 0 ? -u : u) + ((h & 2) != 0 ? -2.0f * v : 2.0f * v);
        }

        private static float Grad(int hash, float x, float y, float z)
        {
            var h = hash & 15;
            var u = h < 8 ? x : y;
            var v = h < 4 ? y : h == 12 || h == 14 ? x : z;
            return ((h & 1) != 0 ? -u : u) + ((h & 2) != 0 ? -v : v);
        }

        public static float Generate(float x)
        {
            var i0 = FastFloor(x);
            var i1 = i0 + 1;
            var x0 = x - i0;
            var x1 = x0 - 1.0f;

            var t0 = 1.0f - x0 * x0;
            t0 *= t0;
            var n0 = t0 * t0 * Grad(Perm[i0 & 255], x0);

            var t1 = 1.0f - x1 * x1;
            t1 *= t1;
            var n1 = t1 * t1 * Grad(Perm[i1 & 255], x1);

            return Clamp(0.395f * (n0 + n1));
        }

        public static float Generate(float x, float y)
        {
            const float F2 = 0.366025403f; // (sqrt(3) - 1) / 2
            const float G2 = 0.211324865f; // (3 - sqrt(3)) / 6

            var s = (x + y) * F2;
            var i = FastFloor(x + s);
            var j = FastFloor(y + s);
            var t = (i + j) * G2;
            var x0 = x - (i - t);
            var y0 = y - (j - t);

            int i1, j1;
            if (x0 > y0) { i1 = 1; j1 = 0; }
            else { i1 = 0; j1 = 1; }

            var x1 = x0 - i1 + G2;
            var y1 = y0 - j1 + G2;
            var x2 = x0 - 1.0f + 2.0f * G2;
            var y2 = y0 - 1.0f + 2.0f * G2;

            var ii = i & 255;
            var jj = j & 255;

            float n0 = 0, n1 = 0, n2 = 0;
            var t0 = 0.5f - x0 * x0 - y0 * y0;
            if (t0 > 0) { t0 *= t0; n0 = t0 * t0 * Grad(Perm[ii + Perm[jj]], x0, y0); }
            var t1 = 0.5f - x1 * x1 - y1 * y1;
            if (t1 > 0) { t1 *= t1; n1 = t1 * t1 * Grad(Perm[ii + i1 + Perm[jj + j1]], x1, y1); }
            var t2 = 0.5f - x2 * x2 - y2 * y2;
            if (t2 > 0) { t2 *= t2; n2 = t2 * t2 * Grad(Perm[ii + 1 + Perm[jj + 1]], x2, y2); }

            return Clamp(40.0f * (n0 + n1 + n2));
        }

        public static float Generate(float x, float y, float z)
        {
            const float F3 = 1.0f / 3.0f;
            const float G3 = 1.0f / 6.0f;

            var s = (x + y + z) * F3;
            var i = FastFloor(x + s);
            var j = FastFloor(y + s);
            var k = FastFloor(z + s);
            var t = (i + j + k) * G3;
            var x0 = x - (i - t);
            var y0 = y - (j - t);
            var z0 = z - (k - t);

            int i1, j1, k1, i2, j2, k2;
            if (x0 >= y0)
            {
                if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
                else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
                else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
            }
            else
            {
                if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
                else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
                else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
            }

            var x1 = x0 - i1 + G3;
            var y1 = y0 - j1 + G3;
            var z1 = z0 - k1 + G3;
            var x2 = x0 - i2 + 2.0f * G3;
            var y2 = y0 - j2 + 2.0f * G3;
            var z2 = z0 - k2 + 2.0f * G3;
            var x3 = x0 - 1.0f + 3.0f * G3;
            var y3 = y0 - 1.0f + 3.0f * G3;
            var z3 = z0 - 1.0f + 3.0f * G3;

            var ii = i & 255;
            var jj = j & 255;
            var kk = k & 255;

            float n0 = 0, n1 = 0, n2 = 0, n3 = 0;
            var t0 = 0.6f - x0 * x0 - y0 * y0 - z0 * z0;
            if (t0 > 0) { t0 *= t0; n0 = t0 * t0 * Grad(Perm[ii + Perm[jj + Perm[kk]]], x0, y0, z0); }
            var t1 = 0.6f - x1 * x1 - y1 * y1 - z1 * z1;
            if (t1 > 0) { t1 *= t1; n1 = t1 * t1 * Grad(Perm[ii + i1 + Perm[jj + j1 + Perm[kk + k1]]], x1, y1, z1); }
            var t2 = 0.6f - x2 * x2 - y2 * y2 - z2 * z2;
            if (t2 > 0) { t2 *= t2; n2 = t2 * t2 * Grad(Perm[ii + i2 + Perm[jj + j2 + Perm[kk + k2]]], x2, y2, z2); }
            var t3 = 0.6f - x3 * x3 - y3 * y3 - z3 * z3;
            if (t3 > 0) { t3 *= t3; n3 = t3 * t3 * Grad(Perm[ii + 1 + Perm[jj + 1 + Perm[kk + 1]]], x3, y3, z3); }

            return Clamp(32.0f * (n0 + n1 + n2 + n3));
        }

        private static float Clamp(float value)
        {
            return value < -1f ? -1f : value > 1f ? 1f : value;
        }
    }
}
