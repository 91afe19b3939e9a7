using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using TubeSaver.Utility;

namespace TubeSaver.Models
{
    /// <summary>
    /// Downloads one byte range of a file into its place in the shared, pre-sized file, adding what
    /// it writes to the segment's BytesTransferred.
    /// </summary>
    public class DownloadSegment
    {
        private readonly SegmentInfo _info;
        private readonly string _address;
        private readonly string _savePath;

        /// <summary>
        /// The file at savePath must already exist at its full size, because it is opened with
        /// FileMode.Open.
        /// </summary>
        public DownloadSegment(SegmentInfo info, string address, string savePath)
        {
            _info = info;
            _address = address;
            _savePath = savePath;
            AuthenticationData = new AuthenticationData();
            DownloadStatus = DownloadStatus.Pending;
        }

        public AuthenticationData AuthenticationData { get; set; }

        public DownloadStatus DownloadStatus { get; private set; }

        /// <summary>
        /// Ends Completed, Paused when the token is cancelled, or Failed after MaxTryDownloadCount
        /// tries, each going on from what was written. It never throws: the owner reads the status.
        /// </summary>
        public async Task DownloadAsync(long from, long to, CancellationToken token)
        {
            DownloadStatus = DownloadStatus.Downloading;
            // Every retry resumes from position, not from the start of the range.
            var position = from;
            for (int tried = 1; ; tried++)
            {
                try
                {
                    using (var httpClient = HttpUtil.CreateHttpClient(AuthenticationData.CookieContainer, AuthenticationData.HttpHeaders))
                    {
                        var request = new HttpRequestMessage(HttpMethod.Get, _address);
                        // The range is inclusive: from 0 to 99 asks for 100 bytes.
                        request.Headers.Range = new RangeHeaderValue(position, to);
                        using (var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                        {
                            response.EnsureSuccessStatusCode();
                            using (var source = await response.Content.ReadAsStreamAsync())
                            using (var file = new FileStream(_savePath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                            {
                                file.Position = position;
                                var buffer = new byte[81920];
                                int read;
                                // Each read is capped at the bytes left, so extra data from the
                                // server never spills into the next segment. For example, with 100
                                // bytes left, at most 100 are read.
                                while (position <= to && (read = await source.ReadAsync(buffer, 0, (int)Math.Min(buffer.Length, to - position + 1), token)) > 0)
                                {
                                    await file.WriteAsync(buffer, 0, read);
                                    position += read;
                                    // Since each retry resumes from position, no byte is counted
                                    // twice.
                                    _info.BytesTransferred += read;
                                }
                            }
                        }
                    }

                    if (position > to)
                    {
                        DownloadStatus = DownloadStatus.Completed;
                        return;
                    }
                    // Thrown so the catch below counts an early end of the stream as a failed try.
                    throw new IOException("The connection ended before the segment was complete.");
                }
                catch (Exception) when (token.IsCancellationRequested)
                {
                    // Any exception after cancellation, including the cancellation itself, ends as
                    // Paused, not Failed.
                    DownloadStatus = DownloadStatus.Paused;
                    return;
                }
                catch (Exception ex)
                {
                    LogHelper.PrintLog($"Segment {_info.SegmentId} of \"{_savePath}\" failed at {position}, try {tried}. Exception: \r\n{ex}");
                    // Retries follow each other at once, with no delay between tries.
                    if (tried >= ConstantResource.MaxTryDownloadCount)
                    {
                        DownloadStatus = DownloadStatus.Failed;
                        return;
                    }
                }
            }
        }
    }
}
