using System;
using System.Collections.Generic;
using traffic4all.Dorvadex.Requests;

namespace traffic4all.Dorvadex.Engine
{
    /// <summary>
    /// defines the interface of one observer for httprequestor events 
    /// </summary>
    public interface HttpRequestorObserver
    {

        /// <summary>
        /// called whenever an error occurs
        /// </summary>
        /// <param name="HttpErrorCode"></param>
        /// <param name="String"></param>
        void RequestError(HttpErrorCode errorCode, string errorDescription);

        /// <summary>
        /// called if a request has sucessfully finished
        /// </summary>
        /// <param name="body"></param>
        /// <param name="header"></param>
        void RequestCompleted(HttpErrorCode errorCode, byte[] body, Dictionary<string, string> headers);

    }
}
