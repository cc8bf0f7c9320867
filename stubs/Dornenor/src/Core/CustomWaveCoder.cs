// Stand-in for the game's audio codec in its core library (Dornenor.dll). Declared with just the
// member the content builder calls; the encoding is filled in with the .wav issue (issue 7), until
// then it throws NotImplementedException.
using System;
using System.IO;

namespace Dornenor
{
    public static class CustomWaveCoder
    {
        public static MemoryStream Encode(MemoryStream wave)
        {
            throw new NotImplementedException("Audio codec stand-in: filled in with issue 7");
        }
    }
}
