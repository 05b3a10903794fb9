/*
 * Runs one asynchronous HTTP GET and reports how it ended. A subclass supplies the address through
 * RequestUrl. PerformRequest adds a timestamp to that address and starts BeginGetResponse.
 * RespCallback turns the reply or the exception into an httpErrorCode, an ErrorMsg, a body buffer
 * and a header dictionary, reading them through ParseResponse. Every outcome, including a failure
 * to create the request, goes through HandleResponsePriv, which calls the virtual HandleResponse
 * hook and then raises RequestCompletedEvent. The request field marks the current request, and an
 * httpErrorCode of HTTP_NONE marks it as still pending.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;
using traffic4all.DebugCode;
using System.Windows.Resources;
using System.Threading;
using System.IO;
using traffic4all.Dorvadex.Common;

namespace traffic4all.Dorvadex.Requests
{
    public abstract class SimpleRequest
    {
        public delegate void RequestCompleted(SimpleRequest request);

        // Parameters
        private HttpWebRequest request = null;
        private HttpWebResponse response = null;

        /// <summary>
        /// Set to HTTP_NONE when a request starts and replaced by the final code before listeners
        /// are notified.
        /// </summary>
        public HttpErrorCode httpErrorCode
        {
            get;
            set;
        }

        public string ErrorMsg
        {
            get;
            set;
        }

        /// <summary>
        /// Address from RequestUrl without the rand suffix; ParseResponse logs it when a response
        /// has been read.
        /// </summary>
        private String requestUri;

        /// <summary>
        ///     Event raised when request completed
        /// </summary>
        public event RequestCompleted RequestCompletedEvent;

        public abstract String RequestUrl();

        /// <summary>Cancels the request.</summary>
        public void CancelRequest()
        {
            // Reads the field once, so the null check and Abort act on the same object even if the
            // callback clears the field in between.
            HttpWebRequest pending = request;
            if (pending == null) return;
            // Aborts only while the code is still HTTP_NONE; once a final code has been set,
            // cancelling does nothing.
            if (httpErrorCode == HttpErrorCode.HTTP_NONE)
            {
                pending.Abort();
                httpErrorCode = HttpErrorCode.HTTP_ERROR_CANCEL;
            }
        }

        /// <summary>Performs the request.</summary>
        public bool PerformRequest()
        {
            // Make sure the old one is killed
            CancelRequest();

            // Cleared before the new request so a message from an earlier run does not carry over.
            ErrorMsg = "";
            httpErrorCode = HttpErrorCode.HTTP_NONE;

            // The subclass builds the address here, at the moment the request is sent.
            requestUri = RequestUrl();

            try
            {

                long timeNow = Stopwatch.GetTimestamp();

                String randomRequestUrl =  requestUri + "&rand=" + timeNow;

                try
                {
                    request = (HttpWebRequest)HttpWebRequest.Create(randomRequestUrl);
                }
                catch (Exception ex)
                {
                    request = null;
                    ErrorMsg = "SimpleRequest PerformRequest create failed";
                    httpErrorCode = HttpErrorCode.HTTP_ERROR_GENERAL;
                    Byte[] body = null;
                    // A creation failure is reported through the normal completion path on the
                    // caller's thread, before false is returned.
                    HandleResponsePriv(httpErrorCode, ref body, null);
                    return false;
                }
                MnLogger.Instance.Log("Random request created:" + randomRequestUrl, MnLogger.Level.LEVEL_ALL);

                // Redirects are followed and no cookie container is attached, so no cookies are
                // sent or kept.
                request.AllowAutoRedirect = true;
                request.CookieContainer = null;

                // The request is passed as the async state so RespCallback can tell whether it
                // still belongs to the current request.
                request.BeginGetResponse(new AsyncCallback(RespCallback), request);
            }
            catch (System.Net.WebException e) {
                String s = "SimpleRequest PerformRequest create request WebException";
                MnLogger.Instance.Log(s, MnLogger.Level.LEVEL_ALL);
                ErrorMsg = s;
                httpErrorCode = HttpErrorCode.HTTP_ERROR_DORVADEX;
                Byte[] body = null;
                HandleResponsePriv(httpErrorCode, ref body, null);
                return false;
            }
            catch (System.Exception e) {
                String s = "SimpleRequest PerformRequest create request WebException";
                MnLogger.Instance.Log(s, MnLogger.Level.LEVEL_ALL);
                ErrorMsg = s;
                httpErrorCode = HttpErrorCode.HTTP_ERROR_GENERAL;
                Byte[] body = null;
                HandleResponsePriv(httpErrorCode, ref body, null);
                return false;
            }
            return true;
        }

        // Request Parts
        private void RespCallback(IAsyncResult asynchronousResult)
        {
            // A request replaced by a newer PerformRequest is dropped; only the current one reports.
            if (asynchronousResult.AsyncState != request) return;
            try
            {
                // EndGetResponse throws a WebException for a failed status or connection, which
                // sends control to the error branch below.
                response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

                String contentEncoding = response.Headers["Content-Encoding"];
                String contentType = response.ContentType;

                // A gzip response is not read; it completes with a general error.
                if (contentEncoding != null && contentEncoding.ToLower().Equals("gzip"))
                {
                    MnLogger.Instance.Log("GZIP compression not supported\n", MnLogger.Level.LEVEL_ALL);
                    response.Close();
                    response = null;
                    request = null;
                    httpErrorCode = HttpErrorCode.HTTP_ERROR_GENERAL;
                    ErrorMsg = "GZIP compression not supported";
                    Byte[] noBody = null;
                    HandleResponsePriv(httpErrorCode, ref noBody, null);
                    return;
                }

                Byte[] body = null;
                Dictionary<String, String> headerFields = new Dictionary<string, string>();
                // Reads the whole body and every header into the two outputs and closes the
                // response.
                ParseResponse(response, ref body, ref headerFields);
                // Cleared before reporting, so a later CancelRequest finds nothing to abort.
                request = null;
                httpErrorCode = HttpErrorCode.HTTP_OK;
                HandleResponsePriv(httpErrorCode, ref body, headerFields);
            }
            catch (WebException ex)
            {
                // For an HTTP error status the exception carries the server's reply. For a
                // connection failure it carries none, and ParseResponse then returns without
                // reading.
                response = (HttpWebResponse)ex.Response;
                Byte[] body = null;
                Dictionary<String, String> headerFields = new Dictionary<string, string>();
                // A failed read of the error body leaves it null; the error is still reported.
                try
                {
                    ParseResponse(response, ref body, ref headerFields);
                }
                catch { }

                // The code is settled in order. It starts as a general error, becomes
                // HTTP_ERROR_CANCEL for an aborted request, and becomes HTTP_ERROR_DORVADEX for an
                // XML body. ErrorMsg becomes the status name, such as "ProtocolError".
                httpErrorCode = HttpErrorCode.HTTP_ERROR_GENERAL;
                ErrorMsg = "SimpleRequest RespCallback WebException";
                headerFields["Error-Message"] = ErrorMsg;
                if (ex != null && ex.Status == WebExceptionStatus.RequestCanceled)
                {
                    httpErrorCode = HttpErrorCode.HTTP_ERROR_CANCEL;
                }
                if (ex != null)
                {
                    ErrorMsg = ex.Status.ToString();
                    headerFields["Error-Message"] = ErrorMsg;
                }
                
                // Only an XML reply is inspected further. It overrides the earlier code, even a
                // cancel.
                if (headerFields.ContainsKey("Content-Type") && headerFields["Content-Type"].ToLower().Contains("text/xml"))
                {
                    httpErrorCode = HttpErrorCode.HTTP_ERROR_DORVADEX;

                    String str = "";

                    try
                    {
                        str = System.Text.Encoding.UTF8.GetString(body, 0, body.Length);
                    }
                    catch { }

                    // A decoded body of 10 characters or fewer is not parsed and keeps the plain
                    // HTTP_ERROR_DORVADEX code.
                    if (str.Length > 10)
                    {
                        XMLParser readDorvadexResponse = new XMLParser(str);

                        XMLResponseOperationID operationId_Dorvadex = readDorvadexResponse.getXMLOperationValues();

                        // The parsed operation value is used only to detect an expired token,
                        // which gets its own code.
                        if (operationId_Dorvadex == XMLResponseOperationID.TOKEN_EXPIRED_ERROR)
                        {
                            httpErrorCode = HttpErrorCode.HTTP_ERROR_DORVADEX_TOKEN_EXPIRED;
                        }
                        
                        if (readDorvadexResponse.m_XMLElementsDictionary.ContainsKey("statusText"))
                        {
                            String msg = readDorvadexResponse.m_XMLElementsDictionary["statusText"];

                            // A non-empty statusText element replaces the status-name message,
                            // both in ErrorMsg and in the Error-Message header.
                            if ( msg != null && msg.Length > 0)
                            {
                                ErrorMsg = msg;
                                headerFields["Error-Message"] = ErrorMsg;
                            }
                        }
                    }
                }
                MnLogger.Instance.Log(ErrorMsg, MnLogger.Level.LEVEL_ALL);
                // Listeners receive whatever part of the error body could be read, together with
                // the headers and the Error-Message entry.
                HandleResponsePriv ( httpErrorCode, ref body, headerFields);
            }
            catch (System.Threading.ThreadAbortException e)
            {
                String s = "SimpleRequest RespCallback ThreadAbortException";
                MnLogger.Instance.Log(s, MnLogger.Level.LEVEL_ALL);
                ErrorMsg = s;
                // A thread abort is still reported before the thread ends, under the server-error
                // code.
                httpErrorCode = HttpErrorCode.HTTP_ERROR_DORVADEX;
                Byte[] body = null;
                HandleResponsePriv(httpErrorCode, ref body, null);
            }
            catch (System.Exception e)
            {
                String s = "SimpleRequest RespCallback Exception - Connection error";
                MnLogger.Instance.Log(s, MnLogger.Level.LEVEL_ALL);
                ErrorMsg = s;
                // Any other exception (connection error, failed read) is a general error.
                httpErrorCode = HttpErrorCode.HTTP_ERROR_GENERAL;
                Byte[] body = null;
                HandleResponsePriv(httpErrorCode, ref body, null);
            }
        }

        /// <summary>
        /// Runs the subclass hook first and raises the event after it, so listeners see any state
        /// HandleResponse stored. Both run on the thread that completed the request.
        /// </summary>
        private void HandleResponsePriv ( HttpErrorCode code, ref Byte [] body, Dictionary<String, String> header)
        {
            HandleResponse(code, ref body, header);

            if (RequestCompletedEvent != null)
            {
                RequestCompletedEvent(this);
            }
        }

         /// <summary>Handles response after success could override if Instance need to use it</summary>
        public virtual bool HandleResponse(HttpErrorCode code, ref Byte[] body, Dictionary<String, String> header)
        {
            // The default ignores the response. HandleResponsePriv discards the returned value.
            return true;
        }

        /// <summary>
        /// Parses response from the feed server.
        /// </summary>
        /// <param name="response"></param>
        private void ParseResponse(HttpWebResponse response, ref Byte[] m_bBufferRead, ref Dictionary<String, String> responseHeaders)
        {
            // With no response, both outputs keep the values the caller passed in.
            if (response == null) return;
            
            #region Parse request
           
                // CopyTo reads the stream to its end.
                Stream stream = response.GetResponseStream();

                MemoryStream bodyStream = new MemoryStream();

                int bReadCount = 0;

                try
                {
                    // Reads to the end, so a body without a content length (chunked) is read whole.
                    stream.CopyTo(bodyStream);
                    m_bBufferRead = bodyStream.ToArray();
                }
                catch { response.Close(); throw; }

                int bRxdCnt = bReadCount;
                int nBytesToRead = m_bBufferRead.Length;

                stream.Close();

                // Copy to header fields (Needed for interface when closing connection
                responseHeaders = new Dictionary<string, string>();
                // Copies every header the response holds into a new dictionary under its original
                // name, which replaces the one the caller passed.
                foreach (string key in response.Headers.AllKeys)
                {
                    responseHeaders.Add(key, response.Headers[key]);
                }

                MnLogger.Instance.Log("Response completed for: " + requestUri,  MnLogger.Level.LEVEL_ALL);
                // Closed only after the headers are copied, because they are read from the
                // response.
                response.Close();
                response = null;

            #endregion
        }
    }
}
