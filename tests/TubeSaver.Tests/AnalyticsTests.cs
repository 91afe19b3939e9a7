/*
 * Checks the analytics layer against the query strings it builds and against an HTTP endpoint. A
 * theory pairs one payload object per hit type with its expected PlainData. Each payload is built
 * from fresh GeneralParameters and UserParameters, so the tracking id, hit type and client id come
 * first and the cache buster comes last. One test follows add, lookup and removal on a single
 * PayloadDataCompositor. The tracker tests set RequestUrl on HitsTracker and HitTrackingValidator
 * through reflection to point them at local paths, then read back through Web what each path
 * received. The last test drives the program's singleton tracker, whose results expose the payload
 * even when the send fails.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using FendeVia.GoogleAnalytics.Core;
using FendeVia.GoogleAnalytics.Core.Parameters;
using FendeVia.GoogleAnalytics.Core.PayloadData;
using TubeSaver.GoogleAnalytics;
using Xunit;

namespace TubeSaver.Tests
{
    public class AnalyticsTests
    {
        /// <summary>
        /// A new instance is built on every access, so no two payloads share one. The cache buster
        /// "z 1" appears percent-encoded as z=z%201 at the end of every expected string that uses
        /// it.
        /// </summary>
        private static GeneralParameters General { get { return new GeneralParameters("UA-1") { CacheBuster = "z 1" }; } }
        private static UserParameters User { get { return new UserParameters("c1"); } }
        /// <summary>
        /// The prefix every expected string shares; the hit type is appended right after t=.
        /// </summary>
        private const string Head = "v=1&tid=UA-1&t=";

        /// <summary>
        /// Each row pairs a payload with its exact query string. Values are percent-encoded, so "/a
        /// b" becomes %2Fa%20b and the "&amp;" in "you&amp;tube" becomes %26 instead of splitting
        /// the field. The expected order is the general fields, then the hit type, then cid, then
        /// the hit's own parameters, with z last.
        /// </summary>
        public static IEnumerable<object[]> Payloads()
        {
            yield return new object[] { new PageTrackingData(General, User, new ContentInformationParameters { DocumentPath = "/a b", DocumentTitle = "T" }),
                Head + "pageview&cid=c1&dp=%2Fa%20b&dt=T&z=z%201" };
            yield return new object[] { new AppScreenTrackingData(General, User, new ContentInformationParameters("Main"), new AppTrackingParameters { ApplicationName = "TS", ApplicationVersion = "1.0" }),
                Head + "screenview&cid=c1&cd=Main&an=TS&av=1.0&z=z%201" };
            yield return new object[] { new EventTrackingData(General, User, new EventTrackingParameters("Download", "you&tube") { Value = 3 }),
                Head + "event&cid=c1&ec=Download&ea=you%26tube&ev=3&z=z%201" };
            yield return new object[] { new ExceptionTrackingData(General, User, new ExceptionsParameters { Description = "Crash", IsFatal = BooleanFlag.False }),
                Head + "exception&cid=c1&exd=Crash&exf=0&z=z%201" };
            yield return new object[] { new SocialInteractionsTrackingData(General, User, new SocialInteractionsParameters("facebook", "like", "/v")),
                Head + "social&cid=c1&sn=facebook&sa=like&st=%2Fv&z=z%201" };
            yield return new object[] { new UserTimeTrackingData(General, User, new TimingParameters("load", "page", 0) { DnsTime = 5 }),
                Head + "timing&cid=c1&utc=load&utv=page&utt=0&dns=5&z=z%201" };
            yield return new object[] { new ECommerceTransactionTrackingData(General, User, new ECommerceTransactionParameters("T1") { TransactionRevenue = 12m }),
                Head + "transaction&cid=c1&ti=T1&tr=12&z=z%201" };
            yield return new object[] { new ECommerceItemTrackingData(General, User, new ECommerceItemParameters("Item", "T1") { ItemQuantity = 2 }),
                Head + "item&cid=c1&in=Item&iq=2&ti=T1&z=z%201" };
            // A session hit still carries t=pageview, and SessionState.End is written as sc=end.
            yield return new object[] { new SessionTrackingData(General, User, new SessionParameters { SessionControl = SessionState.End }),
                Head + "pageview&cid=c1&sc=end&z=z%201" };
            // Custom dimensions keyed by byte index become cd1 and cd2, and their values are
            // encoded too: "b&c=d e" becomes b%26c%3Dd%20e.
            yield return new object[] { new TubeSaverEventTrackingData(General, User, new AppTrackingParameters { ApplicationName = "TS" }, new SystemInfoParameters { UserLanguage = "en" },
                    new EventTrackingParameters("Lifecycle", "Start"), new CustomDimensionParameters(new Dictionary<byte, string> { { 1, "a" }, { 2, "b&c=d e" } })),
                Head + "event&cid=c1&an=TS&ul=en&ec=Lifecycle&ea=Start&cd1=a&cd2=b%26c%3Dd%20e&z=z%201" };
            // This GeneralParameters has no cache buster, so no z field appears. exd=Crash and
            // exf=1 appear even though no ExceptionsParameters is passed in; this payload type
            // supplies them itself.
            yield return new object[] { new TubeSaverExceptionTrackingData(new GeneralParameters("UA-1"), User, new AppTrackingParameters(), new SystemInfoParameters { JavaEnabled = BooleanFlag.True }),
                Head + "exception&cid=c1&je=1&exd=Crash&exf=1" };
        }

        /// <summary>
        /// PlainData is compared as a whole string, so both field order and encoding must match.
        /// </summary>
        [Theory]
        [MemberData(nameof(Payloads))]
        public void EachPayloadDataGivesTheQueryStringOfItsParameters(PayloadDataBase payload, string expected)
        {
            Assert.Equal(expected, payload.PlainData);
        }

        [Fact]
        public void CompositorIndexerAndDictionaryFollowItsParameters()
        {
            var compositor = new PayloadDataCompositor();
            var user = new UserParameters("c 1");
            compositor.Add(new GeneralParameters("UA-1"));
            compositor.Add(user);

            Assert.Equal("v=1&tid=UA-1&cid=c%201", compositor.ToString());
            Assert.Equal("c 1", compositor["cid"]);
            Assert.Null(compositor["uid"]);
            Assert.Equal(3, compositor.PayloadDataDictionary.Count);

            Assert.True(compositor.Remove(user));
            Assert.False(compositor.Remove(user));
            Assert.Equal("v=1&tid=UA-1", compositor.ToString());
            Assert.Null(compositor["cid"]);

            compositor.RemoveAt(0);
            Assert.Equal(string.Empty, compositor.ToString());
            Assert.Throws<IndexOutOfRangeException>(() => compositor.RemoveAt(0));
        }

        /// <summary>
        /// Sets RequestUrl through reflection so that hits go to the given path instead of the
        /// tracker's own address.
        /// </summary>
        private static HitsTracker TrackerAt(string path)
        {
            var tracker = new HitsTracker();
            typeof(HitsTracker).GetProperty("RequestUrl").SetValue(tracker, Web.Url(path));
            return tracker;
        }

        [Fact]
        public async Task HitsReachTheEndpointByGetAndPost()
        {
            // Writes an empty body at ga/collect, which gives the sends below an address that
            // answers.
            Web.Write("ga/collect", new byte[0]);
            var tracker = TrackerAt("ga/collect");
            var hit = new EventTrackingData(new GeneralParameters("UA-1"), User, new EventTrackingParameters("a", "b"));

            // With GET the payload travels in the query string, so the request line ends in
            // "?payload HTTP/1.1", and the result echoes the payload.
            var got = await tracker.SendHit(SendMethod.Get, hit);
            Assert.True(got.Success);
            Assert.Equal(hit.PlainData, got.PayloadData);
            Assert.EndsWith("/ga/collect?" + hit.PlainData + " HTTP/1.1", Web.Last("/ga/collect").RequestLine);

            // With POST the same payload becomes the request body instead.
            var posted = await tracker.SendHit(SendMethod.Post, hit);
            Assert.True(posted.Success);
            Assert.Equal(hit.PlainData, Web.Last("/ga/collect").Body);

            // SendMultiHits joins the hits into one body with each hit followed by
            // Environment.NewLine, even when SendMethod.Get is passed.
            var batch = await tracker.SendMultiHits(SendMethod.Get, new[] { hit, hit });
            Assert.True(batch.Success);
            Assert.Equal(hit.PlainData + Environment.NewLine + hit.PlainData + Environment.NewLine, Web.Last("/ga/collect").Body);
        }

        [Fact]
        public async Task AFailingEndpointIsReportedOrThrown()
        {
            // Nothing was written at ga/missing, so the request fails. By default, the failure
            // comes back in the result as an HttpRequestException along with the payload; it is
            // not thrown.
            var tracker = TrackerAt("ga/missing");
            var hit = new EventTrackingData(new GeneralParameters("UA-1"), User, new EventTrackingParameters("a", "b"));

            var result = await tracker.SendHit(SendMethod.Post, hit);
            Assert.False(result.Success);
            Assert.IsType<HttpRequestException>(result.Exception);
            Assert.Equal(hit.PlainData, result.PayloadData);

            tracker.ThrowExceptionWhenError = true;
            // With ThrowExceptionWhenError set, the same failure escapes as a thrown
            // HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(() => tracker.SendHit(SendMethod.Get, hit));
        }

        [Fact]
        public async Task ValidatorReturnsTheEndpointsBody()
        {
            var url = Web.Write("ga/debug/collect", Encoding.UTF8.GetBytes("{\"hitParsingResult\":[{\"valid\":true}]}"));
            // The validator's RequestUrl is static (the reflection target is null), and its static
            // SendHit returns the endpoint's body as text.
            typeof(HitTrackingValidator).GetProperty("RequestUrl").SetValue(null, url);
            // A null content-information argument still yields a payload that can be sent.
            var hit = new PageTrackingData(new GeneralParameters("UA-1"), User, null);

            Assert.Equal("{\"hitParsingResult\":[{\"valid\":true}]}", await HitTrackingValidator.SendHit(SendMethod.Get, hit));
            // Splitting "GET /ga/debug/collect?payload HTTP/1.1" on '?' and ' ' gives GET, the
            // path, the payload and HTTP/1.1, so index 2 is the query. The encoded payload
            // contains no spaces, so it stays in one piece.
            Assert.Equal(hit.PlainData, Web.Last("/ga/debug/collect").RequestLine.Split('?', ' ')[2]);
        }

        [Fact]
        public async Task ProgramTrackerCarriesVersionClientIdAndCutsLongDescriptions()
        {
            // Instance is one shared object. Initialize rejects an empty version with
            // ArgumentNullException, and a second call keeps the client id from the first.
            var tracker = TubeSaverGAHitsTracker.Instance;
            Assert.Throws<ArgumentNullException>(() => tracker.Initialize(""));
            tracker.Initialize("1.2.3");
            var clientId = tracker.ClientID;
            tracker.Initialize("1.2.3");
            Assert.Equal(clientId, tracker.ClientID);
            // Every program hit carries cid, then the application name "TubeSaver PC" encoded with
            // %20, then the version given to Initialize.
            var common = "&cid=" + clientId + "&an=TubeSaver%20PC&av=1.2.3";

            // The send is asserted to fail with an exception, yet PayloadData still holds the full
            // query string it tried to send.
            var download = await tracker.SendDownloadHitAsync("www.youtube.com");
            Assert.False(download.Success);
            Assert.NotNull(download.Exception);
            Assert.Contains("t=event" + common, download.PayloadData);
            Assert.Contains("&ec=Download&ea=www.youtube.com", download.PayloadData);
            // The second argument becomes the event label el, fully encoded.
            var failed = await tracker.SendDownloadFailedHitAsync("www.youtube.com", "http://a/b");
            Assert.Contains("&ec=DownloadFailed&ea=www.youtube.com&el=http%3A%2F%2Fa%2Fb", failed.PayloadData);

            // A 151-character description is cut to 150 in exd, and the hit is marked fatal with
            // exf=1 at the end.
            var exception = await tracker.SendExceptionHitAsync(new string('x', 151));
            Assert.Contains("t=exception" + common, exception.PayloadData);
            Assert.EndsWith("&exd=" + new string('x', 150) + "&exf=1", exception.PayloadData);

            // A 501-character text is cut to 500 in the label of the Crash event.
            var crash = await tracker.SendExceptionEventHitAsync(new string('y', 501));
            Assert.False(crash.Success);
            Assert.EndsWith("&ec=Crash&ea=TubeSaver&el=" + new string('y', 500), crash.PayloadData);
        }
    }
}
