using System.Collections.Generic;
using System.IO;

namespace Lansatia.Base
{
    /// <summary>
    /// Owner of a set of BlobBindings: they share its pool of scratch streams (taken and returned
    /// under a lock on the pool).
    /// </summary>
    public class BlobStorage
    {
        internal readonly Stack<MemoryStream> _memoryStreams = new Stack<MemoryStream>();
    }
}
