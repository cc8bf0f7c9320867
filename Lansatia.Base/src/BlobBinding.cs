/*
 * Keeps a Blob in sync with a file made of length-prefixed parts: the first part is the one Repack
 * writes with WriteFull, and each later part holds the output of one Flush. Load reads every part,
 * merges the later ones into the first, and then opens an exclusive append handle. After that,
 * Flush adds the blob's changes as a new part at the end. When the appended tail reaches twice the
 * first part plus 10000 bytes, Repack rewrites the file as a single part through AtomicFile.
 * Scratch memory streams come from a stack on the parent storage, which is locked around every
 * push and pop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Lansatia.Base
{
    public class BlobBinding
    {
        private readonly string _file;

        private Blob _blob;
        private FileStream _appendStream;
        /// <summary>
        /// Byte counts that feed ShouldRepack: the tail grows with every appended part and goes
        /// back to 0 after Repack.
        /// </summary>
        private long _firstPartLength;
        private long _tailLength;

        private bool _disposed;
        /// <summary>
        /// Owner whose _memoryStreams stack is shared by all bindings as a pool of scratch streams.
        /// </summary>
        private readonly BlobStorage _parent;
        
        public BlobBinding(string file, BlobStorage parent)
        {
            _file = file;
            _parent = parent;
        }

        public void Load()
        {
            if (_disposed)
                throw new ObjectDisposedException("BlobBinding");

            // A non-null append stream means Load has already run.
            if (_appendStream != null)
                throw new Exception("Already loaded.");

            if (!PathFacade.FileExists(_file))
            {
                // A missing file starts with an empty blob and never triggers a repack.
                _blob = BlobAllocator.Blob(true); // Empty new file.
            }
            else
            {
                bool mustRestore = false;
                BlobAllocator allocator = BlobAllocator.AcquireAllocator();
                try
                {
                    bool firstPart = true;
                    using (var fileStream = new FileStream(_file, FileMode.Open, FileAccess.Read, 
                        FileShare.Read))
                    {
                        while (fileStream.Remainder() > 0)
                        {
                            var blobStream = fileStream.ReadSubStream();
                            long length = blobStream.Length;
                            if (firstPart)
                            {
                                _firstPartLength = length;
                                firstPart = false;
                            }
                            else
                            {
                                _tailLength += length;
                            }

                            // Zero-length parts still count toward the lengths but are not read.
                            // The first non-empty part becomes _blob, and each later one is merged
                            // into it and then released.
                            if (length > 0)
                            {
                                Blob blob = allocator.NewBlob(false);
                                blob.Read(blobStream, allocator);
                                if (_blob == null)
                                {
                                    _blob = blob;
                                }
                                else
                                {
                                    _blob.MergeFrom(blob, allocator, false);
                                    Blob.Deallocate(ref blob, allocator);
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A file-in-use error is passed on with annotation. Any other failure is
                    // logged, the parts merged so far are kept, and the forced Repack rewrites the
                    // file from them.
                    if (FileUtil.IsFileInUseException(exception))
                    {
                        throw FileUtil.AnnotateInUseIOException(_file, exception as IOException);
                    }
                    Logger.LogException("Error loading BlobStorage " + _file, exception);
                    mustRestore = true;
                }
                finally
                {
                    BlobAllocator.ReleaseAllocator(ref allocator);
                }
                // If no part could be read, an empty blob is created so Get does not return null
                // after Load.
                if (_blob == null)
                    _blob = BlobAllocator.Blob(false);
                // Repack runs before OpenAppendStream, while this binding holds no handle on the
                // file.
                if (mustRestore || ShouldRepack(_firstPartLength, _tailLength))
                {
                    Repack();
                }
            }

            OpenAppendStream();
        }

        /// <summary>
        /// Opens the file for appending with FileShare.None, so other opens fail while the binding
        /// is loaded. Only the two listed HResult values are retried: the first failure starts a
        /// stopwatch and logs the lock holder once, then retries happen every 10 ms until
        /// AtomicFile.FileLockedRetryTimeout milliseconds have passed. After that the exception is
        /// rethrown, and any other failure is thrown at once.
        /// </summary>
        private void OpenAppendStream()
        {
            if (_appendStream != null)
            {
                throw new ArgumentException("_appendStream");
            }
            Stopwatch stopwatch = null;
            while (true)
            {
                try
                {
                    _appendStream = new FileStream(_file, FileMode.Append, FileAccess.Write,
                        FileShare.None, 1, FileOptions.SequentialScan);
                }
                catch (SystemException exception)
                {
                    if (exception.HResult != unchecked((int) 0x80070020) &&
                        exception.HResult != unchecked((int) 0x80070005))
                    {
                        throw;
                    }
                    if (stopwatch == null)
                    {
                        stopwatch = Stopwatch.StartNew();
                        Console.WriteLine("Failed to open file '" + _file + "' locked by: '" +
                                          FileUtil.DescribeWhoIsLocking(_file) + " retrying.");
                    }
                    else
                    {
                        if (stopwatch.ElapsedMilliseconds > AtomicFile.FileLockedRetryTimeout)
                        {
                            throw;
                        }
                    }
                    Thread.Sleep(10);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Returns the live blob itself, not a copy, so changes made to it are saved by the next
        /// Flush.
        /// </summary>
        public Blob Get()
        {
            if (_disposed) ThrowObjectDisposedException();
            return _blob;
        }

        private void ThrowObjectDisposedException() { throw new ObjectDisposedException("BlobBinding"); }

        /// <summary>
        /// Takes up to two pooled streams, creating new ones when the pool is short. Writes the
        /// whole blob with WriteFull, wraps it as one sub-stream and replaces the file. The first
        /// part length then equals the new file's length, the tail resets to 0, and both streams
        /// are emptied before they go back to the pool.
        /// </summary>
        private void Repack()
        {
            MemoryStream blobStream = null;
            MemoryStream tempStream = null;

            lock (_parent._memoryStreams)
            {
                if (_parent._memoryStreams.Count > 0)
                {
                    blobStream = _parent._memoryStreams.Pop();
                }
                if (_parent._memoryStreams.Count > 0)
                {
                    tempStream = _parent._memoryStreams.Pop();
                }
            }

            if (tempStream == null)
            {
                tempStream = new MemoryStream();
            }
            if (blobStream == null)
            {
                blobStream = new MemoryStream();
            }

            _blob.WriteFull(tempStream);
            tempStream.Seek(0L, SeekOrigin.Begin);
            blobStream.WriteSubStream(tempStream);
            blobStream.Seek(0L, SeekOrigin.Begin);
            AtomicFile.WriteStream(_file, blobStream);
            _firstPartLength = blobStream.Length;
            _tailLength = 0;

            blobStream.SetLength(0L);
            tempStream.SetLength(0L);

            lock (_parent._memoryStreams)
            {
                _parent._memoryStreams.Push(blobStream);
                _parent._memoryStreams.Push(tempStream);
            }
        }

        /// <summary>
        /// Requires a loaded binding that is not disposed, and returns early when HasChanges is
        /// false. ResetUpdated runs right after Write, so changes are marked as saved before their
        /// bytes reach the file.
        /// </summary>
        public void Flush()
        {
            if (_disposed)
                throw new ObjectDisposedException("BlobBinding");
            if (_appendStream == null)
                throw new NullReferenceException("_appendStream");

            if (_blob.HasChanges() == false)
                return;

            MemoryStream tempStream = null;
            lock (_parent._memoryStreams)
            {
                if (_parent._memoryStreams.Count > 0)
                {
                    tempStream = _parent._memoryStreams.Pop();
                }
            }
            if (tempStream == null)
            {
                tempStream = new MemoryStream();
            }
            // Eight bytes are reserved in front of the payload, so the length prefix can be placed
            // right before it without moving any data.
            const int prefixLength = 8;
            tempStream.SetLength(prefixLength);
            tempStream.Seek(prefixLength, SeekOrigin.Begin);
            _blob.Write(tempStream);
            _blob.ResetUpdated();
            long length = tempStream.Position - prefixLength;
            // If Write produced no bytes, nothing is appended, but the stream still goes back to
            // the pool.
            if (length != 0)
            {
                // The prefix is written once at offset 0 only to learn its size, temp, and then
                // written again so that it ends exactly at offset 8. With a 2-byte prefix and a
                // 300-byte payload, seek is 6, bytes 6 through 307 are appended, and the tail
                // grows by 302.
                tempStream.Position = 0L;
                tempStream.WriteVlqu((ulong) length);
                long temp = tempStream.Position;
                long seek = prefixLength - temp;
                tempStream.Seek(seek, SeekOrigin.Begin);
                tempStream.WriteVlqu((ulong) length);
                tempStream.Seek(seek, SeekOrigin.Begin);
                int offset = (int) tempStream.Seek(0L, SeekOrigin.Current);
                // GetBuffer exposes the stream's backing array, so the part is written without an
                // extra copy.
                byte[] buffer = tempStream.GetBuffer();
                _appendStream.Write(buffer, offset, (int) (temp + length));
                _appendStream.Flush();
                _tailLength += temp + length;
            }
            tempStream.SetLength(0L);
            lock (_parent._memoryStreams)
            {
                _parent._memoryStreams.Push(tempStream);
            }

            // ReSharper disable once InvertIf
            if (ShouldRepack(_firstPartLength, _tailLength))
            {
                // The exclusive append handle is closed before the file is replaced. It is
                // reopened in finally, so the binding stays usable even if Repack throws.
                _appendStream.Dispose();
                _appendStream = null;
                try
                {
                    Repack();
                }
                finally
                {
                    OpenAppendStream();
                }
            }
        }

        /// <summary>
        /// With a 5000-byte first part, the tail must reach 2*5000+10000 = 20000 bytes. An empty
        /// first part still needs a 10000-byte tail.
        /// </summary>
        private bool ShouldRepack(long firstPartLength, long tailLength)
        {
            return tailLength >= (firstPartLength * 2.0) + 10000.0;
        }

        /// <summary>
        /// A second call throws. Pending changes are flushed only if Load ran, and then
        /// Blob.Deallocate releases the blob and sets _blob to null.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                throw new ObjectDisposedException("BlobBinding");

            if (_appendStream != null)
            {
                Flush();
                _appendStream.Dispose();
                _appendStream = null;
            }

            if (_blob != null)
            {
                Blob.Deallocate(ref _blob);
            }

            _disposed = true;
        }
    }
}
