using traffic4all.Dorvadex.Engine;
using traffic4all.DebugCode;

namespace traffic4all.Dorvadex.Requests
{
    /// <summary>
    /// An enum that states the errors that can occur
    /// during an http request.
    /// </summary>
    public enum HttpErrorCode
    {
        /// <summary>
        /// nothing happend at all
        /// </summary>
        HTTP_NONE,

        /// <summary>
        /// any of the errors states in the TokenResponseResult
        /// </summary>
        HTTP_ERROR_DORVADEX,

        /// <summary>
        /// the user has manually canceled the request
        /// </summary>
        HTTP_ERROR_CANCEL,

        /// <summary>
        /// an abort happend
        /// </summary>
        HTTP_ERROR_ABORT,

        /// <summary>
        /// a general http error e.g. not inet connection!
        /// </summary>
        HTTP_ERROR_GENERAL,

        /// <summary>
        /// the dorvadex client token has to be recreated
        /// error code from server
        /// </summary>
        HTTP_ERROR_DORVADEX_TOKEN_EXPIRED,
        

        /// <summary>
        /// the request was sucessful
        /// </summary>
        HTTP_OK

    };
}
