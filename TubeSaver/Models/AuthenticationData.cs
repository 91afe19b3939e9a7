using System.Collections.Generic;
using System.Net;

namespace TubeSaver.Models
{
    /// <summary>
    /// The cookies and headers a site wants on every request for its streams.
    /// </summary>
    public class AuthenticationData
    {
        public CookieContainer CookieContainer { get; set; }

        public IEnumerable<KeyValuePair<string, string>> HttpHeaders { get; set; }
    }
}
