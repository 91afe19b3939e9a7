/*
 * Posts or gets hits to the live collect address and reports each outcome as a SendingHitResult
 * instead of returning the server's reply. SendHit and SendMultiHits choose a path by SendMethod,
 * and the multi-hit paths first join every hit's PlainData into one newline-separated string. The
 * two core senders do the HTTP work. Headers passed to a call replace the instance's HttpHeaders
 * for that call; the two lists are never merged. Any exception raised while building, sending or
 * checking the status is caught and returned with Success false, or rethrown when
 * ThrowExceptionWhenError is set.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using FendeVia.GoogleAnalytics.Core.PayloadData;

namespace FendeVia.GoogleAnalytics.Core
{
    public class HitsTracker
    {
        /// <summary>
        /// Default headers, used whenever a call passes null for httpHeaders; a null value here
        /// means no extra headers.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> HttpHeaders { get; set; }

        public string RequestUrl { get; private set; }

        /// <summary>
        /// False by default, so failures come back as a result object. When true, the caught
        /// exception is rethrown with its original stack.
        /// </summary>
        public bool ThrowExceptionWhenError { get; set; }

        public HitsTracker()
        {
            ThrowExceptionWhenError = false;
            // The live collect address, fixed for the instance; only this constructor sets it.
            RequestUrl = "https://www.google-analytics.com/collect";
        }

        public async Task<SendingHitResult> SendHit(SendMethod method, PayloadDataBase payloadData, IEnumerable<KeyValuePair<string, string>> httpHeaders = null)
        {
            if (method == SendMethod.Post)
            {
                return await SendHitViaPost(payloadData, httpHeaders);
            }

            return await SendHitViaGet(payloadData, httpHeaders);
        }

        public async Task<SendingHitResult> SendMultiHits(SendMethod method, IEnumerable<PayloadDataBase> payloadDataList, IEnumerable<KeyValuePair<string, string>> httpHeaders = null)
        {
            if (method == SendMethod.Post)
            {
                return await SendMultiHitsViaPost(payloadDataList, httpHeaders);
            }

            return await SendMultiHitsViaGet(payloadDataList, httpHeaders);
        }

        private async Task<SendingHitResult> SendHitViaPost(PayloadDataBase payloadData, IEnumerable<KeyValuePair<string, string>> httpHeaders = null)
        {
            return await SendHitsViaPostCore(payloadData.PlainData, httpHeaders);
        }

        private async Task<SendingHitResult> SendMultiHitsViaPost(IEnumerable<PayloadDataBase> payloadDataList, IEnumerable<KeyValuePair<string, string>> httpHeaders = null)
        {
            string payloadData = ProduceMutilHitsData(payloadDataList);
            return await SendHitsViaPostCore(payloadData, httpHeaders);
        }

        private async Task<SendingHitResult> SendHitsViaPostCore(string payloadData, IEnumerable<KeyValuePair<string, string>> httpHeaders = null)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // Only the POST sender sets a 10-second limit. A timeout surfaces as a
                    // TaskCanceledException, which the catch below turns into a failed result or
                    // rethrows.
                    client.Timeout = TimeSpan.FromSeconds(10);

                    // A non-null per-call list wins even when it is empty; in that case no headers
                    // are set at all and HttpHeaders is not used.
                    if (httpHeaders != null)
                    {
                        client.SetHttpHeaders(httpHeaders);
                    }
                    else
                    {
                        client.SetHttpHeaders(HttpHeaders);
                    }

                    var requestMessage = new HttpRequestMessage(HttpMethod.Post, RequestUrl);
                    requestMessage.Content = new StringContent(payloadData);

                    var response = await client.SendAsync(requestMessage);
                    // A non-2xx status throws here and is handled by the catch in the same way as
                    // a network error.
                    response.EnsureSuccessStatusCode();

                    // The response body is never read, so success means only a 2xx status; the
                    // payload string that was sent is echoed in the result.
                    return new SendingHitResult(true, payloadData, null);
                }
            }
            catch (Exception ex)
            {
                if (ThrowExceptionWhenError)
                {
                    throw;
                }

                return new SendingHitResult(false, payloadData, ex);
            }
        }

        private async Task<SendingHitResult> SendHitViaGet(PayloadDataBase payloadData, IEnumerable<KeyValuePair<string, string>> httpHeaders = null)
        {
            return await SendHitsViaGetCore(payloadData.PlainData, httpHeaders);
        }

        private async Task<SendingHitResult> SendMultiHitsViaGet(IEnumerable<PayloadDataBase> payloadDataList, IEnumerable<KeyValuePair<string, string>> httpHeaders = null)
        {
            var payloadData = ProduceMutilHitsData(payloadDataList);
            return await SendHitsViaPostCore(payloadData, httpHeaders);
        }

        private async Task<SendingHitResult> SendHitsViaGetCore(string payloadData, IEnumerable<KeyValuePair<string, string>> httpHeaders = null)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // This path sets no timeout, so the HttpClient default applies.
                    if (httpHeaders != null)
                    {
                        client.SetHttpHeaders(httpHeaders);
                    }
                    else
                    {
                        client.SetHttpHeaders(HttpHeaders);
                    }

                    var requestUri = new Uri(string.Format("{0}?{1}", RequestUrl, payloadData));
                    var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestUri);

                    var response = await client.SendAsync(requestMessage);
                    response.EnsureSuccessStatusCode();

                    return new SendingHitResult(true, payloadData, null);
                }
            }
            catch (Exception ex)
            { 
                if (ThrowExceptionWhenError)
                {
                    throw;
                }

                return new SendingHitResult(false, payloadData, ex);
            }
        }

        /// <summary>
        /// Puts one hit on each line with AppendLine and keeps the trailing newline. Empty input
        /// gives an empty string, and null input throws from ToList.
        /// </summary>
        private string ProduceMutilHitsData(IEnumerable<PayloadDataBase> payloadData)
        {
            var payloadDataBuilder = new StringBuilder();
            payloadData.ToList().ForEach(pd => payloadDataBuilder.AppendLine(pd.PlainData));

            return payloadDataBuilder.ToString();
        }
    }

    /// <summary>
    /// The outcome of one send: the success flag, the exact payload text that was sent, and the
    /// exception on failure (null on success).
    /// </summary>
    public sealed class SendingHitResult
    {
        public bool Success { get; set; }

        public string PayloadData { get; set; }

        public Exception Exception { get; set; }

        public SendingHitResult() { }

        public SendingHitResult(bool success, string payloadData, Exception exception)
        {
            Success = success;
            PayloadData = payloadData;
            Exception = exception;
        }

        public override string ToString()
        {
            // Builds brace-wrapped text with CRLF line breaks. Success prints as True or False,
            // and the payload and exception text are inserted as they are, with no quotes or
            // escaping; a missing exception gives an empty value.
            return string.Format("{{\r\n  \"success\":{0},\r\n  \"payloaddata\":{1},\r\n  \"exception\":{2}\r\n}}",
                Success, PayloadData, Exception == null ? "" : Exception.ToString());
        }
    }
}
