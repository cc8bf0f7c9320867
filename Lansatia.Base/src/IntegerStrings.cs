using System.Globalization;

namespace Lansatia.Base
{
    public static class IntegerStrings
    {
        public static string ToString(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
