// Stand-in for the push web service and the Harmony service, which cannot be had here. It serves,
// on one local address:
// - the push web service's api/UXPushWeb/ calls (answered "OK"), and the server side of ASP.NET
//   SignalR 2's protocol that the control's push client needs (negotiate, server-sent events,
//   start, abort);
// - POST .../push: the web page's side, broadcasting broadcastMessage("EventTriggered", model, "")
//   with the InputDataModel JSON of its body to every connected client;
// - every other path as the Harmony service: POST Session/Create issues a session id; any other
//   request with an issued SessionId header is answered with JSON of what was asked, one without
//   gets 400.
// Each request is printed as one line: method, path, SessionId and CallbackId headers, body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceStandIn
{
    public class StandInServer
    {
        private readonly HttpListener Listener = new HttpListener();
        private readonly Dictionary<string, Stream> EventStreams = new Dictionary<string, Stream>();
        private readonly HashSet<string> HarmonySessions = new HashSet<string>();
        private int MessageCount;

        public TextWriter Log = Console.Out;

        public void Start(string Prefix)
        {
            Listener.Prefixes.Add(Prefix);
            Listener.Start();
            new Thread(() =>
            {
                while (Listener.IsListening)
                {
                    HttpListenerContext Context = Listener.GetContext();
                    ThreadPool.QueueUserWorkItem(State => Handle(Context));
                }
            }) { IsBackground = true }.Start();
        }

        private void Handle(HttpListenerContext Context)
        {
            HttpListenerRequest Request = Context.Request;
            string Body = new StreamReader(Request.InputStream, Encoding.UTF8).ReadToEnd();
            string Path = Request.Url.AbsolutePath;
            lock (Log)
            {
                Log.WriteLine(Request.HttpMethod + " " + Request.Url.PathAndQuery + " SessionId=" + Request.Headers["SessionId"] + " CallbackId=" + Request.Headers["CallbackId"] + " " + Body);
                Log.Flush();
            }
            try
            {
                if (Path.Contains("/signalr/"))
                    SignalR(Context, Path.Substring(Path.LastIndexOf('/') + 1));
                else if (Path.EndsWith("/push"))
                    Reply(Context, 200, Broadcast(JObject.Parse(Body)) + " connection(s)");
                else if (Path.Contains("/api/UXPushWeb/"))
                    Reply(Context, 200, "\"OK\"");
                else
                    Harmony(Context, Path, Body);
            }
            catch (Exception Ex)
            {
                Reply(Context, 500, Ex.Message);
            }
        }

        private void SignalR(HttpListenerContext Context, string Action)
        {
            string Token = Context.Request.QueryString["connectionToken"];
            if (Action == "negotiate")
            {
                string Id = Guid.NewGuid().ToString();
                // Negotiation offers no WebSockets and no keep-alive timeout, and it hands out the
                // connection id itself as the connection token. An ASP.NET SignalR 2 server offers
                // WebSockets where the platform supports them, sends a keep-alive timeout by
                // default and issues a protected token. A client here therefore connects by
                // server-sent events and receives no keep-alive messages.
                Reply(Context, 200, JsonConvert.SerializeObject(new
                {
                    Url = Context.Request.Url.AbsolutePath.Replace("/negotiate", ""), ConnectionToken = Id, ConnectionId = Id, KeepAliveTimeout = (double?)null,
                    DisconnectTimeout = 30.0, ConnectionTimeout = 110.0, TryWebSockets = false, ProtocolVersion = Context.Request.QueryString["clientProtocol"],
                    TransportConnectTimeout = 10.0, LongPollDelay = 0.0
                }));
            }
            else if ((Action == "connect" || Action == "reconnect") && Context.Request.QueryString["transport"] == "serverSentEvents")
            {
                Context.Response.ContentType = "text/event-stream";
                Context.Response.SendChunked = true;
                Stream Output = Context.Response.OutputStream;
                lock (EventStreams)
                {
                    Write(Output, "initialized");
                    Write(Output, "{\"C\":\"0\",\"S\":1,\"M\":[]}");
                    EventStreams[Token] = Output;
                }
            }
            else if (Action == "start")
                Reply(Context, 200, "{\"Response\":\"started\"}");
            else if (Action == "ping")
                Reply(Context, 200, "{\"Response\":\"pong\"}");
            else if (Action == "abort")
            {
                lock (EventStreams)
                {
                    Stream Output;
                    if (Token != null && EventStreams.TryGetValue(Token, out Output))
                    {
                        EventStreams.Remove(Token);
                        Output.Close();
                    }
                }
                Reply(Context, 200, "");
            }
            else
                Reply(Context, 400, "Only the server-sent events transport is served.");
        }

        /// <summary>
        /// Sends the model to every connected client as the hub's broadcastMessage call; returns
        /// how many received it.
        /// </summary>
        public int Broadcast(JObject InputData)
        {
            var Message = new JObject
            {
                ["C"] = "m" + Interlocked.Increment(ref MessageCount),
                ["M"] = new JArray(new JObject { ["H"] = "MAHub", ["M"] = "broadcastMessage", ["A"] = new JArray("EventTriggered", InputData, "") })
            };
            int Sent = 0;
            lock (EventStreams)
            {
                foreach (string Token in new List<string>(EventStreams.Keys))
                {
                    try
                    {
                        Write(EventStreams[Token], Message.ToString(Formatting.None));
                        Sent++;
                    }
                    catch (Exception)
                    {
                        EventStreams.Remove(Token);
                    }
                }
            }
            return Sent;
        }

        private static void Write(Stream Output, string Data)
        {
            byte[] Bytes = Encoding.UTF8.GetBytes("data: " + Data + "\n\n");
            Output.Write(Bytes, 0, Bytes.Length);
            Output.Flush();
        }

        private void Harmony(HttpListenerContext Context, string Path, string Body)
        {
            string Session = Context.Request.Headers["SessionId"];
            if (Path.EndsWith("/Session/Create") && Context.Request.HttpMethod == "POST")
            {
                Session = Guid.NewGuid().ToString();
                lock (HarmonySessions) HarmonySessions.Add(Session);
                Reply(Context, 200, Session);
                return;
            }
            bool Known;
            lock (HarmonySessions) Known = Session != null && HarmonySessions.Contains(Session);
            if (!Known)
            {
                Reply(Context, 400, "No Harmony session was created for SessionId '" + Session + "'.");
                return;
            }
            Reply(Context, 200, JsonConvert.SerializeObject(new
            {
                Method = Path,
                Parameters = Context.Request.HttpMethod == "GET" ? Context.Request.Url.Query.TrimStart('?') : Body
            }));
        }

        private static void Reply(HttpListenerContext Context, int Status, string Text)
        {
            byte[] Bytes = Encoding.UTF8.GetBytes(Text);
            Context.Response.StatusCode = Status;
            Context.Response.ContentType = Text.StartsWith("{") || Text.StartsWith("\"") ? "application/json" : "text/plain";
            Context.Response.OutputStream.Write(Bytes, 0, Bytes.Length);
            Context.Response.Close();
        }
    }
}
