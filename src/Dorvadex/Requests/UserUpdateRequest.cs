/*
 * Builds the request URL for a mobile user display-name update and treats the server reply as
 * handled whatever its outcome; SetParams must run before RequestUrl, since the URL reads both
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using traffic4all.Dorvadex.Common;
using traffic4all.DebugCode;

namespace traffic4all.Dorvadex.Requests
{
    public class UserUpdateRequest : SimpleRequest
    {
        public string UserName { get; set; }
        public string Token { get; set; }

        public UserUpdateRequest()
        {
        }

        /// <summary>
        /// The token comes first here, the reverse of the order the properties are declared in.
        /// </summary>
        public void SetParams(string token, string userName)
        {
            UserName = userName;
            Token = token;
        }

        public override string RequestUrl()
        {
            StringBuilder sb = new StringBuilder();
            // The display name is URL-encoded; the token is appended as given.
            sb.Append(TrafficClient.Instance.GetIncidentServer());
            sb.Append("?Action=Mobile.User.Update");
            sb.Append("&DisplayName=");
            // Uri.EscapeDataString throws on null, so an unset UserName fails here; a name such as
            // "A B" is sent as "A%20B".
            sb.Append(Uri.EscapeDataString(this.UserName));
            sb.Append("&Compress=FALSE");
            sb.Append("&Token=");
            sb.Append(this.Token);
            return sb.ToString();
        }

        public override bool HandleResponse(HttpErrorCode code, ref byte[] body, Dictionary<string, string> header)
        {
            if (!base.HandleResponse(code, ref body, header))
            {
                MnLogger.Instance.Log("UserUpdateRequest HTTP or Chromium error", MnLogger.Level.LEVEL_ALL);
            }

            // Returns true even when the base handler reports an HTTP failure, so such failures
            // are only logged.
            return true;
        }
    }
}
