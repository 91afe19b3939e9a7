using System;
using System.IO;
using System.Linq;
using System.Net;
using WebStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TubeSaver.Tests
{
    /// <summary>
    /// One stand-in for the whole run, serving the Pages folder; it is also the proxy of every http
    /// request the process makes, so addresses on fixed hosts are answered from Pages/host/path.
    /// </summary>
    public static class Web
    {
        public static readonly StandInServer Server;

        static Web()
        {
            Server = new StandInServer(Path.Combine(Path.GetDirectoryName(typeof(Web).Assembly.Location), "Pages"));
            Server.Start();
            var proxy = Server.BaseAddress.TrimEnd('/');
            WebRequest.DefaultWebProxy = new WebProxy(proxy);
            Environment.SetEnvironmentVariable("http_proxy", proxy);
        }

        public static string Url(string path)
        {
            return Server.BaseAddress + path;
        }

        public static string Write(string path, byte[] content)
        {
            var file = Path.Combine(Server.RootFolder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, content);
            return Url(path);
        }

        public static int Count(string requestLinePart)
        {
            return Server.Requests.Count(r => r.RequestLine.Contains(requestLinePart));
        }

        public static KeptRequest Last(string requestLinePart)
        {
            return Server.Requests.Last(r => r.RequestLine.Contains(requestLinePart));
        }
    }
}
