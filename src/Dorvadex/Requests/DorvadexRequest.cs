using System;
using System.Collections.Generic; 
using traffic4all.DebugCode;
using System.Text;
using traffic4all.Dorvadex.Common;

namespace traffic4all.Dorvadex.Requests
{
    /// <summary>
    /// Base for all service requests: subclasses supply the URL and optionally a POST body, and
    /// handle the response.
    /// </summary>
    public abstract class DorvadexRequest
    {

        // Reserved request ids
        private static readonly long INVALID_REQUEST_ID = -1;

        public const string HTTP_SUCCESS = "200";
        public const string NETWORK_ERROR = "1002";
        
        private HttpErrorCode httpErrorCode;

        private long requestId;
        private Boolean m_RequestRetried;

        /// <summary>
        /// Returns the request url
        /// </summary>
        /// <returns></returns>
        public abstract string RequestUrl();

        /// <summary>
        /// These are static and shared by every request; each constructor overwrites RegDeviceID
        /// from the app state.
        /// </summary>
        public static String RegDeviceID { get; set; }
        public static String AuthTokenID { get; set; }
        public static DateTime ExpirationTime { get; set; }
        static public string serverMapTiles { get; set; }
        static public string serverIncidents { get; set; }

        public string ErrorMsg { get; protected set; }

        public long RequestId
        {
            get
            {
                return requestId;
            }
            set
            {
                requestId = value;
            }
        }

        public DorvadexRequest()
        {
            // -1 marks a request that has not been assigned an id yet.
            requestId = INVALID_REQUEST_ID;
            httpErrorCode = HttpErrorCode.HTTP_NONE;
            m_RequestRetried = false;
            if(App.AppStates != null)
                RegDeviceID = App.AppStates.RegDeviceID;
        }

        /// <summary>
        /// Handles an http error code. This method should be overrided only if there is processing to be done on the error code.
        /// Super.HandleError should then be called to preserve the state.
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public virtual void HandleError(HttpErrorCode code, String errorDescription)
        {
            ErrorMsg = errorDescription;
            this.httpErrorCode = code;
        }

        /// <summary>
        /// Handles the response. This method should be overridden in concrete classes to process the response.
        /// Super.HandleResponse should then be called to preserve the state.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public virtual Boolean HandleResponse(HttpErrorCode code, ref Byte[] body, Dictionary<String, String> header)
        {
            this.httpErrorCode = code;
            // ErrorMsg is reset on every response and then built up from the Error-Message header
            // and the XML statusText, in that order.
            ErrorMsg = "";

            if (header.ContainsKey("Error-Message"))
            {
                ErrorMsg += header["Error-Message"];
            }

            // On a non-OK code the body is parsed only to extract the server's statusText, and the
            // method returns false.
            if (code != HttpErrorCode.HTTP_OK)
            {
                if (body != null)
                {
                    String s = System.Text.Encoding.UTF8.GetString(body, 0, body.Length);
                    XMLParser m_XMLParser = new XMLParser(s);
                    if (m_XMLParser != null)
                    {
                        XMLResponseOperationID operationID = m_XMLParser.getXMLOperationValues();
                        if (m_XMLParser.m_XMLElementsDictionary.ContainsKey("statusText"))
                        {
                            ErrorMsg += m_XMLParser.m_XMLElementsDictionary["statusText"];
                            MnLogger.Instance.Log("Request failed: " + ErrorMsg, MnLogger.Level.LEVEL_ALL);
                        }
                    }
                    else
                    {
                        ErrorMsg += "XML parsing failed";
                        MnLogger.Instance.Log("XML parsing failed", MnLogger.Level.LEVEL_ALL);
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the current http error code
        /// </summary>
        /// <returns></returns>
        public HttpErrorCode GetHttpErrorCode()
        {
            return this.httpErrorCode;
        }

        public virtual Boolean ShouldDeleteCookies()
        {
            return false;
        }

        /// <summary>
        /// Returns the body of a request. Body is sent to the server using POST.
        /// Returning null, or empty byte array will construct a GET request.
        /// </summary>
        /// <returns></returns>
        public virtual Byte[] GetBody()
        {
            return null;
        }

        public bool IsRetried()
        {
            return m_RequestRetried;
        }

        /// <summary>
        /// The flag only ever goes from false to true, so a request can be marked as retried once
        /// and never cleared.
        /// </summary>
        public void SetRetried()
        {
            m_RequestRetried = true;
        }
    }
}
