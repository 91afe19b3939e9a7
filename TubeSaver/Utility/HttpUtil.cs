/*
 * Wraps HttpClient for simple GET requests, form posts and multipart file uploads, each creating
 * and disposing its own client. It also builds clients the caller keeps, with an optional cookie
 * container and extra headers. Responses come back as body strings, and only the file upload
 * checks the status code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace TubeSaver.Utility
{
    static class HttpUtil
    {
        /// <summary>
        /// Returns the response body whatever the status code. Network failures surface as
        /// exceptions from the awaited task.
        /// </summary>
        public static async Task<string> GetAsync(string url)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(url);
                return await response.Content.ReadAsStringAsync();
            }
        }

        public static async Task<string> PostDataAsyc(string url, Dictionary<string, string> parameters, Dictionary<string, string> headers = null)
        {
            using (var client = new HttpClient())
            {
                // DefaultRequestHeaders.Add validates each header and throws for malformed names
                // or content headers such as Content-Type.
                if (headers != null)
                {
                    foreach (var item in headers)
                    {
                        client.DefaultRequestHeaders.Add(item.Key, item.Value);
                    }
                }

                using (var content = new FormUrlEncodedContent(parameters))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

                    return await (await client.PostAsync(url, content)).Content.ReadAsStringAsync();
                }
            }
        }

        public static async Task<string> PostFileAsync(string url, string filePath, Dictionary<string, string> parameters, Dictionary<string, string> headers)
        {
            using (var client = new HttpClient())
            {
                // headers must not be null here, because it is enumerated without a check.
                foreach (var item in headers)
                {
                    client.DefaultRequestHeaders.Add(item.Key, item.Value);
                }

                var encoding = Encoding.UTF8;

                // A fresh boundary is made for each request: ten dashes, then the GUID as 32 hex
                // digits with no hyphens.
                var boundary = string.Format("----------{0:N}", Guid.NewGuid());

                using (var multipartContent = new MultipartFormDataContent(boundary))
                {
                    foreach (var item in parameters)
                    {
                        // Each parameter becomes its own form part, named by its key, with the
                        // value encoded as UTF-8 bytes.
                        var content = new ByteArrayContent(encoding.GetBytes(item.Value));
                        multipartContent.Add(content, item.Key);
                    }

                    // The file stays open until the response has been read, because the content
                    // streams from it while the request is sent. It is only read, and others may
                    // keep it open meanwhile.
                    using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        var fileContent = new StreamContent(fs);
                        fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                       
                        // The file part is always named "file", and no file name is sent with it.
                        multipartContent.Add(fileContent, "file");
                        var httpResponseMessage = await client.PostAsync(url, multipartContent);
                        // A non-success status throws HttpRequestException before the body is
                        // read.
                        httpResponseMessage.EnsureSuccessStatusCode();

                        return await httpResponseMessage.Content.ReadAsStringAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Uses TryAddWithoutValidation, so a header that cannot be added is skipped rather than
        /// throwing. Any other exception is written to the console, and headers added before it are
        /// kept.
        /// </summary>
        public static void SetHttpHeaders(HttpClient httpClient, IEnumerable<KeyValuePair<string, string>> httpHeaders)
        {
            try
            {
                if (httpHeaders == null)
                    return;

                foreach (var httpHeader in httpHeaders)
                {
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation(httpHeader.Key, httpHeader.Value);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Uses a handler with the given cookie container when one is supplied, so cookies persist
        /// across this client's requests. The caller owns the returned client and must dispose it.
        /// </summary>
        public static System.Net.Http.HttpClient CreateHttpClient(System.Net.CookieContainer cookieContainer, IEnumerable<KeyValuePair<string, string>> httpHeaders)
        {
            System.Net.Http.HttpClient httpClient = null;
            if (cookieContainer != null)
            {
                httpClient = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler() { CookieContainer = cookieContainer });
            }
            else
            {
                httpClient = new System.Net.Http.HttpClient();
            }

            SetHttpHeaders(httpClient, httpHeaders);
            return httpClient;
        }
    }
}
