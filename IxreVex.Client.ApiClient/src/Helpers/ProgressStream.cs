using IxreVex.Client.Common.Helpers;

namespace IxreVex.Client.ApiClient.Helpers
{
    /// <summary>
    /// A read-only wrapper around a response body that reports, as a percentage of totalLength,
    /// how much has been read. With an unknown length (-1) or no callback nothing is reported.
    /// </summary>
    public class ProgressStream : Stream
    {
        private readonly Stream _inner;
        private readonly long _totalLength;
        private readonly Action<int> _progressCallback;
        private long _bytesRead;

        public ProgressStream(Stream inner, long totalLength, Action<int> progressCallback)
        {
            _inner = inner;
            _totalLength = totalLength;
            _progressCallback = progressCallback;
        }

        public override bool CanRead => _inner.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => _totalLength >= 0 ? _totalLength : _inner.Length;
        public override long Position
        {
            get => _bytesRead;
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return Report(_inner.Read(buffer, offset, count));
        }

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            return Report(await _inner.ReadAsync(buffer, cancellationToken));
        }

        private int Report(int read)
        {
            _bytesRead += read;
            if (_totalLength > 0)
            {
                _progressCallback?.Invoke(PercentageCalculator.CalculateProgressPercentage(_bytesRead, _totalLength));
            }
            return read;
        }

        public override void Flush() => _inner.Flush();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
