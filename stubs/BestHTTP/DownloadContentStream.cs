// Stand-in for Best HTTP's Best.HTTP.Response.DownloadContentStream (the library is not here): the
// queue of body segments that a response fills as they arrive and the caller takes or reads.
using System;
using System.Collections.Concurrent;
using System.IO;
using Best.HTTP.Shared.PlatformSupport.Memory;

namespace Best.HTTP.Response
{
    /// <summary>A response body that arrives piece by piece.</summary>
    public class DownloadContentStream : Stream
    {
        private readonly ConcurrentQueue<BufferSegment> segments = new ConcurrentQueue<BufferSegment>();
        private BufferSegment current = BufferSegment.Empty;
        private int currentPos;

        public DownloadContentStream(HTTPResponse response, long maxBuffered, IDownloadContentBufferAvailable bufferAvailableHandler)
        {
            Response = response;
            MaxBuffered = maxBuffered;
        }

        /// <summary>The response this body belongs to.</summary>
        public HTTPResponse Response { get; private set; }

        /// <summary>How many bytes may wait in the queue (kept, not enforced).</summary>
        public long MaxBuffered { get; private set; }

        /// <summary>True once the caller took the stream over; the response then leaves it alone.</summary>
        public bool IsDetached { get; set; }

        /// <summary>True once the whole body has arrived.</summary>
        public bool IsCompleted { get; private set; }

        /// <summary>True once disposed.</summary>
        public bool IsDisposed { get; private set; }

        /// <summary>Takes the oldest waiting segment, if any.</summary>
        public virtual bool TryTake(out BufferSegment segment)
        {
            return segments.TryDequeue(out segment);
        }

        /// <summary>Adds a segment that has arrived.</summary>
        public virtual void Write(BufferSegment segment)
        {
            if (!IsDisposed)
            {
                segments.Enqueue(segment);
            }
        }

        /// <summary>Marks the body as complete.</summary>
        internal void Complete()
        {
            IsCompleted = true;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>Reads what has arrived so far (0 when nothing waits).</summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = 0;
            while (read < count)
            {
                if (currentPos >= current.Count)
                {
                    if (!segments.TryDequeue(out current))
                    {
                        current = BufferSegment.Empty;
                        currentPos = 0;
                        break;
                    }
                    currentPos = 0;
                }
                int n = Math.Min(count - read, current.Count - currentPos);
                Array.Copy(current.Data, current.Offset + currentPos, buffer, offset + read, n);
                currentPos += n;
                read += n;
            }
            return read;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            IsDisposed = true;
            BufferSegment s;
            while (segments.TryDequeue(out s))
            {
            }
            base.Dispose(disposing);
        }
    }
}
