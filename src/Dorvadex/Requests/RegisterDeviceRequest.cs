/*
 * Builds the device-registration request for the Dorvadex server and handles its reply. SetParam
 * stores the device fields, passing the raw hardware id through MD5Core.GetHashString, and then
 * derives AuthCode from them, so it has to run before RequestUrl, which dereferences HardwareId.
 * RequestUrl places the lowercased hardware id, the escaped strings and the auth code into one
 * query string. HandleResponse parses the reply as XML and, for a device-register operation
 * carrying DeviceId, stores that id on DorvadexRequest and, when present, on App.AppStates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using traffic4all.Dorvadex.Common;
using traffic4all.DebugCode;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;

namespace traffic4all.Dorvadex.Requests
{
    public class RegisterDeviceRequest : SimpleRequest
    {
        public List<string> m_ResponseKeyList;

        public string HardwareId { get; set; }
        public string SystemVersion { get; set; }
        public string DeviceModel { get; set; }
        public string AppVersion { get; set; }
        public string AuthCode { get; set; }

        public RegisterDeviceRequest()
        {

        }

        public void SetParam(string hardwareId, string deviceModel, string sysVersion, string appVersion, bool saveToSettings = false)
        {
            HardwareId = MD5Core.GetHashString(hardwareId);
            DeviceModel = deviceModel;
            SystemVersion = sysVersion;
            AppVersion = appVersion;
            // The auth code is computed last because generateAuthCode reads HardwareId,
            // AppVersion, DeviceModel and SystemVersion; calling it earlier would hash unset or
            // stale values.
            AuthCode = generateAuthCode();
        }

        /// <summary>
        /// Model and version strings are URL-escaped; the auth code is computed over the raw
        /// values.
        /// </summary>
        public override string RequestUrl()
        {
            const string format =  "{0}?Action=Mobile.Device.Register" +
                                         "&hardwareId={1}" +
                                         "&vendorId={2}" +
                                         "&deviceModel={3}" +
                                         "&systemVersion={4}" +
                                         "&appVersion={5}" +
                                         "&token={6}" +
                                         "&Compress=FALSE";

            // The hardware id is lowercased here as it is in generateAuthCode, so the URL and the
            // token are built from the same form of it.
            return string.Format(format,
                                     ServerInfo.DorvadexBaseURL,
                                     HardwareId.ToLower(),
                                     ServerInfo.DorvadexVendorId,
                                     Uri.EscapeDataString(DeviceModel),
                                     Uri.EscapeDataString(SystemVersion),
                                     Uri.EscapeDataString(AppVersion),
                                     AuthCode);
        }

        /// <summary>
        /// Joins vendor id, lowercased hardware id, app version, model, system version and vendor
        /// token with "|" and lowercases the whole string before hashing, so the letter case of any
        /// field does not change the code; for example, fields "v", "ab", "1.0", "X", "8.0" and "t"
        /// hash the text "v|ab|1.0|x|8.0|t".
        /// </summary>
        private string generateAuthCode()
        {
            var sb = new StringBuilder();
            sb.Append(ServerInfo.DorvadexVendorId)
                                    .Append("|")
                                    .Append(HardwareId.ToLower())
                                    .Append("|")
                                    .Append(AppVersion)
                                    .Append("|")
                                    .Append(DeviceModel)
                                    .Append("|")
                                    .Append(SystemVersion)
                                    .Append("|")
                                    .Append(ServerInfo.DorvadexVendorToken); // Mobile app Token 

            return GetSHA1Hash(sb.ToString().ToLower());
            
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of text with SHA-1 and renders each of the 20 digest bytes as two
        /// lowercase hex digits, giving a 40-character string.
        /// </summary>
        private static string GetSHA1Hash(string text)
        {
            SHA1 sha = new SHA1Managed();
            byte[] buffer;
            string temp = null;
            string temp2 = null;

            buffer = Encoding.UTF8.GetBytes(text);
            byte[] hash = sha.ComputeHash(buffer);
            foreach (Byte num in hash)
            {
                temp2 = Convert.ToString(num, 16);
                // Convert.ToString with base 16 drops leading zeros, so a byte of 0x0A yields "a"
                // and is padded to "0a" to keep every byte two characters wide.
                if (temp2.Length == 1)
                {
                    temp2 = ("0" + temp2);

                }
                temp = temp + temp2;
            }
            return temp;
        }

        ///Parse the server response for registration info
        public override bool HandleResponse(HttpErrorCode code, ref byte[] body, Dictionary<string, string> header)
        {
            string responseXml = "";
            // If decoding throws, for instance on a null body, the exception is swallowed and
            // parsing still runs.
            try
            {
                responseXml = Encoding.UTF8.GetString(body, 0, body.Length);
            }
            catch { }

            //Read Dictionary for correct Operations and correct response
            XMLParser parser = new XMLParser(responseXml);

            // This will do the correct response handling based on operations
            XMLResponseOperationID Op = parser.getXMLOperationValues();
            // The id is taken only from replies parsed as a device-register operation; any other
            // operation leaves RegDeviceID as it was.
            if (Op == XMLResponseOperationID.DEVICE_REGISTER_OPERATION)
            {
                if (parser.m_XMLElementsDictionary.ContainsKey("DeviceId"))
                {
                    DorvadexRequest.RegDeviceID = parser.m_XMLElementsDictionary["DeviceId"];
                    // AppStates may not exist yet during startup, so the id is also kept on
                    // DorvadexRequest.
                    if (App.AppStates != null)
                    {
                        App.AppStates.RegDeviceID = DorvadexRequest.RegDeviceID;
                    }

                    MnLogger.Instance.Log("\nClientRegistration() RegDeviceID: " + DorvadexRequest.RegDeviceID + "\n", MnLogger.Level.LEVEL_ALL);
                }

                if (DorvadexRequest.RegDeviceID == null)
                {
                    // For failure still allow app to load
                    DorvadexRequest.RegDeviceID = null;
                    if (App.AppStates != null)
                    {
                        App.AppStates.RegDeviceID = null;
                    }
                }
            }

            // The base handler runs after the registration fields are read, and a false result
            // from it is only logged; this method returns true in every case.
            if (!base.HandleResponse(code, ref body, header))
            {
                MnLogger.Instance.Log("Client registration HTTP or Chromium error - RegisterDeviceRequest", MnLogger.Level.LEVEL_ALL);
            }

            return true;
        }

    }
}
