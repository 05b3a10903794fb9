/*
 * Sends collected probe data to the incident server and logs how much of it the server took in.
 * RequestUrl builds a query string from the values set by SetParam. HandleResponse parses the XML
 * reply and, when the reply is for this operation, logs the accepted and received counts. It then
 * defers to the base class for HTTP and error handling.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO.IsolatedStorage;
using traffic4all.DebugCode;

namespace traffic4all.Dorvadex.Requests
{
    /// <summary>
    /// DAR server request.
    /// Note: DAR = FCD = PHS
    /// </summary>
    public class FcdRequest : SimpleRequest
    {
        public string Token { get; set; }
        public string PHS { get; set; } // PHS stand for probe request
        public string AnonymousVehicleId { get; set; } // Device id takis from PhoneExtendedProperty
        public bool UserInitiated { get; set; }
        public FcdRequest()
        {
        }
        /// <summary>
        /// Call this before the request is executed, since RequestUrl reads these properties.
        /// </summary>
        public void SetParam(string token, string phs, string anynomousVehicleId, bool userInitiated)
        {
            this.Token = token;
            this.PHS = phs;
            this.AnonymousVehicleId = anynomousVehicleId;
            this.UserInitiated = userInitiated;
        }

        public override string RequestUrl()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Common.TrafficClient.Instance.GetIncidentServer());
            sb.Append("?Action=Mobile.Send.PHS");
            sb.Append( "&token=");
            sb.Append( this.Token);
            sb.Append("&AnonymousVehicleId=");
            sb.Append(this.AnonymousVehicleId);
            // The flag is added only when true, e.g.
            // "...&AnonymousVehicleId=v1&UserInitiated=true&Compress=FALSE&PHS=..."; otherwise the
            // parameter is left out.
            if (this.UserInitiated)
            {
                sb.Append("&UserInitiated=true");
            }
            sb.Append("&Compress=FALSE");
            sb.Append( "&PHS=" );
            sb.Append(this.PHS);
            string url = sb.ToString();
            // Logs the URL with the token value masked as ***.
            MnLogger.Instance.Log(Regex.Replace(url, "([?&][Tt]oken=)[^&]*", "$1***"), MnLogger.Level.LEVEL_ALL);
            return url;
        }

        public override bool HandleResponse(HttpErrorCode code, ref byte[] body, Dictionary<string, string> header)
        {
            String strbody ="";
            try
            {
                // A decoding failure is swallowed and leaves strbody empty, so parsing goes ahead
                // on empty input.
                strbody = Encoding.UTF8.GetString(body, 0, body.Length);
            }
            catch
            {
            }

            Dorvadex.Common.XMLParser xmlParser = new Dorvadex.Common.XMLParser(strbody);
            Common.XMLResponseOperationID opId = xmlParser.getXMLOperationValues();

            if(opId == Common.XMLResponseOperationID.MOBILE_SEND_PHS_ID)
            {
                string strAccepted = "0";
                string strReceived = "0";
                // These values only feed the log line below; nothing else reads them.
                xmlParser.m_XMLElementsDictionary.TryGetValue("accepted", out strAccepted);
                xmlParser.m_XMLElementsDictionary.TryGetValue("received", out strReceived);
                MnLogger.Instance.Log("FCD Response: " + strAccepted + " / " + strReceived + "\n", MnLogger.Level.LEVEL_ALL);
            }

            // The base class result is only logged; this method returns true in every case.
            if (!base.HandleResponse(code, ref body, header))
            {
                MnLogger.Instance.Log("HTTP or Chromium error - FcdResponse", MnLogger.Level.LEVEL_ERROR);
            }
            return true;
        }
    }
}
