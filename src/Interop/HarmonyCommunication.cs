/*
 * Talks to the Harmony service over HTTP and loads Harmony component HTML through a business
 * object query. CreateSession, usually started by Initialize on a background thread, creates a
 * session. The session is stored both in this instance and in the host through IUXHtmlProcessor.
 * Before building any non-initial request, GetHarmonyClient waits for that session, and it adds a
 * random token, the client time and SYSPROKeyData to every request. GetHtmlForHarmonyComponent
 * keeps static caches of layout HTML and widget models, keyed by component id and shared by all
 * instances, and fills them with one query per cache miss.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using BrateVia.Models.Interop;
using BrateVia.Enums;
using BrateVia.Serialization;
using System.Windows.Forms;
using BrateVia.Helpers;
using BrateVia.Models.Other;
using System.Runtime.CompilerServices;
using System.Net;
using BrateVia.Interfaces;
using BrateVia.Models;

namespace BrateVia.Interop
{
    public class HarmonyCommunication
    {
        /// <summary>
        /// Set to true only after a session creation started by Initialize succeeds.
        /// </summary>
        private static bool HarmonyInitialized = false;
        /// <summary>
        /// Static, so all instances draw token digits from one generator.
        /// </summary>
        private static Random CodeGen = new Random();
        /// <summary>
        /// Created on first use in GetHtmlForHarmonyComponent and kept for the life of the process;
        /// the two caches map a component id to its layout HTML and to its widget model.
        /// </summary>
        private static Dictionary<string, string> HarmonyComponentHtmlCache = null;
        private static Dictionary<string, HarmonyWidget> HarmonyComponentCache = null;

        private string SessionId;
        private string SYSPROKeyData;
        private IUXHtmlProcessor HtmlInterop;


        /// <summary>
        /// The session is read from the host, so it may already exist or still be empty when
        /// Initialize decides whether to create one.
        /// </summary>
        public HarmonyCommunication(IUXHtmlProcessor htmlInterop)
        {
            HtmlInterop = htmlInterop;
            SessionId = HtmlInterop.GetHarmonySession();
            SYSPROKeyData = "";
        }

        /// <summary>
        /// Leaves HtmlInterop, SessionId and SYSPROKeyData unset; CreateSession calls HtmlInterop,
        /// so it expects one of the other constructors.
        /// </summary>
        public HarmonyCommunication() { }

        public HarmonyCommunication(IUXHtmlProcessor htmlInterop, string _SYSPROKeyData)
        {
            HtmlInterop = htmlInterop;
            SessionId = HtmlInterop.GetHarmonySession();
            SYSPROKeyData = _SYSPROKeyData;
        }

        private async Task<HttpClient> GetHarmonyClient(bool IsInitial = false)
        {
            HttpClient thisClient = new HttpClient();
            // Lets slow Harmony calls run up to four minutes before the request is cancelled.
            thisClient.Timeout = TimeSpan.FromMinutes(4);

            thisClient.BaseAddress = new Uri(SharedHelpers.HarmonyAddress);
            if (!IsInitial)
            {

                // Polls once a second, up to 200 times (about 200 seconds), for a session that
                // CreateSession on this instance may still be creating; Thread.Sleep blocks the
                // calling thread the whole time.
                int retryCount = 200;
                int retried = 0;

                while (string.IsNullOrEmpty(SessionId) && retried < retryCount)
                { retried++; System.Threading.Thread.Sleep(1000); }

                if (string.IsNullOrEmpty(SessionId)) { throw new Exception("Your Harmony Session is blank. Please " + 
                                                                            " verify your Harmony settings in System Setup" + 
                                                                            " and restart SYSPRO."); }

                // A session value starting with "ERROR:" carries an error text, and Substring(6)
                // drops that six-character prefix before the text is shown.
                if (SessionId.StartsWith("ERROR:"))
                {
                    throw new Exception(string.Format("The following Error occured creating your Harmony Session " +
                                                      "'{0}'. Please " + 
                                                      " verify your Harmony settings in System Setup" + 
                                                      " and restart SYSPRO.", SessionId.Substring(6)));
                    
                }

                thisClient.DefaultRequestHeaders.Add("SessionId", SessionId);
            }

            // Added to every request, initial or not; SYSPROKeyData is an empty string when the
            // single-argument constructor was used.
            thisClient.DefaultRequestHeaders.Add("Token", GenerateToken());
            thisClient.DefaultRequestHeaders.Add("ClientDateTime", SharedHelpers.StandardDateFromString(DateTime.Now));

            thisClient.DefaultRequestHeaders.Add("SYSPROKeyData", SYSPROKeyData);

            return thisClient;
        }

        /// <summary>
        /// Stores the body the service returns as the session id and passes it to the host; an
        /// error status is thrown instead.
        /// </summary>
        public async Task CreateSession()
        {
            try
            {
                var serialIn = new SerializationHelper();

                HttpClient thisClient = await GetHarmonyClient(true);
                // Replaces any Accept value with JSON on this client only.
                thisClient.DefaultRequestHeaders.Accept.Clear();
                thisClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                thisClient.BaseAddress = new Uri(SharedHelpers.HarmonyAddress);

                var XmlIn = SharedHelpers.SYSPROXml;
                                
                // The JSON body is assembled by hand, with the serialized SYSPRO XML placed as the
                // value of XmlIn.
                var content = new StringContent(@"{ ""XmlIn"": " + serialIn.Serialize(XmlIn) + " }", Encoding.UTF8, "application/json");
                HttpResponseMessage OutputData = await thisClient.PostAsync(new Uri("Session/Create", UriKind.Relative), content);
                if (!(OutputData.IsSuccessStatusCode))
                {
                    throw await CreateExceptionFromResponseErrors(OutputData);
                }

                this.SessionId =  await OutputData.Content.ReadAsStringAsync();
                // Hands the new session to the host, so instances constructed later read it in
                // their constructors.
                HtmlInterop.SetHarmonySession(this.SessionId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<string> CallServiceGet(string MethodName, string ParametersIn)
        {
            HttpClient thisClient = await GetHarmonyClient();

            thisClient.BaseAddress = new Uri(SharedHelpers.HarmonyAddress);
            // ParametersIn goes into the query string unchanged, so callers must escape it.
            HttpResponseMessage OutputData = await thisClient.GetAsync(new Uri(MethodName + "?" + ParametersIn, UriKind.Relative));
            if (!(OutputData.IsSuccessStatusCode))
            {
                throw await CreateExceptionFromResponseErrors(OutputData);
            }

            return await OutputData.Content.ReadAsStringAsync();
        }

        public async Task<string> CallServicePost(string MethodName, string ParametersIn)
        {
            HttpClient thisClient = await GetHarmonyClient();

            // ParametersIn is serialized as a JSON string, so the service receives a quoted string
            // literal even when the text is itself JSON.
            HttpResponseMessage OutputData = await thisClient.PostAsJsonAsync(new Uri(MethodName, UriKind.Relative), ParametersIn);
            if (!(OutputData.IsSuccessStatusCode))
            {
                throw await CreateExceptionFromResponseErrors(OutputData);
            }

            return await OutputData.Content.ReadAsStringAsync();
        }

        public void Initialize(bool DirectCall = false)
        {
            // Runs when Harmony is enabled and this instance has no session yet, or whenever
            // DirectCall is true; the single | evaluates both sides, which has no side effects
            // here.
            if ((SharedHelpers.HarmonyEnabled && string.IsNullOrEmpty(this.SessionId)) | DirectCall)
            {
                // Creation runs on its own thread so Initialize returns at once; requests made in
                // the meantime wait for the session in GetHarmonyClient.
                System.Threading.Thread T1 = new System.Threading.Thread(() =>
                {
                    try
                    {
                        CreateSession().Wait();
                        HarmonyInitialized = true;
                    }
                    catch (Exception Ex)
                    {
                        // This runs on a thread of its own, where a rethrown error would end the host.
                        LogHelper.HandleUnexpectedError(Ex.GetBaseException().Message, "HarmonyInitialize", false);
                    }
                }
            );

                T1.Start();
            }
        }

        public string GetHtmlForHarmonyComponent(string ComponentId, string OtherComponents, 
                                                 SYSPROCommunication sysClient, ref HarmonyWidget modelOut)
        {
            try
            {
                // A caller-supplied modelOut keeps its Id on the widget returned; otherwise a new
                // GUID is used.
                var widgetId = Guid.NewGuid();
                if (modelOut != null) { widgetId = modelOut.Id; }

                if (HarmonyComponentHtmlCache == null) { HarmonyComponentHtmlCache = new Dictionary<string, string>(); }
                if (HarmonyComponentCache == null) { HarmonyComponentCache = new Dictionary<string, HarmonyWidget>(); }

                // On a cache hit the cached widget is returned with its Id overwritten in place,
                // so every holder of that cached object sees the latest Id.
                if (HarmonyComponentHtmlCache.ContainsKey(ComponentId))
                {
                    if (HarmonyComponentCache.ContainsKey(ComponentId))
                    { 
                        modelOut = HarmonyComponentCache[ComponentId];
                    }

                    modelOut.Id = widgetId;

                    return HarmonyComponentHtmlCache[ComponentId];
                }

                // The requested id comes first unless OtherComponents already lists it; for
                // example ComponentId "A" with "B,C" queries "A,B,C", while with "A,B" it queries
                // "A,B".
                string QueryComponents = ComponentId;

                if (!string.IsNullOrEmpty(OtherComponents))
                {
                    if (!OtherComponents.Split(',').Contains(ComponentId))
                    {
                        QueryComponents = QueryComponents + "," + OtherComponents;
                    }
                    else
                    {
                        QueryComponents = OtherComponents;
                    }
                }

                StringBuilder strbQuery = new StringBuilder();
                strbQuery.Append("<Query>");
                strbQuery.Append("<Key>");
                strbQuery.Append("<FileType>CB</FileType>");
                strbQuery.AppendFormat("<ComponentId>{0}</ComponentId>", ComponentId);
                strbQuery.Append("<IncludeDetails>Y</IncludeDetails>");
                strbQuery.Append("</Key>");
                strbQuery.Append("<Filter>");
                strbQuery.AppendFormat("<ComponentId FilterType=\"L\" FilterValue=\"{0}\"/>", QueryComponents);
                strbQuery.Append("</Filter>");
                strbQuery.Append("</Query>");

                // One query returns rows for every listed component, so later requests for those
                // ids are served from the cache.
                var strXmlResponse = sysClient.CallBusinessObjectQuery("HRMQRY", strbQuery.ToString());
                if (!string.IsNullOrEmpty(strXmlResponse))
                {
                    // An "ERROR:" prefix marks a failed query, and the text after it becomes the
                    // exception message. An empty response passes this check and makes
                    // XDocument.Parse throw.
                    if (strXmlResponse.StartsWith("ERROR:"))
                    {
                        throw new Exception(strXmlResponse.Substring(6));
                    }
                }

                XDocument xDoc = XDocument.Parse(strXmlResponse);

                XElement xquery = xDoc.Element("Query");

                foreach (XElement xRow in xquery.Element("Component").Elements("Row"))
                {

                    var component = new HarmonyWidget();
                    component.ComponentId = xRow.Element("ComponentId").Value;
                    component.ComponentName = xRow.Element("Name").Value;
                    // ControllerName may be absent; the other row elements are read without a null
                    // check.
                    if (xRow.Element("ControllerName") != null)
                    {
                        component.ControllerName = xRow.Element("ControllerName").Value;
                    }
                    
                    component.ComponentDescription = xRow.Element("ComponentDescription").Value;
                    // An empty KeyFieldName falls back to the Insights path; a value such as
                    // "Customer" gives "Fields.SYSPROKeyData.Customer.Value".
                    if (string.IsNullOrEmpty(xRow.Element("KeyFieldName").Value))
                    {
                        component.ParentFieldPath = "Fields.SYSPROKeyData.Insights.Value";
                    }
                    else
                    {
                        component.ParentFieldPath = string.Format("Fields.SYSPROKeyData.{0}.Value", xRow.Element("KeyFieldName").Value);
                    }
                    
                    var componentLayout = xRow.Element("ComponentLayout").Value;

                    // Each returned row replaces any earlier entry, so both caches hold the latest
                    // layout and model for every component in the response.
                    if (!HarmonyComponentCache.ContainsKey(component.ComponentId)) { HarmonyComponentCache.Add(component.ComponentId, component); }
                    else { HarmonyComponentCache[component.ComponentId] = component; }

                    if (!HarmonyComponentHtmlCache.ContainsKey(component.ComponentId))
                    {
                        HarmonyComponentHtmlCache.Add(component.ComponentId, componentLayout);
                    }
                    else
                    {
                        HarmonyComponentHtmlCache[component.ComponentId] = componentLayout;
                    }
                }

                // The requested id can still be missing here if the query returned no row for it.
                if (HarmonyComponentHtmlCache.ContainsKey(ComponentId)) 
                {
                    if (HarmonyComponentCache.ContainsKey(ComponentId))
                    {
                        modelOut = HarmonyComponentCache[ComponentId];
                    }

                    modelOut.Id = widgetId;

                    return HarmonyComponentHtmlCache[ComponentId]; 
                }

                // modelOut is cleared to go with the red placeholder HTML returned below.
                modelOut = null;

                return string.Format("<div style='color: red;'>Harmony Widget with id {0} does not " + 
                       " exist. This indicates a version mistmatch between Harmony and SYSPRO.</div>", ComponentId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task<Exception> CreateExceptionFromResponseErrors(HttpResponseMessage response)
        {
            string exceptionContext = "Http Response Code:  " + response.StatusCode + " - " +
                                        response.ReasonPhrase;
            // For a 400 the body text becomes the message; any other status gives the code and the
            // reason phrase.
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                exceptionContext = await response.Content.ReadAsStringAsync();
            }

            return new Exception(exceptionContext);
        }



        /// <summary>
        /// Builds a 12-digit token from CodeGen; each position not handled below gets a random
        /// digit from 2 to 9.
        /// </summary>
        private string GenerateToken()
        {
            var token = string.Empty;

            int max = 11;
            // Example: position 2 draws 5, so max becomes 6; position 6 draws Next(6), say 2, so
            // max becomes 4; position 11 is then 4. The digits at positions 2, 6 and 11 always add
            // up to 11.
            for (int i = 0; i < 12; i++)
            {
                var x = CodeGen.Next(2, 10);

                //Seperator
                if (i == 2)
                {
                    max = max - x;
                }

                // Month
                if (i == 6)
                { 
                    x = CodeGen.Next(max);
                    max = max - x;
                }

                //Remainder
                if(i == 11) 
                {
                    x = max;
                }
                
                token = token + x.ToString();
            }

            // The token is built again whenever the joined digits are not exactly 12 characters
            // long.
            if (token.Length != 12) { token = GenerateToken(); }

            return token;
        }
    }
}
