using System;
using System.IO;

namespace Allabex.ASP.Core.IO
{
    /// <summary>
    /// Обертка над потоком, сообщающая о ходе чтения и записи данных.
    /// </summary>
    /// <remarks>
    /// SetLength does not change the wrapped stream: it records the expected total, which the
    /// progress events use to compute the percent. Until it is set, the wrapped stream's length is
    /// used when it has one.
    /// </remarks>
    public class ProgressStream : Stream
    {
        private readonly Stream stream;
        private readonly bool leaveOpen;
        private long? length;
        private long current;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ProgressStream"/>.
        /// </summary>
        /// <param name="stream">Поток данных.</param>
        /// <param name="leaveOpen">Не закрывать поток <paramref name="stream"/> при закрытии обертки.</param>
        public ProgressStream(Stream stream, bool leaveOpen)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            this.stream = stream;
            this.leaveOpen = leaveOpen;
        }

        /// <summary>
        /// Возникает после чтения очередной порции данных.
        /// </summary>
        public event EventHandler<StreamProgressEventArgs> ReadProgress;

        /// <summary>
        /// Возникает после записи очередной порции данных.
        /// </summary>
        public event EventHandler<StreamProgressEventArgs> WriteProgress;

        public override bool CanRead { get { return stream.CanRead; } }
        public override bool CanSeek { get { return stream.CanSeek; } }
        public override bool CanWrite { get { return stream.CanWrite; } }

        public override long Length
        {
            get { return length ?? stream.Length; }
        }

        public override long Position
        {
            get { return stream.Position; }
            set { stream.Position = value; }
        }

        public override void SetLength(long value)
        {
            // A negative value (e.g. a missing Content-Length) leaves the total unknown.
            length = value >= 0 ? value : (long?)null;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = stream.Read(buffer, offset, count);
            current += read;
            if (read > 0 && ReadProgress != null)
                ReadProgress(this, new StreamProgressEventArgs(ExpectedLength(), read, current));
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
            current += count;
            if (WriteProgress != null)
                WriteProgress(this, new StreamProgressEventArgs(ExpectedLength(), count, current));
        }

        public override void Flush()
        {
            stream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return stream.Seek(offset, origin);
        }

        private long ExpectedLength()
        {
            return length ?? (stream.CanSeek ? stream.Length : -1);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !leaveOpen)
                stream.Dispose();
            base.Dispose(disposing);
        }
    }
}
