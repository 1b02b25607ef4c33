/*
 * These tests check the control's business-object jobs without a live service. Each test wraps its
 * calls in TestHost.Mocking, followed by pairs of a business-object name and the XML that object
 * is to answer. Requests go in as InputDataModel through TestHost.Request, and the JSON replies
 * are parsed and checked field by field. The last test runs outside Mocking, where the client
 * library's logon throws. It checks that the refusal reaches the page as the reply's ErrorMessage
 * rather than as an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrateVia.Models.Interop;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrateVia.Tests
{
    /// <summary>
    /// Business-object jobs: the client library's logon refuses, so they are tried behind it
    /// through the code's own mocking mode.
    /// </summary>
    public class BusinessObjectTests
    {
        /// <summary>
        /// This ESPQRY reply names the table that holds the key being followed. Each mocked run of
        /// the following test feeds it first.
        /// </summary>
        const string KeyTable = "<Query><Item><TableName>ArCustomer</TableName></Item></Query>";

        [Fact]
        public void HarmonyFollowingTracksUntracksAndAsksWhetherTracked()
        {
            var Control = TestHost.Create();
            string Key = "<Query><KeyField>Customer</KeyField><KeyValue>0000001</KeyValue></Query>";
            TestHost.Mocking(() =>
            {
                // Track and untrack are answered "true" after the COMTRL post. IsTracked follows
                // COMQRL's Found flag: Y gives "true" here, and N gives "false" in the second run.
                Assert.Equal("true", Control.HarmonyFollowing("TrackHistory", Key));
                Assert.Equal("true", Control.HarmonyFollowing("UnTrackHistory", Key));
                Assert.Equal("true", Control.HarmonyFollowing("IsTracked", Key));
            }, "ESPQRY", KeyTable, "COMTRL", "<PostComtrl/>", "COMQRL", "<Query><Found>Y</Found></Query>");
            TestHost.Mocking(() => Assert.Equal("false", Control.HarmonyFollowing("IsTracked", Key)),
                "ESPQRY", KeyTable, "COMQRL", "<Query><Found>N</Found></Query>");

            // An ESPQRY reply that names no table leaves the key field unresolved, and the error
            // must quote 'Customer'. Assert.Throws<Exception> accepts only that exact type, not a
            // subclass.
            var Error = Assert.Throws<Exception>(() => TestHost.Mocking(() => Control.HarmonyFollowing("TrackHistory", Key), "ESPQRY", "<Query/>"));
            Assert.Contains("'Customer'", Error.Message);
        }

        [Fact]
        public void PredictiveSearchListsTheMatches()
        {
            var Control = TestHost.Create();
            string Reply = "<Query><HeaderDetails><Columns><Column>Key</Column><Column>Name</Column><Column>Short</Column><Column>Town</Column></Columns></HeaderDetails>" +
                           "<Row><Key>0000001</Key><Name>Bikes Ltd</Name><Short>B</Short><Town>Leeds</Town><Image>b.png</Image></Row></Query>";
            TestHost.Mocking(() =>
            {
                // The table goes in KeyField and the typed text in KeyFieldValue. The assertions
                // fix the mapping: Key becomes Id, Name becomes Description, Town (the fourth
                // column) becomes AdditionalField1, and Image becomes a 48 by 48 thumbnail URL.
                var Matches = JArray.Parse(TestHost.Request(Control, new InputDataModel { Operation = "performPredictiveSearch", KeyField = "ArCustomer", KeyFieldValue = "Bik" }));
                Assert.Equal("0000001", (string)Matches[0]["Id"]);
                Assert.Equal("Bikes Ltd", (string)Matches[0]["Description"]);
                Assert.Equal("Leeds", (string)Matches[0]["AdditionalField1"]);
                Assert.EndsWith("/ImageThumbnail?FileName=b.png&Width=48&Height=48", (string)Matches[0]["Image"]);
            }, "ESPQRY", Reply);
        }

        [Fact]
        public void CardsAndTilesQueryTheirBusinessObjects()
        {
            var Control = TestHost.Create();
            TestHost.Mocking(() =>
            {
                // FinalParameter names the card and KeyFieldValue carries the key as a JSON
                // string. ARSQRY's XML comes back as JSON, so Customer.Name is readable as a
                // property.
                var Card = JObject.Parse(TestHost.Request(Control, new InputDataModel { Operation = "queryForCard", FinalParameter = "CUSTOMER", KeyFieldValue = "\"0000001\"" }));
                Assert.Equal("Bikes Ltd", (string)Card["Customer"]["Name"]);

                // Application is a JSON array of tile ids. FinalParameter maps each id to its
                // parameters, given as a JSON string nested inside JSON. AdditionalField1 maps
                // each id to its tile type. The COMQTL XML returns under Tiles.
                var Tiles = JObject.Parse(TestHost.Request(Control, new InputDataModel
                {
                    Operation = "queryForTiles", Application = "[\"TILE_1\"]", KeyField = "COMQTL", KeyFieldValue = "{\"Customer\":\"0000001\"}",
                    FinalParameter = "{\"TILE_1\":\"{\\\"Currency\\\":\\\"USD\\\"}\"}", AdditionalField1 = "{\"TILE_1\":\"ORDER_VALUE\"}"
                }));
                Assert.Equal("12", (string)Tiles["Tiles"]["TILE_1"]["Value"]);
            }, "ARSQRY", "<Customer><Name>Bikes Ltd</Name></Customer>", "COMQTL", "<Tiles><TILE_1><Value>12</Value></TILE_1></Tiles>");
        }

        [Fact]
        public void RefusedLogonReachesThePageAsAnErrorMessage()
        {
            var Control = TestHost.Create();
            string Multi = TestHost.Example("collateral/UX_CARD_MULTI.xml");
            // The MULTI card lists two business objects in a leading JSON comment. It is written
            // into the example collateral folder and removed in finally, so other tests never find
            // it.
            File.WriteAllText(Multi, "<!--{ \"BusinessObject\": \"ARSQRY;SORQRY\" }--><Query><ARSQRY><Key/></ARSQRY></Query>");
            try
            {
                // The single-object card and the multi-object card must each turn the refused
                // logon into an ErrorMessage.
                foreach (string Card in new[] { "CUSTOMER", "MULTI" })
                {
                    var Reply = JObject.Parse(TestHost.Request(Control, new InputDataModel { Operation = "queryForCard", FinalParameter = Card, KeyFieldValue = "\"1\"" }));
                    Assert.Contains("Logon refused", (string)Reply["ErrorMessage"]);
                }
            }
            finally
            {
                File.Delete(Multi);
            }
        }
    }
}
