using System.Text;

namespace Lansatia.Base
{
    public static class EncodingUtf8NoBom
    {
        public static readonly Encoding Utf8NoBom = new UTF8Encoding(false);
    }
}
