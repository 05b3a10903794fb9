using System.Collections.Generic;
using System.Text;
using traffic4all.Dorvadex.Requests;
using Xunit;

namespace traffic4all.Tests
{
    public class ParserTests
    {
        [Fact]
        public void AuthReplyGivesTokenAndIncidentServers()
        {
            byte[] body = Encoding.UTF8.GetBytes("<Dorvadex docType=\"Mobile.Device.Auth\"><AuthToken expiry=\"2026-12-14T10:00:00Z\">T0K3N</AuthToken><ServerPaths>"
                + "<ServerPath type=\"Mobile\" region=\"EU\">http://eu.incidents.local/mobile</ServerPath><ServerPath type=\"Mobile\" region=\"NA\">http://na.incidents.local/mobile</ServerPath>"
                + "<ServerPath type=\"TTS\" region=\"EU\">http://eu.tiles.local/tts</ServerPath><ServerPath type=\"TTS\" region=\"NA\">http://na.tiles.local/tts</ServerPath></ServerPaths></Dorvadex>");
            GetTokenRequest request = new GetTokenRequest();
            request.SetParam("1001", "3a9107c45e22b8106df3489c0177ae35d26b901f");

            request.HandleResponse(HttpErrorCode.HTTP_OK, ref body, new Dictionary<string, string>());

            Assert.Equal("T0K3N", DorvadexRequest.AuthTokenID);
            Assert.Equal("http://eu.incidents.local/mobile", request.ServerIncidentEU);
            Assert.Equal("http://na.incidents.local/mobile", request.ServerIncidentNA);
        }
    }
}
