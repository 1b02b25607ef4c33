/*
 * Tests silent mode and the Harmony service against a StandInServer started in the test process,
 * on a loopback port chosen when the class loads. The server writes a line for each request into a
 * HookedLog. The helpers poll that log (WaitFor, LogLine), answer scripts the control posts and
 * then waits on (Answered), or react to a request line before the server replies (AnsweredEarly).
 * Each test writes its own settings file with Harmony switched on. Each one also resets the static
 * SharedHelpers flags in finally, because the control keeps its mode in those statics and later
 * tests would inherit it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BrateVia.Helpers;
using BrateVia.Models.Interop;
using Newtonsoft.Json.Linq;
using ServiceStandIn;
using Xunit;

namespace BrateVia.Tests
{
    /// <summary>
    /// Silent mode and the Harmony service, against the services' stand-in started in-process on
    /// a free local port.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// Static initialisers run in textual order, so Log and Server exist before StartServer
        /// uses Server. Declaring Address above them would call Start on a null Server.
        /// </summary>
        static readonly HookedLog Log = new HookedLog();
        static readonly StandInServer Server = new StandInServer { Log = Log };
        static readonly string Address = StartServer();

        static string StartServer()
        {
            // Port 0 lets the system pick a free loopback port; the test reads it, then releases
            // it so the server can bind the same port.
            var Probe = new TcpListener(IPAddress.Loopback, 0);
            Probe.Start();
            string Prefix = "http://localhost:" + ((IPEndPoint)Probe.LocalEndpoint).Port + "/";
            Probe.Stop();
            Server.Start(Prefix);
            return Prefix;
        }

        static string Settings(string Name, string Extra)
        {
            // Copies the example settings, replacing the HarmonyEnabled False element with True
            // plus a HarmonyServiceAddress under the server's harmony/ path and any Extra
            // elements. If that exact element text is absent, Replace changes nothing.
            string File = Path.Combine(Path.GetTempPath(), Name);
            System.IO.File.WriteAllText(File, System.IO.File.ReadAllText(TestHost.Example("settings.xml"))
                .Replace("<HarmonyEnabled Value=\"False\" />", "<HarmonyEnabled Value=\"True\" /><HarmonyServiceAddress Value=\"" + Address + "harmony/\" />" + Extra));
            return File;
        }

        static string WaitFor(Func<string> Found)
        {
            // Polls up to 300 times at 100 ms, about 30 seconds, returning the first non-empty
            // result or throwing TimeoutException.
            for (int i = 0; i < 300; i++)
            {
                string Text = Found();
                if (!string.IsNullOrEmpty(Text))
                    return Text;
                Thread.Sleep(100);
            }
            throw new TimeoutException();
        }

        static string LogLine(string Part)
        {
            // Reads under a lock on the log, which request lines reach from other threads. Returns
            // the last line containing Part, or null if none does.
            lock (Log)
                return Log.ToString().Split('\n').LastOrDefault(l => l.Contains(Part));
        }

        /// <summary>
        /// Runs a call into the page, which in silent mode posts its script and waits; answers it
        /// as the web page does and returns the script that was posted.
        /// </summary>
        static string Answered(Func<string> Call, string Result)
        {
            // Counts the InvokeScript lines before the call so the first new one after it is taken
            // as this call's script.
            Func<string[]> Scripts = () => { lock (Log) return Log.ToString().Split('\n').Where(l => l.Contains("api/UXPushWeb/InvokeScript")).ToArray(); };
            int Before = Scripts().Length;
            var Running = Task.Run(Call);
            string Script = WaitFor(() => Scripts().Length > Before ? Scripts().Last() : null);
            // The answer is held back half a second after the script line appears in the log.
            Thread.Sleep(500);
            // The answer goes out as an invocationCallback carrying the CallbackId read from that
            // script line.
            Push("invocationCallback", Result, Regex.Match(Script, "CallbackId=([^ ]+)").Groups[1].Value);
            // Wait rethrows any exception from Call, so a failing call fails the test here.
            Running.Wait();
            return Script;
        }

        /// <summary>
        /// Runs Call while Answer, given the line of the request that Part names, answers as the web
        /// page does before the stand-in has replied to that request; returns Call's result.
        /// </summary>
        static string AnsweredEarly(Func<string> Call, string Part, Action<string> Answer)
        {
            // OnLine runs inside the log's WriteLine, before the server replies, so the answer is
            // pushed while the request is still open. The pause then holds that reply back half a
            // second.
            Log.OnLine = Line => { if (Line.Contains(Part)) { Answer(Line); Thread.Sleep(500); } };
            try
            {
                var Running = Task.Run(Call);
                // Fails if Call has not returned within 10 seconds.
                Assert.True(Running.Wait(10000));
                return Running.Result;
            }
            finally
            {
                // Reset to a no-op even when the call fails, so later request lines are not
                // answered by this handler.
                Log.OnLine = Line => { };
            }
        }

        static void Push(string Event, string Application, string KeyField)
        {
            // Broadcast must reach exactly one connection. The event name goes in
            // AdditionalField1, its payload in Application, and the callback id or value in
            // KeyField.
            Assert.Equal(1, Server.Broadcast(JObject.FromObject(new InputDataModel { Operation = "eventTrigged", AdditionalField1 = Event, Application = Application, KeyField = KeyField })));
        }

        [Fact]
        public void SilentModeSendsScreensAndScriptsToThePushServiceAndTakesItsEvents()
        {
            var Callbacks = new List<string>();
            // The extra settings add a web id, a web address under UXTools/, and a company name
            // holding an escaped ampersand and a #, which must survive URL encoding in the session
            // request.
            string Silent = Settings("settings-silent-test.xml", "<WebId Value=\"web-test\" /><WebAddress Value=\"" + Address + "UXTools/\" /><CompanyName Value=\"Bikes &amp; Co #1\" />");
            var Control = TestHost.Create(Callbacks, Silent);
            try
            {
                // The asynchronous start-up switches to silent mode and connects to the push hub.
                // The connection token from that request must reappear as ConnectionId in
                // InitializeSession.
                Control.InitializeTemplatesAsync("", "");
                Assert.True(SharedHelpers.SilentMode);
                string Connect = LogLine("/UXTools/signalr/hubs/signalr/connect?");
                string Token = Regex.Match(Connect, "connectionToken=([^& ]+)").Groups[1].Value;
                string Session = WaitFor(() => LogLine("InitializeSession"));
                Assert.Contains("/UXTools/api/UXPushWeb/InitializeSession?SessionId=web-test&ConnectionId=" + Token + "&SYSPROXml=", Session);
                // The whole settings file travels URL-encoded as SYSPROXml, so decoding it must
                // give back the file's text exactly.
                Assert.Equal(File.ReadAllText(Silent), Uri.UnescapeDataString(Regex.Match(Session, "&SYSPROXml=([^& ]*)").Groups[1].Value));
                Control.InitializeTemplates("", "");
                Assert.Equal(Address + "UXTools/", SharedHelpers.FusionServiceAddress);

                Control.OpenQueryLayoutFull(TestHost.Example("layout.json"), "");
                string Screen = LogLine("InitializeHtmlForScreen");
                Assert.Contains("SessionId=web-test", Screen);
                Assert.Contains("Customer order", Screen);
                Assert.Contains("Welcome:", Screen);

                // A pushed fieldChange event is expected to reach the host callbacks as
                // event|field|value.
                Push("fieldChange", "SOPop.Quantity", "7");
                WaitFor(() => Callbacks.Contains("fieldChange|SOPop.Quantity|7") ? "yes" : null);

                // These calls wait for the page's answer, so they run through Answered. The
                // expected strings show how many times quotes are escaped at each layer of the
                // posted script.
                string Script = Answered(() => Control.BindDataInFullXml(TestHost.Example("data.xml"), ""), "bound");
                Assert.Contains("sysproInterop.callFromSYSPRO(\\\"bindDataTo\\\"", Script);
                Assert.Contains("000123", Script);
                Script = Answered(() => Control.InvokeSYSPROScriptFunction("pageCallback", "out", "3"), "Done");
                Assert.Contains("executeScript", Script);
                Assert.Contains("pageCallback({\\\\\\\"OutputData\\\\\\\":\\\\\\\"out\\\\\\\",\\\\\\\"CallbackIndex\\\\\\\":\\\\\\\"3\\\\\\\"});", Script);
                // SetFocus is answered as soon as its InvokeScript line is logged, before the
                // server replies, and must still return the early answer.
                Assert.Equal("early", AnsweredEarly(() => Control.SetFocus("SOPop.Quantity", ""), "api/UXPushWeb/InvokeScript",
                    Line => Push("invocationCallback", "early", Regex.Match(Line, "CallbackId=([^ ]+)").Groups[1].Value)));

                string Saved = Path.Combine(Path.GetTempPath(), "saved-layout-test.json");
                // The page's answer here is the layout JSON, which is expected to be written to
                // the given file.
                Answered(() => Control.SaveVisualBuilderLayout(Saved, ""), "{\"Title\":\"Designed\",\"Columns\":[]}");
                Assert.Equal("Designed", (string)JObject.Parse(File.ReadAllText(Saved))["Title"]);

                // A popup returns the pushed popupDialogButtonClicked payload unchanged. The first
                // popup is answered after its RenderHtmlAndSend line is logged, and the second
                // before the server replies to it.
                var Popup = Task.Run(() => Control.ShowPopupDialog(File.ReadAllText(TestHost.Example("popup.json")), ""));
                Assert.Contains("\\\"ActionName\\\":\\\"showPopupDialog\\\"", WaitFor(() => LogLine("RenderHtmlAndSend")));
                Thread.Sleep(500);
                Push("popupDialogButtonClicked", "{\"ButtonIdClicked\":\"yes\",\"OptionIdSelected\":\"hold\",\"CheckBoxChecked\":true}", "");
                Assert.Equal("{\"ButtonIdClicked\":\"yes\",\"OptionIdSelected\":\"hold\",\"CheckBoxChecked\":true}", Popup.Result);
                Assert.Contains("\"ButtonIdClicked\":\"no\"", AnsweredEarly(() => Control.ShowPopupDialog(File.ReadAllText(TestHost.Example("popup.json")), ""), "RenderHtmlAndSend",
                    Line => Push("popupDialogButtonClicked", "{\"ButtonIdClicked\":\"no\"}", "")));

                // A first screen opened before any start-up: the host's settings switch to silent mode on the way.
                SharedHelpers.SilentMode = false;
                // With both flags cleared and a settings copy whose True values become False,
                // opening a layout on a fresh control with no start-up call must still post one
                // more InitializeHtmlForScreen.
                SharedHelpers.SYSPROInfoLoaded = false;
                string FirstSettings = Silent.Replace("silent-test", "silent-first-test");
                File.WriteAllText(FirstSettings, File.ReadAllText(Silent).Replace("\"True\"", "\"False\""));
                Func<int> Screens = () => { lock (Log) return Log.ToString().Split('\n').Count(l => l.Contains("InitializeHtmlForScreen")); };
                int Before = Screens();
                TestHost.Create(null, FirstSettings).OpenQueryLayoutFull(TestHost.Example("layout.json"), Path.Combine(Path.GetTempPath(), "silent-first-test.html"));
                Assert.Equal(Before + 1, Screens());
            }
            finally
            {
                // These statics are shared by every control in the process, so they are cleared to
                // keep other tests out of silent mode and Harmony.
                SharedHelpers.SilentMode = false;
                SharedHelpers.HarmonyEnabled = false;
                SharedHelpers.SYSPROInfoLoaded = false;
            }
        }

        [Fact]
        public void HarmonySessionFollowingAndPageCallsReachTheHarmonyService()
        {
            var Control = TestHost.Create(null, Settings("settings-harmony-test.xml", ""));
            // Cleared first so the WaitFor below sees only a session made by this control's
            // start-up.
            SharedHelpers.HarmonySession = null;
            try
            {
                Control.InitializeTemplatesAsync("", "");
                string Session = WaitFor(() => SharedHelpers.HarmonySession);
                Assert.Contains("POST /harmony/Session/Create", LogLine("Session/Create"));
                // The result must name Follow/Summary with a query string built from the key value
                // and ArCustomer, the table given in the ESPQRY result passed to TestHost.Mocking.
                TestHost.Mocking(() =>
                {
                    var Follow = JObject.Parse(Control.HarmonyFollowing("Summary", "<Query><KeyField>Customer</KeyField><KeyValue>0000001</KeyValue></Query>"));
                    Assert.Equal("/harmony/Follow/Summary", (string)Follow["Method"]);
                    Assert.Equal("Alias=&KeyTable=ArCustomer&KeyColumn=Customer&KeyValue=0000001&FollowField=&Context=", (string)Follow["Parameters"]);
                }, "ESPQRY", "<Query><Item><TableName>ArCustomer</TableName></Item></Query>");
                // callHarmonyService takes the verb in KeyField, the method path in KeyFieldValue
                // and the query or body in FinalParameter. A POST body comes back as a JSON
                // string, and the request must carry the session id.
                var Get = JObject.Parse(JToken.Parse(TestHost.Request(Control, new InputDataModel { Operation = "callHarmonyService", KeyField = "GET", KeyFieldValue = "Activity/List", FinalParameter = "Top=5", AdditionalField1 = "{}" })).ToString());
                Assert.Equal(new[] { "/harmony/Activity/List", "Top=5" }, new[] { (string)Get["Method"], (string)Get["Parameters"] });
                var Post = JObject.Parse(JToken.Parse(TestHost.Request(Control, new InputDataModel { Operation = "callHarmonyService", KeyField = "POST", KeyFieldValue = "Activity/Add", FinalParameter = "note" })).ToString());
                Assert.Equal("\"note\"", (string)Post["Parameters"]);
                Assert.Contains("SessionId=" + Session, LogLine("Activity/Add"));

                // A session id the server never issued is expected back as an ErrorMessage, not as
                // an exception.
                SharedHelpers.HarmonySession = "not-issued";
                var Refused = JObject.Parse(TestHost.Request(Control, new InputDataModel { Operation = "callHarmonyService", KeyField = "GET", KeyFieldValue = "Activity/List" }));
                Assert.Equal("No Harmony session was created for SessionId 'not-issued'.", (string)Refused["ErrorMessage"]);
            }
            finally
            {
                SharedHelpers.HarmonyEnabled = false;
                SharedHelpers.SYSPROInfoLoaded = false;
            }
        }
    }

    /// <summary>
    /// The stand-in's log; OnLine sees each request's line before the stand-in replies to it.
    /// </summary>
    public class HookedLog : StringWriter
    {
        /// <summary>
        /// Starts as a no-op so WriteLine can call it without a null check; tests that replace it
        /// put a no-op back.
        /// </summary>
        public Action<string> OnLine = Line => { };

        /// <summary>
        /// Writes the line before calling OnLine, so a handler reading the log already sees it. The
        /// handler runs on the writer's thread, so any delay in it holds up whatever that thread
        /// does next.
        /// </summary>
        public override void WriteLine(string Line)
        {
            base.WriteLine(Line);
            OnLine(Line);
        }
    }
}
