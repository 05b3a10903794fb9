/*
 * Requests an authentication token for the device and stores what the server returns. SetParam
 * must run before RequestUrl, because it computes AuthCode from the vendor id, DeviceId and UDId
 * at that moment. On a successful reply, the parsed XML supplies the token and several server
 * paths. The token and the two general paths go into static fields on DorvadexRequest that other
 * requests read. The four regional paths go into this object's properties.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Security.Cryptography;
using System.Text;
using traffic4all.DebugCode;
using traffic4all.Dorvadex.Common;

namespace traffic4all.Dorvadex.Requests
{
    /// <summary>
    /// communicates with dorvadex server
    /// and updates the token properly
    /// </summary>
    public class GetTokenRequest : SimpleRequest
    {
        public String DeviceId { get; set; }
        public String UDId { get; set; }

        public String AuthCode { get; set; }

        public bool SaveToSettings { get; set; }
        
        // after the request has finished
        // this member will be set according to
        // the response code
        public String tokenResponse { get; private set; }
        public String ServerIncidentEU { get; private set; }
        public String ServerIncidentNA { get; private set; }
        public String ServerMapEU { get; private set; }
        public String ServerMapNA { get; private set; }


        public GetTokenRequest()
        {


        }

        /// <summary>
        /// UDId must not be null, because generateAuthCode lowercases it. Changing DeviceId or UDId
        /// afterwards does not refresh AuthCode.
        /// </summary>
        public void SetParam(String deviceId, String udId, bool saveToSettings = false)
        {
            this.DeviceId = deviceId;
            this.UDId = udId;
            AuthCode = this.generateAuthCode();
            SaveToSettings = saveToSettings;

        }

        /// <summary>
        /// Sends the AuthCode computed earlier as the token parameter.
        /// </summary>
        public override string RequestUrl()
        {
            var Query = new StringBuilder();
            Query.Append(ServerInfo.DorvadexBaseURL);
            Query.Append("?Action=Mobile.Device.Auth");
            Query.Append("&vendorId=" + ServerInfo.DorvadexVendorId);
            Query.Append("&deviceId=" + DeviceId);
            Query.Append("&token=" + AuthCode);
            Query.Append("&Compress=FALSE");

            return Query.ToString();
        }
        /// <summary>
        /// calc authentification
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string GetSHA1Hash(String text)
        {
            // Lowercases the text before hashing and returns 40 lowercase hex characters, with
            // bytes below 0x10 padded to two digits.
            SHA1 sha1 = new SHA1Managed();
            byte[] buffer = Encoding.UTF8.GetBytes(text.ToLower());


            string result = null;
            String temp = null;
            foreach (var item in sha1.ComputeHash(buffer))
            {
                temp = Convert.ToString(item, 16);
                if (temp.Length == 1)
                    temp = "0" + temp;
                result += temp;
            }
            return result;
        }


        /// <summary>
        /// Generates the authentication code according to the API description
        /// </summary>
        /// <returns></returns>
        private String generateAuthCode()
        {
            // Builds vendorId|deviceId|MD5 of the lowercased UDId, lowercases it all and hashes it
            // with SHA-1. Any change to the order or the separator changes the code that is sent.
            var value = new StringBuilder();
            value.Append(ServerInfo.DorvadexVendorId);
            value.Append("|");
            value.Append(DeviceId);
            value.Append("|");
            value.Append(Common.MD5Core.GetHashString(this.UDId.ToLower()));

            return GetSHA1Hash(value.ToString().ToLower());

        }

        /// <summary>
        /// Handles the response by parsing the tokenResponse from the XML
        /// </summary>
        /// <param name="code"></param>
        /// <param name="body"></param>
        public override bool HandleResponse(HttpErrorCode code, ref byte[] body, Dictionary<String, String> header)
        {
            String response = "";
            // The body is parsed only for HTTP_OK. A null or undecodable body is logged and then
            // parsed as an empty string.
            if (code == HttpErrorCode.HTTP_OK)
            {

                try
                {
                    response = System.Text.Encoding.UTF8.GetString(body, 0, body.Length);
                }
                catch (Exception ex)
                {
                    MnLogger.Instance.Log(ex.ToString(), MnLogger.Level.LEVEL_ALL);
                }
                XMLParser xmlParser = new XMLParser(response);
                XMLResponseOperationID resultOperationID = xmlParser.getXMLOperationValues();

                if (resultOperationID == XMLResponseOperationID.DEVICE_AUTH_OPERATION)
                {
                    if (xmlParser.m_XMLElementsDictionary.ContainsKey("AuthToken"))
                    {
                        DorvadexRequest.AuthTokenID = xmlParser.m_XMLElementsDictionary["AuthToken"];
                        MnLogger.Instance.Log("AuthTokenID received", MnLogger.Level.LEVEL_ALL);
                    }

                    // ExpirationTime is always set to 25 minutes from now. An expiry element only
                    // triggers the log line; its value is not read.
                    DorvadexRequest.ExpirationTime = DateTime.Now.AddMinutes(25);
                    if (xmlParser.m_XMLElementsDictionary.ContainsKey("expiry"))
                    {
                        MnLogger.Instance.Log("ExpirationTime: " + DorvadexRequest.ExpirationTime, MnLogger.Level.LEVEL_ALL);
                    }

                    // Each regional path is copied only when its key is present, so a missing key
                    // leaves that property at its earlier value.
                    if (xmlParser.m_XMLElementsDictionary.ContainsKey(ServerInfo.SERVER_PATH_MAPTILES_EU))
                    {
                        this.ServerMapEU = xmlParser.m_XMLElementsDictionary[ServerInfo.SERVER_PATH_MAPTILES_EU];
                    }

                    if (xmlParser.m_XMLElementsDictionary.ContainsKey(ServerInfo.SERVER_PATH_MAPTILES_NA))
                    {
                        this.ServerMapNA = xmlParser.m_XMLElementsDictionary[ServerInfo.SERVER_PATH_MAPTILES_NA];
                    }

                    if (xmlParser.m_XMLElementsDictionary.ContainsKey(ServerInfo.SERVER_PATH_INCIDENTS_EU))
                    {
                        this.ServerIncidentEU = xmlParser.m_XMLElementsDictionary[ServerInfo.SERVER_PATH_INCIDENTS_EU];
                    }

                    if (xmlParser.m_XMLElementsDictionary.ContainsKey(ServerInfo.SERVER_PATH_INCIDENTS_NA))
                    {
                        this.ServerIncidentNA = xmlParser.m_XMLElementsDictionary[ServerInfo.SERVER_PATH_INCIDENTS_NA];
                    }

                    // Unlike the region-specific paths, these two are written to shared static
                    // fields on DorvadexRequest, so they affect every later request.
                    if (xmlParser.m_XMLElementsDictionary.ContainsKey(ServerInfo.SERVER_PATH_MAPTILES))
                    {
                        DorvadexRequest.serverMapTiles = xmlParser.m_XMLElementsDictionary[ServerInfo.SERVER_PATH_MAPTILES];
                        MnLogger.Instance.Log("serverMapTiles: " + DorvadexRequest.serverMapTiles, MnLogger.Level.LEVEL_ALL);
                    }

                    if (xmlParser.m_XMLElementsDictionary.ContainsKey(ServerInfo.SERVER_PATH_INCIDENTS))
                    {
                        DorvadexRequest.serverIncidents = xmlParser.m_XMLElementsDictionary[ServerInfo.SERVER_PATH_INCIDENTS];
                        MnLogger.Instance.Log("serverIncidents: " + DorvadexRequest.serverIncidents, MnLogger.Level.LEVEL_ALL);
                    }
                    
                }
            }

            // tokenResponse is set only when the base handler reports success and the body decoded
            // to non-empty text.
            if (base.HandleResponse(code, ref body, header))
            {
                if (!(String.IsNullOrEmpty(response)))
                    this.tokenResponse = response;
            }
            else
            {
                MnLogger.Instance.Log("HTTP or Chromium error - GetTokenRequest", MnLogger.Level.LEVEL_ALL);
            }

         
          

            // Always true, whatever the HTTP outcome.
            return true;
        }

    }
}
