/*
 * Sends one or many prepared hits to the fixed debug collect address in RequestUrl and returns the
 * server's response body as text. SendHit and SendMultiHits choose a path by SendMethod. The
 * single-hit paths pass each payload's PlainData straight through, while the multi-hit paths first
 * join all hits into one newline-separated string. Each core sender creates its own HttpClient,
 * applies the caller's headers, sends the request and calls EnsureSuccessStatusCode. A non-success
 * status or a transport error therefore reaches the caller as an exception, not as a return value.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using FendeVia.GoogleAnalytics.Core.PayloadData;

namespace FendeVia.GoogleAnalytics.Core
{
    /// <summary>
    /// This class could be used to validate the payload data before committing the hit to server.
    /// </summary>
    public static class HitTrackingValidator
    {
        /// <summary>
        /// Only SendMethod.Post takes the POST path; every other value falls through to GET.
        /// </summary>
        public async static Task<string> SendHit(SendMethod method, PayloadDataBase payloadData, IEnumerable<KeyValuePair<string, string>> httpHeaders = null)
        {
            if (method == SendMethod.Post)
            {
                return await SendHitViaPost(payloadData, httpHeaders);
            }

            return await SendHitViaGet(payloadData, httpHeaders);
        }

        public async static Task<string> SendMultiHits(SendMethod method, IEnumerable<PayloadDataBase> payloadDataList, IEnumerable<KeyValuePair<string, string>> httpHeaders = null)
        {
            if (method == SendMethod.Post)
            {
                return await SendMultiHitsViaPost(payloadDataList, httpHeaders);
            }

            return await SendMultiHitsViaGet(payloadDataList, httpHeaders);
        }

        /// <summary>
        /// Set once by the static constructor; the private setter stops outside code from changing
        /// the address.
        /// </summary>
        public static string RequestUrl { get; private set; }

        static HitTrackingValidator()
        {
            RequestUrl = "https://www.google-analytics.com/debug/collect";
        }
        
        private async static Task<string> SendHitViaPost(PayloadDataBase payloadData, IEnumerable<KeyValuePair<string, string>> httpHeaders = null)
        {
            return await SendHitsViaPostCore(payloadData.PlainData, httpHeaders);
        }

        private async static Task<string> SendMultiHitsViaPost(IEnumerable<PayloadDataBase> payloadDataList, IEnumerable<KeyValuePair<string, string>> httpHeaders = null)
        {
            return await SendHitsViaPostCore(ProduceMutilHitsData(payloadDataList), httpHeaders);
        }

        private async static Task<string> SendHitsViaPostCore(string payloadData, IEnumerable<KeyValuePair<string, string>> httpHeaders = null)
        {
            // A new HttpClient is created and disposed on each call, so the headers applied below
            // affect only this request.
            using (var client = new HttpClient())
            {
                // SetHttpHeaders ignores a null or empty header list, so no check is needed here.
                client.SetHttpHeaders(httpHeaders);

                var requestMessage = new HttpRequestMessage(HttpMethod.Post, RequestUrl);
                // A StringContent with no encoding or media type given sends the payload in the
                // body as UTF-8 text/plain.
                requestMessage.Content = new StringContent(payloadData);

                var response = await client.SendAsync(requestMessage);
                // Any non-2xx status throws HttpRequestException here, and nothing in this class
                // catches it.
                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsStringAsync();
            }
        }

        private async static Task<string> SendHitViaGet(PayloadDataBase payloadData, IEnumerable<KeyValuePair<string, string>> httpHeaders = null)
        {
            return await SendHitsViaGetCore(payloadData.PlainData, httpHeaders);
        }

        private async static Task<string> SendMultiHitsViaGet(IEnumerable<PayloadDataBase> payloadDataList, IEnumerable<KeyValuePair<string, string>> httpHeaders = null)
        {
            return await SendHitsViaPostCore(ProduceMutilHitsData(payloadDataList), httpHeaders);
        }

        private async static Task<string> SendHitsViaGetCore(string payloadData, IEnumerable<KeyValuePair<string, string>> httpHeaders = null)
        {
            using (var client = new HttpClient())
            {
                client.SetHttpHeaders(httpHeaders);

                var requestUri = new Uri(string.Format("{0}?{1}", RequestUrl, payloadData));
                var requestMessage = new HttpRequestMessage(HttpMethod.Get, requestUri);

                var response = await client.SendAsync(requestMessage);
                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Joins the hits one per line with AppendLine and keeps the trailing newline: hits a=1 and
        /// b=2 give a=1, newline, b=2, newline. An empty sequence gives an empty string, and a null
        /// sequence throws from ToList.
        /// </summary>
        private static string ProduceMutilHitsData(IEnumerable<PayloadDataBase> payloadData)
        {
            var payloadDataBuilder = new StringBuilder();
            payloadData.ToList().ForEach(pd => payloadDataBuilder.AppendLine(pd.PlainData));

            return payloadDataBuilder.ToString();
        }
    }
}
