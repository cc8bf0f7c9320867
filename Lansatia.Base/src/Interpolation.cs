namespace Lansatia.Base
{
    public static class Interpolation
    {
        /// <summary>
        ///     Limits value to the range min..max, both ends included.
        /// </summary>
        public static double Clamp(double value, double min, double max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }
    }
}
