/*
 * Runs HTTP requests over the platform's asynchronous HttpWebRequest API and reports each outcome
 * to an HttpRequestorObserver. PerformRequest starts either a GET, which goes straight to
 * RespCallback, or a POST, which first passes through WriteStreamOpened to write the body and then
 * reaches RespCallback. Successes, and HTTP error responses with a readable body, go to
 * observer.RequestCompleted; cancellations and other failures go through HandleHttpError to
 * observer.RequestError. The request, response, URI and body are shared between these steps in
 * fields, while syncObj guards only the stop flag and the state. One CookieContainer is reused
 * across requests until a caller asks for a new one.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows;
using System.Net;
using System.IO;
using System.Windows.Threading; // Dispatcher
using System.Threading; // Timer
using System.Text;

using traffic4all.Dorvadex.Common;

using traffic4all.DebugCode;
using traffic4all.Dorvadex.Requests;
using HttpWebRequest = System.Net.HttpWebRequest;
using HttpWebResponse = System.Net.HttpWebResponse;

namespace traffic4all.Dorvadex.Engine
{
    public class HttpRequestor
    {
        /// <summary>
        /// Moves from IDLE to CONNECTING when a request starts, to CONNECTED when its response
        /// callback runs, and back to IDLE on success or through HandleHttpError.
        /// </summary>
        public enum HttpState { HTTP_STATE_IDLE, HTTP_STATE_CONNECTING, HTTP_STATE_CONNECTED }

        HttpWebRequest request;

        HttpWebResponse response;

        private readonly object syncObj;

        private Boolean m_bShouldStop;

        private String m_sCurentRequestUri;
        private Byte[] m_RequestBody;

        private HttpState m_HttpState;

        private CookieContainer m_CookieContainer;

        private HttpRequestorObserver observer;

        public HttpRequestor(HttpRequestorObserver observer)
        {
            this.syncObj = new object();
            this.m_bShouldStop = false;
            this.observer = observer;
            this.m_CookieContainer = new CookieContainer();
        }

        /// <summary>
        /// Only sets a flag and does not abort anything in flight. RespCallback and
        /// WriteStreamOpened check the flag on entry and report HTTP_ERROR_CANCEL. PerformRequest
        /// clears the flag, so a stop made before a request starts does not affect that request.
        /// </summary>
        public void TryStop()
        {
            lock (syncObj)
            {
                this.m_bShouldStop = true;
            }
        }

        private Boolean ShouldStop()
        {
            lock (syncObj)
            {
                return this.m_bShouldStop;
            }
        }

        /// <summary>
        /// Drops the query string for logging, so "a/b?x=1" is logged as "a/b" and parameters such
        /// as tokens stay out of the log.
        /// </summary>
        private static String UriForLog(String uri)
        {
            if (uri == null)
                return null;
            int queryStart = uri.IndexOf('?');
            return queryStart < 0 ? uri : uri.Substring(0, queryStart);
        }

        public void PerformRequest(string requestUri, Boolean deleteCookie = false, Byte[] body = null)
        {
            try
            {
                lock (syncObj)
                {
                    this.m_bShouldStop = false;
                }

                // Kept in fields because WriteStreamOpened reads the body from here and the
                // callbacks log the URI.
                this.m_sCurentRequestUri = requestUri;
                this.m_RequestBody = body;

                SetHttpState(HttpState.HTTP_STATE_CONNECTING);

                long t1 = Stopwatch.GetTimestamp();

                // The timestamp makes each URL differ, e.g. "...?a=1" becomes
                // "...?a=1&rand=123456". The separator is always "&".
                String rndRequestUri = requestUri + "&rand=" + t1;
                try
                {
                    this.request = (HttpWebRequest)HttpWebRequest.Create(rndRequestUri);
                }
                catch
                {
                    // A failed Create leaves request null, so the property set below throws. The
                    // general catch then reports it as HTTP_ERROR_GENERAL.
                    this.request = null;
                }

                MnLogger.Instance.Log("Random request created:" + UriForLog(rndRequestUri), MnLogger.Level.LEVEL_ALL);


                request.AllowAutoRedirect = true;
                // Replacing the container drops every cookie gathered by earlier requests;
                // otherwise the same container carries cookies from one request to the next.
                if (deleteCookie)
                {
                    this.m_CookieContainer = null;
                    this.m_CookieContainer = new CookieContainer();
                }
                request.CookieContainer = this.m_CookieContainer;

                // A null body means GET. Any non-null body, even an empty array, makes a POST
                // whose stream is opened first and written in WriteStreamOpened.
                if (body == null)
                {
                    request.BeginGetResponse(new AsyncCallback(RespCallback), null);
                }
                else
                {
                    request.Method = "POST";
                    request.BeginGetRequestStream(new AsyncCallback(WriteStreamOpened), null);
                }
            }
            catch (WebException)
            {
                // Failures while setting up the request are reported through HandleHttpError: a
                // WebException as HTTP_ERROR_DORVADEX and anything else as HTTP_ERROR_GENERAL.
                String s = "HttpRequestor PerformRequest WebException";
                
                
                MnLogger.Instance.Log(s, MnLogger.Level.LEVEL_ALL);

                HandleHttpError(HttpErrorCode.HTTP_ERROR_DORVADEX, s);
                return;
            }
            catch (Exception)
            {
                String s = "HttpRequestor PerformRequest Exception";
                
                
                MnLogger.Instance.Log(s, MnLogger.Level.LEVEL_ALL);

                HandleHttpError(HttpErrorCode.HTTP_ERROR_GENERAL, s);
                return;
            }
        }

        /// <summary>
        /// Closes the response and aborts the request if either is still held, then clears both
        /// fields. If closing throws, the fields are still cleared so later calls do not touch
        /// them.
        /// </summary>
        private void CleanupRequestResponse()
        {
            try
            {
                if (this.response != null)
                {
                    this.response.Close();
                    this.response = null;
                }

                if (this.request != null)
                {
                    this.request.Abort();
                    this.request = null;
                }
            }
            catch (Exception)
            {
                this.response = null;
                this.request = null;
                MnLogger.Instance.Log("CleanupRequestResponse Exception", MnLogger.Level.LEVEL_ALL);
            }
        }

        /// <summary>
        /// Reads the whole body in 4096-byte chunks into memory, copies every response header into
        /// a new dictionary, then closes both the stream and the response. For example, a
        /// 10,000-byte body is read as 4096, 4096 and 1808 bytes.
        /// </summary>
        private void ParseResponse(HttpWebResponse response, out Byte[] m_bBufferRead, out Dictionary<String, String> responseHeaders)
        {
            Stream stream = response.GetResponseStream();
            stream.Seek(0, SeekOrigin.Begin);
            int totalBytesRead = 0;

            using (MemoryStream bodyStream = new MemoryStream())
            {
                Byte[] chunk = new Byte[4096];
                // A read failure (e.g. a body cut off) is passed on to the caller, which reports it
                // as an error instead of a truncated body.
                try
                {
                    int bytesRead;
                    while ((bytesRead = stream.Read(chunk, 0, chunk.Length)) > 0)
                    {
                        bodyStream.Write(chunk, 0, bytesRead);
                        totalBytesRead += bytesRead;
                    }
                }
                catch
                {
                    throw;
                }
                m_bBufferRead = bodyStream.ToArray();
            }

            int currentlength = totalBytesRead;
            int total = m_bBufferRead.Length;

            stream.Close();
            responseHeaders = new Dictionary<String, String>();
            foreach (String key in response.Headers.AllKeys)
            {
                responseHeaders.Add(key, response.Headers[key]);
            }

            MnLogger.Instance.Log("Response completed for: " + UriForLog(this.m_sCurentRequestUri), MnLogger.Level.LEVEL_ALL);

            response.Close();
            // Clearing the field means a later CleanupRequestResponse skips this already closed
            // response.
            this.response = null;
        }

        private void RespCallback(IAsyncResult asynchronousResult)
        {
            // This check runs before EndGetResponse, so a cancelled request is reported as
            // HTTP_ERROR_CANCEL without its response being read, and HandleHttpError then aborts
            // it.
            if (ShouldStop())
            {
                MnLogger.Instance.Log("Http RespCallback should stop", MnLogger.Level.LEVEL_ALL);
                HandleHttpError(HttpErrorCode.HTTP_ERROR_CANCEL, "Request was cancelled");
                return;
            }
            try
            {
                SetHttpState(HttpState.HTTP_STATE_CONNECTED);
                // EndGetResponse throws WebException both for failed transfers and for HTTP error
                // statuses; the catch below handles both kinds.
                response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

                String sContentEncoding = response.Headers["Content-Encoding"];
                String sContentType = response.ContentType;

                // gzip bodies are not read; the observer gets a general error for this request.
                if ((null != sContentEncoding) && sContentEncoding.ToLower().Equals("gzip"))
                {
                    var responseString = "GZIP compression not supported\n";
                    
                    MnLogger.Instance.Log(responseString, MnLogger.Level.LEVEL_ALL);

                    response.Close();
                    response = null;
                    request = null;

                    HandleHttpError(HttpErrorCode.HTTP_ERROR_GENERAL, responseString);
                    return;
                }

                Byte[] m_bBufferRead;
                Dictionary<String, String> responseHeaders;

                ParseResponse(response, out m_bBufferRead, out responseHeaders);

                // The state goes to IDLE before the observer runs, so an observer that starts
                // another request sees an idle requestor.
                request = null;

                SetHttpState(HttpState.HTTP_STATE_IDLE);

                observer.RequestCompleted(HttpErrorCode.HTTP_OK, m_bBufferRead, responseHeaders);

            }
            catch (WebException webException)
            {
                // An HTTP error status arrives with a response whose body is read and passed on as
                // HTTP_ERROR_DORVADEX. A WebException with no response at all is reported through
                // HandleHttpError instead.
                response = (HttpWebResponse)webException.Response;
                if (response == null)
                {
                    HandleHttpError(HttpErrorCode.HTTP_ERROR_DORVADEX, "MSG: RespCallback Exception");
                    return;
                }

                Byte[] m_bBufferRead;
                Dictionary<String, String> responseHeaders;
                // A body that cannot be read is reported like a missing response.
                try
                {
                    ParseResponse(response, out m_bBufferRead, out responseHeaders);
                }
                catch
                {
                    HandleHttpError(HttpErrorCode.HTTP_ERROR_DORVADEX, "MSG: RespCallback Exception");
                    return;
                }

                String s = "MSG: RespCallback Exception";
               
                MnLogger.Instance.Log(s, MnLogger.Level.LEVEL_ALL);

                // DorvadexRequest.HandleResponse appends an "Error-Message" header, when present,
                // to its ErrorMsg.
                responseHeaders["Error-Message"] = s;
                observer.RequestCompleted(HttpErrorCode.HTTP_ERROR_DORVADEX, m_bBufferRead, responseHeaders);
                return;
            }
            catch (System.Threading.ThreadAbortException)
            {
                String s = "Thread was aborted";

                MnLogger.Instance.Log(s, MnLogger.Level.LEVEL_ALL);

                HandleHttpError(HttpErrorCode.HTTP_ERROR_ABORT, s);
                return;
            }
            catch (Exception)
            {
                String s = "HttpRequestor RespCallback - Exception - Connection error";
            

                MnLogger.Instance.Log(s, MnLogger.Level.LEVEL_ALL);

                HandleHttpError(HttpErrorCode.HTTP_ERROR_GENERAL, s);
                return;
            }
        }

        /// <summary>
        /// This is the second step of a POST: it finishes opening the request stream, writes the
        /// whole stored body, closes the stream and starts waiting for the response, which
        /// RespCallback handles.
        /// </summary>
        private void WriteStreamOpened(IAsyncResult asyncResult)
        {
           
            MnLogger.Instance.Log("WriteStreamOpened " + UriForLog(this.m_sCurentRequestUri), MnLogger.Level.LEVEL_DEBUG);

            // A stop requested while the stream was opening ends the request here with
            // HTTP_ERROR_CANCEL before anything is written.
            if (ShouldStop())
            {
                
                MnLogger.Instance.Log("Http RespCallback should stop", MnLogger.Level.LEVEL_DEBUG);

                HandleHttpError(HttpErrorCode.HTTP_ERROR_CANCEL, "Request was cancelled");
                return;
            }
            try
            {
                Stream postStream = request.EndGetRequestStream(asyncResult);
                postStream.Write(this.m_RequestBody, 0, this.m_RequestBody.Length);
                postStream.Close();
                request.BeginGetResponse(new AsyncCallback(RespCallback), request);
                return;
            }
            catch (WebException)
            {
                String s = "HttpRequestor WriteStreamOpened WebException";
                
                MnLogger.Instance.Log(s, MnLogger.Level.LEVEL_ALL);

                HandleHttpError(HttpErrorCode.HTTP_ERROR_DORVADEX, s);
                return;
            }
            catch (System.Threading.ThreadAbortException)
            {
                String s = "HttpRequestor WriteStreamOpened ThreadAbortException";

                MnLogger.Instance.Log(s, MnLogger.Level.LEVEL_ALL);

                // Unlike in RespCallback, a thread abort here is reported as HTTP_ERROR_GENERAL,
                // not HTTP_ERROR_ABORT.
                HandleHttpError(HttpErrorCode.HTTP_ERROR_GENERAL, s);
                return;
            }
            catch (Exception)
            {
                String s = "HttpRequestor WriteStreamOpened Exception";

                MnLogger.Instance.Log(s, MnLogger.Level.LEVEL_ALL);

                HandleHttpError(HttpErrorCode.HTTP_ERROR_GENERAL, s);
                return;
            }
        }

        /// <summary>
        /// This is the shared failure path. It releases the request and response and sets IDLE
        /// before notifying the observer, so the observer sees an idle requestor.
        /// </summary>
        private void HandleHttpError(HttpErrorCode code, String errorDescription)
        {
            CleanupRequestResponse();
            SetHttpState(HttpState.HTTP_STATE_IDLE);
            observer.RequestError(code, errorDescription);
        }

        public HttpState State
        {
            get
            {
                lock (syncObj)
                {
                    return this.m_HttpState;
                }
            }
        }

        private void SetHttpState(HttpState state)
        {
            lock (syncObj)
            {
                this.m_HttpState = state;
            }
        }
    }
}
