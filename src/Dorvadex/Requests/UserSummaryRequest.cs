/*
 * Asks the incident server for the current user's summary, including community info. It turns the
 * XML reply into a single UGIContributor in UserInfo before the base class handles HTTP and error
 * status.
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
    /// ./bin/inrixcmd.153 -w "token=[token],action=Mobile.User.Summary,OutputFields=CommunityInfo"
    /// </summary>
    public class UserSummaryRequest : SimpleRequest
    {
        public String Token { get; set; }
        /// <summary>
        /// Remains null if no matching reply is parsed.
        /// </summary>
        public Common.UGIContributor UserInfo { get; private set; }
        public UserSummaryRequest()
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
            sb.Append("?Action=Mobile.User.Summary");
            // The resulting URL looks like
            // "<server>?Action=Mobile.User.Summary&OutputFields=CommunityInfo&Compress=FALSE&Token=<token>".
            sb.Append("&OutputFields=CommunityInfo");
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

            // Replies of ten characters or fewer skip parsing and leave UserInfo unchanged.
            if (strbody.Length > 10)
            {
                Dorvadex.Common.XMLParser xmlParser = new Dorvadex.Common.XMLParser(strbody);
                Common.XMLResponseOperationID opId = xmlParser.getXMLOperationValues();

                if (opId == Common.XMLResponseOperationID.MOBILE_USER_SUMMARY_ID)
                {
                    // Exactly one parsed contributor is taken as the user; zero or several give an
                    // empty UGIContributor, so a matching reply never leaves UserInfo null.
                    if (xmlParser.UserInfoList.Count == 1)
                    {
                        UserInfo = xmlParser.UserInfoList[0];
                    }
                    else
                    {
                        UserInfo = new Common.UGIContributor();
                    }
                }
            }

            // The base result only decides whether an error is logged; the method always returns
            // true.
            if (!base.HandleResponse(
                code
                , ref body
                , header))
            {
                MnLogger.Instance.Log("UserSummaryRequest HTTP or Chromium error", MnLogger.Level.LEVEL_ALL);
            }
            return true;
        }
    }
}
