/*
 * Adds each header pair to the client's default request headers without format validation; a null
 * or empty list leaves the client unchanged.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Linq;

namespace FendeVia.GoogleAnalytics.Core
{
    public static class HttpUtil
    {
        public static void SetHttpHeaders(this HttpClient httpClient, IEnumerable<KeyValuePair<string, string>> httpHeaders)
        {
            if (httpHeaders == null || httpHeaders.ToArray().Length == 0)
            {
                return;
            }

            foreach (var httpHeaderPair in httpHeaders)
            {
                // The bool result is ignored, so any pair the header collection refuses is skipped
                // without notice.
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation(httpHeaderPair.Key, httpHeaderPair.Value);
            }
        }
    }
}
