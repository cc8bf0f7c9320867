namespace Lansatia.Base
{
    /// <summary>Prime sizes for hash tables.</summary>
    public static class PrimeHelper
    {
        /// <summary>The smallest prime that is at least <paramref name="min"/>.</summary>
        public static int GetSizingPrime(int min)
        {
            var candidate = min < 3 ? 3 : min | 1;
            while (!IsPrime(candidate))
                candidate += 2;
            return candidate;
        }

        /// <summary>The next size to grow to: a prime of at least twice the size.</summary>
        public static int NextSizingPrime(int size)
        {
            return GetSizingPrime(size * 2 + 1);
        }

        private static bool IsPrime(int value)
        {
            for (var divisor = 3; (long)divisor * divisor <= value; divisor += 2)
                if (value % divisor == 0)
                    return false;
            return true;
        }
    }
}
