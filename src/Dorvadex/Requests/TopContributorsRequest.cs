/*
 * Fetches the top contributor list from the incident server using the token set by SetParams. On a
 * matching XML reply, it copies the parsed contributors into UserInfoList before the base class
 * handles HTTP and error status.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.IsolatedStorage;
using traffic4all.DebugCode;

namespace traffic4all.Dorvadex.Requests
{
    /// <summary>
    /// UGI request.
    ///
    /// ./bin/inrixcmd.153 -w "token=[token],action=Mobile.Contributors.Top"
    /// </summary>
    public class TopContributorsRequest : SimpleRequest
    {
        public String Token { get; set; }
        /// <summary>
        /// Stays null until a reply for the top contributors operation is parsed; a later short or
        /// non-matching reply leaves the previous list in place.
        /// </summary>
        public List<Common.UGIContributor> UserInfoList { get; private set; }
        public TopContributorsRequest()
        {
        }
        public void SetParams(String token)
        {
            Token = token;
        }

        public override string RequestUrl()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Common.TrafficClient.Instance.GetIncidentServer());
            sb.Append("?Action=Mobile.Contributors.Top");
            sb.Append("&Compress=FALSE");
            sb.Append("&Token=");
            sb.Append(Token);
            return sb.ToString();
        }

        public override bool HandleResponse(
            HttpErrorCode code
            , ref byte[] body
            , Dictionary<string, string> header)
        {
            String strbody = "";
            try
            {
                strbody = Encoding.UTF8.GetString(body, 0, body.Length);
            }
            catch
            {

            }

            // Bodies of ten characters or fewer are not parsed at all.
            if (strbody.Length > 10)
            {
                Dorvadex.Common.XMLParser xmlParser = new Dorvadex.Common.XMLParser(strbody);
                Common.XMLResponseOperationID opId = xmlParser.getXMLOperationValues();

                if (opId == Common.XMLResponseOperationID.MOBILE_CONTRIBUTORS_TOP_ID)
                {
                    // Copied into a new list, so later changes to the parser's list do not affect
                    // this one.
                    UserInfoList = new List<Common.UGIContributor>(xmlParser.UserInfoList);
                }
            }

            if (!base.HandleResponse(
                code
                , ref body
                , header))
            {
                MnLogger.Instance.Log("TopContributorsRequest HTTP or Chromium error", MnLogger.Level.LEVEL_ALL);
            }
            // True is returned even when the base class reports an error.
            return true;
        }
    }
}
