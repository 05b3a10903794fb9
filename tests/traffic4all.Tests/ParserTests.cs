/*
 * Feeds hand-written server replies straight into the XML parser and the request classes' reply
 * handlers, with no phone or server running. The tests check the token and incident server paths
 * taken from an auth reply and the incidents taken from a box reply. They also check whether a
 * reply counts as accepted and which status texts count as token errors. The last test checks when
 * a map tile decides that a view needs a new fetch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Phone.Controls.Maps;
using traffic4all.Dorvadex.Common;
using traffic4all.Dorvadex.Requests;
using Xunit;

namespace traffic4all.Tests
{
    public class ParserTests
    {
        [Fact]
        public void AuthReplyGivesTokenAndIncidentServers()
        {
            // An auth reply with a token and four server paths: one Mobile and one TTS path for
            // each of two regions.
            byte[] body = Encoding.UTF8.GetBytes("<Dorvadex docType=\"Mobile.Device.Auth\"><AuthToken expiry=\"2026-12-14T10:00:00Z\">T0K3N</AuthToken><ServerPaths>"
                + "<ServerPath type=\"Mobile\" region=\"EU\">http://eu.incidents.local/mobile</ServerPath><ServerPath type=\"Mobile\" region=\"NA\">http://na.incidents.local/mobile</ServerPath>"
                + "<ServerPath type=\"TTS\" region=\"EU\">http://eu.tiles.local/tts</ServerPath><ServerPath type=\"TTS\" region=\"NA\">http://na.tiles.local/tts</ServerPath></ServerPaths></Dorvadex>");
            GetTokenRequest request = new GetTokenRequest();
            // Parameters are set as for a real request; no assertion looks at them.
            request.SetParam("1001", "3a9107c45e22b8106df3489c0177ae35d26b901f");
            // HandleResponse writes the static token and expiry that every other test shares, so
            // both are saved here and restored in finally.
            string token = DorvadexRequest.AuthTokenID;
            DateTime expiry = DorvadexRequest.ExpirationTime;
            try
            {
                request.HandleResponse(HttpErrorCode.HTTP_OK, ref body, new Dictionary<string, string>());

                Assert.Equal("T0K3N", DorvadexRequest.AuthTokenID);
                // The Mobile paths, not the TTS ones, become the incident servers, one per region.
                Assert.Equal("http://eu.incidents.local/mobile", request.ServerIncidentEU);
                Assert.Equal("http://na.incidents.local/mobile", request.ServerIncidentNA);
            }
            finally
            {
                DorvadexRequest.AuthTokenID = token;
                DorvadexRequest.ExpirationTime = expiry;
            }
        }

        [Fact]
        public void BoxReplyGivesIncidentsAndABadCoordinateFailsTheWholeReply()
        {
            string incident = "<Incident id=\"5001\" version=\"2\" type=\"4\" eventCode=\"201\" latitude=\"{0}\" longitude=\"9.966\" startTime=\"2026-12-14T06:00:00Z\" endTime=\"2026-12-22T06:00:00Z\">"
                + "<ShortDesc>Accident</ShortDesc><Community accuracy=\"Neutral\"><Contributor displayName=\"anna\" trustLevel=\"1\"/></Community></Incident>";
            // Line breaks and indentation between elements are accepted.
            XMLParser good = new XMLParser("<Dorvadex docType=\"Mobile.Incidents.Box\">\n  <Incidents>\n    " + string.Format(incident, "49.813") + "\n  </Incidents>\n</Dorvadex>");
            // The second incident's latitude, 91.5, lies outside the valid range of -90 to 90.
            XMLParser bad = new XMLParser("<Dorvadex docType=\"Mobile.Incidents.Box\"><Incidents>" + string.Format(incident, "49.813") + string.Format(incident, "91.5") + "</Incidents></Dorvadex>");

            Assert.Equal(XMLResponseOperationID.INCIDENTS_OBJECT_ID, good.getXMLOperationValues());
            IncidentObject parsed = Assert.Single(good.m_XMLIncidentsList);
            Assert.Equal("5001", parsed.incidentId);
            Assert.Equal(IncidentTypes.AccidentType, parsed.eventType);
            Assert.Equal(49.813, parsed.coordinate.Latitude);
            // One bad incident makes the whole reply fail instead of yielding only the good one.
            Assert.NotEqual(XMLResponseOperationID.INCIDENTS_OBJECT_ID, bad.getXMLOperationValues());
        }

        [Fact]
        public void BoxAndCancelRepliesSayWhetherTheServerTookThem()
        {
            byte[] box = Encoding.UTF8.GetBytes("<Dorvadex docType=\"Mobile.Incidents.Box\"><Incidents/></Dorvadex>");
            byte[] refused = Encoding.UTF8.GetBytes("<Dorvadex statusText=\"IncidentNotFound\"/>");
            // LocationRect takes north, west, south, east.
            GetIncidentsInBoxRequest boxRequest = new GetIncidentsInBoxRequest { Rect = new LocationRect(-10, -20, -11, -19) };

            // An empty Incidents element still counts as an accepted reply.
            Assert.True(boxRequest.HandleResponse(HttpErrorCode.HTTP_OK, ref box, new Dictionary<string, string>()));
            // A Dorvadex error status with IncidentNotFound makes the cancel handler report
            // failure.
            Assert.False(new CancelIncidentRequest().HandleResponse(HttpErrorCode.HTTP_ERROR_DORVADEX, ref refused, new Dictionary<string, string>()));
        }

        [Fact]
        public void RefusedTokenReplyIsATokenError()
        {
            // Both BadToken and TokenExpired map to the token error; a different status such as
            // IncidentNotFound does not.
            Assert.Equal(XMLResponseOperationID.TOKEN_EXPIRED_ERROR, new XMLParser("<Dorvadex statusText=\"BadToken\"/>").getXMLOperationValues());
            Assert.Equal(XMLResponseOperationID.TOKEN_EXPIRED_ERROR, new XMLParser("<Dorvadex statusText=\"TokenExpired\"/>").getXMLOperationValues());
            Assert.NotEqual(XMLResponseOperationID.TOKEN_EXPIRED_ERROR, new XMLParser("<Dorvadex statusText=\"IncidentNotFound\"/>").getXMLOperationValues());
        }

        [Fact]
        public void MapTileFetchesAgainOnlyWhenTheViewLeavesTheFetchedArea()
        {
            MapTile tile = new MapTile();
            LocationRect view = new LocationRect(49.9, 9.8, 49.7, 10.1);
            // A fresh tile has no fetched area yet, so any view needs a fetch.
            Assert.True(tile.needsNewIncidents(view));

            tile.rect = new LocationRect(50.0, 9.7, 49.6, 10.2);
            // The view, 49.9 to 49.7 in latitude and 9.8 to 10.1 in longitude, fits inside the
            // fetched 50.0 to 49.6 and 9.7 to 10.2, so no fetch.
            Assert.False(tile.needsNewIncidents(view));
            // The north edge at 50.1 passes the fetched 50.0, so this view fetches even though
            // most of it overlaps.
            Assert.True(tile.needsNewIncidents(new LocationRect(50.1, 9.8, 49.9, 10.1)));
            // A view with no overlap at all also fetches.
            Assert.True(tile.needsNewIncidents(new LocationRect(41.0, -74.1, 40.6, -73.9)));
        }
    }
}
