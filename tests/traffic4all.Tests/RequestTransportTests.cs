/*
 * Drives the request classes and HttpRequestor against hand-written raw HTTP replies and checks
 * the completion codes and error texts they report. Each test builds a reply string with Reply or
 * Chunked. Run or RunRequestor then starts a FakeServer that installs itself as
 * WebRequest.DefaultWebProxy, so the request lands on a loopback socket that answers with that
 * reply whatever the URL. The default proxy is process-wide, so FakeServer swaps it in its
 * constructor and restores it in Dispose. Tests therefore use one server at a time, which the
 * assembly's disabled test parallelization keeps.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using traffic4all.Dorvadex.Engine;
using traffic4all.Dorvadex.Requests;
using Xunit;

namespace traffic4all.Tests
{
    /// <summary>How the requests cope with replies the traffic server never sends: gzip, chunked, cut off, late.</summary>
    public class RequestTransportTests
    {
        /// <summary>
        /// No real host is needed: with FakeServer as proxy, the request goes to the loopback
        /// listener, which ignores the request line.
        /// </summary>
        private const string Url = "http://incidents.test/mobile?Action=Test";
        /// <summary>
        /// Pure ASCII, so its Length equals its UTF-8 byte count, which the Content-Length and
        /// chunk-size headers below rely on.
        /// </summary>
        private const string SummaryXml = "<Dorvadex docType=\"Mobile.User.Summary\"><Community><Incidents displayName=\"Chunky\" trustLevel=\"1\" submissions=\"0\" ranking=\"1\"/></Community></Dorvadex>";

        /// <summary>Answers every connection with one raw reply after a delay; the requests reach it as their proxy.</summary>
        private sealed class FakeServer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the OS choose a free port; the chosen port is read from LocalEndpoint
            /// only after Start has bound the listener.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// The proxy in effect before this server, put back by Dispose so later requests do not
            /// go to a stopped listener.
            /// </summary>
            private readonly IWebProxy before;

            public FakeServer(string reply, int delayMs = 0)
            {
                // The default proxy reads http_proxy once, so the traffic server must have set it first.
                TrafficServer.Server unused = TestPhone.Server;
                before = WebRequest.DefaultWebProxy;
                listener.Start();
                // Must follow listener.Start, because before binding LocalEndpoint still reports
                // port 0.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
                // Each accepted connection gets its own thread, so a delayed answer does not hold
                // up the next connection; when Dispose stops the listener, a SocketException from
                // AcceptTcpClient ends the loop silently.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            TcpClient client = listener.AcceptTcpClient();
                            new Thread(() => Answer(client, reply, delayMs)) { IsBackground = true }.Start();
                        }
                    }
                    catch (SocketException) { }
                }) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Waits for the blank line that ends the request head, so the reply goes out only
            /// after the client has sent its request; the head's content is never inspected. Then
            /// it sleeps delayMs, writes the reply and closes the socket, which together with
            /// Connection: close ends a body that has no length.
            /// </summary>
            private static void Answer(TcpClient client, string reply, int delayMs)
            {
                using (client)
                {
                    NetworkStream s = client.GetStream();
                    string head = "";
                    byte[] buf = new byte[4096];
                    int n;
                    while (!head.Contains("\r\n\r\n") && (n = s.Read(buf, 0, buf.Length)) > 0) head += Encoding.ASCII.GetString(buf, 0, n);
                    Thread.Sleep(delayMs);
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    s.Write(bytes, 0, bytes.Length);
                }
            }

            public void Dispose()
            {
                WebRequest.DefaultWebProxy = before;
                listener.Stop();
            }
        }

        /// <summary>
        /// Status line, Connection: close, the caller's headers (each already ending in CRLF), the
        /// blank line, then the body verbatim. Content-Length is whatever the caller writes, so a
        /// test can send a length that does not match the body.
        /// </summary>
        private static string Reply(string status, string headers, string body)
        {
            return "HTTP/1.1 " + status + "\r\nConnection: close\r\n" + headers + "\r\n" + body;
        }

        private static string Chunked(string status, string body)
        {
            // One chunk holds the whole body, with its size in lowercase hex, followed by the
            // zero-size last chunk. For example, a 36-character body gives "24\r\n" + body +
            // "\r\n0\r\n\r\n".
            return Reply(status, "Content-Type: text/xml\r\nTransfer-Encoding: chunked\r\n", body.Length.ToString("x") + "\r\n" + body + "\r\n0\r\n\r\n");
        }

        /// <summary>
        /// Overrides only the URL, so the base class's own reading and error handling run against
        /// the reply.
        /// </summary>
        private class Probe : SimpleRequest
        {
            public override string RequestUrl() { return Url; }
        }

        /// <summary>
        /// Same, but the body is parsed into UserInfo, which lets tests check the parsed content.
        /// </summary>
        private class Summary : UserSummaryRequest
        {
            public override string RequestUrl() { return Url; }
        }

        /// <summary>
        /// Folds either callback into one string that carries the code, so a single assertion shows
        /// both which callback fired and with what code.
        /// </summary>
        private class Observer : HttpRequestorObserver
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public string Outcome;
            public void RequestError(HttpErrorCode errorCode, string errorDescription) { Outcome = "error " + errorCode; Done.Set(); }
            public void RequestCompleted(HttpErrorCode errorCode, byte[] body, Dictionary<string, string> headers) { Outcome = "completed " + errorCode; Done.Set(); }
        }

        /// <summary>Runs the request against the reply; returns the codes of its completions, waiting a little past the first that is no cancel.</summary>
        private static List<HttpErrorCode> Run(SimpleRequest request, string reply, int delayMs = 0, Action start = null)
        {
            List<HttpErrorCode> codes = new List<HttpErrorCode>();
            ManualResetEvent done = new ManualResetEvent(false);
            // A cancel is recorded but does not release the wait, so a test whose first completion
            // is a cancel still waits for the real result. The lock guards codes, which callback
            // threads write.
            request.RequestCompletedEvent += r => { lock (codes) codes.Add(r.httpErrorCode); if (r.httpErrorCode != HttpErrorCode.HTTP_ERROR_CANCEL) done.Set(); };
            using (new FakeServer(reply, delayMs))
            {
                (start ?? (() => request.PerformRequest()))();
                // A timeout does not throw; the test then fails on the collected codes instead of
                // hanging.
                done.WaitOne(TimeSpan.FromSeconds(5));
                // The extra 300 ms lets a duplicate or late completion arrive while the server is
                // still installed, so tests can assert exactly one result.
                Thread.Sleep(300);
            }
            // A copy is taken under the lock because a straggling callback could still add to
            // codes after Run returns.
            lock (codes) return new List<HttpErrorCode>(codes);
        }

        /// <summary>
        /// HttpRequestor reports through an observer instead of an event; unlike Run, this asserts
        /// that a callback arrives within 5 seconds.
        /// </summary>
        private static string RunRequestor(string reply)
        {
            Observer observer = new Observer();
            using (new FakeServer(reply))
            {
                new HttpRequestor(observer).PerformRequest(Url);
                Assert.True(observer.Done.WaitOne(TimeSpan.FromSeconds(5)));
            }
            return observer.Outcome;
        }

        [Fact]
        public void GzipReplyIsReportedAsError()
        {
            // Content-Length 4 matches "abcd", so the body arrives whole and only the gzip
            // encoding can cause the error.
            string gzip = Reply("200 OK", "Content-Encoding: gzip\r\nContent-Length: 4\r\n", "abcd");
            Probe probe = new Probe();
            Assert.Equal(new[] { HttpErrorCode.HTTP_ERROR_GENERAL }, Run(probe, gzip));
            Assert.Equal("GZIP compression not supported", probe.ErrorMsg);
            Assert.Equal("error " + HttpErrorCode.HTTP_ERROR_GENERAL, RunRequestor(gzip));
        }

        [Fact]
        public void ChunkedRepliesAreReadWhole()
        {
            Summary summary = new Summary();
            Assert.Equal(new[] { HttpErrorCode.HTTP_OK }, Run(summary, Chunked("200 OK", SummaryXml)));
            Assert.Equal("Chunky", summary.UserInfo.DisplayName);

            // A 400 status whose body carries statusText; both clients must read the chunked body
            // to report HTTP_ERROR_DORVADEX with that text.
            string error = Chunked("400 Bad Request", "<Dorvadex statusText=\"Name taken\"/>");
            Probe probe = new Probe();
            Assert.Equal(new[] { HttpErrorCode.HTTP_ERROR_DORVADEX }, Run(probe, error));
            Assert.Equal("Name taken", probe.ErrorMsg);
            Assert.Equal("error " + HttpErrorCode.HTTP_ERROR_DORVADEX, RunRequestor(error));
        }

        [Fact]
        public void BodyCutOffIsAnError()
        {
            // The header promises 500 bytes, but the server closes the connection after
            // SummaryXml, so the body ends short and must be reported as an error, not parsed.
            string cut = Reply("200 OK", "Content-Type: text/xml\r\nContent-Length: 500\r\n", SummaryXml);
            Assert.Equal(new[] { HttpErrorCode.HTTP_ERROR_GENERAL }, Run(new Probe(), cut));
        }

        [Fact]
        public void RepeatedRequestDropsTheLateCallbackOfTheOneItReplaced()
        {
            string ok = Reply("200 OK", "Content-Type: text/xml\r\nContent-Length: " + SummaryXml.Length + "\r\n", SummaryXml);
            Summary summary = new Summary();
            // The 1000 ms server delay keeps both real requests pending while the second
            // PerformRequest replaces the first and the late callback runs.
            Action twice = () =>
            {
                summary.PerformRequest();
                // The private request field still holds the first request here, before the second
                // PerformRequest replaces it.
                object first = typeof(SimpleRequest).GetField("request", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(summary);
                summary.PerformRequest();
                // .NET runs an aborted request's callback inside Abort; one whose reply lands as the
                // request is repeated (or any on the phone) comes after the new request is set.
                TaskCompletionSource<WebResponse> late = new TaskCompletionSource<WebResponse>(first);
                late.SetCanceled();
                typeof(SimpleRequest).GetMethod("RespCallback", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(summary, new object[] { late.Task });
            };
            // The first request's own cancel (raised inside Abort) and one result for the second.
            Assert.Equal(new[] { HttpErrorCode.HTTP_ERROR_CANCEL, HttpErrorCode.HTTP_OK }, Run(summary, ok, 1000, twice));
        }
    }
}
