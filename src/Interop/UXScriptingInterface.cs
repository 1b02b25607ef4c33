/*
 * Connects script calls to the UXBrowserRehosted owner and to SYSPRO business objects.
 * ScriptingInterface runs each script call on a new thread and deserializes it into an
 * InputDataModel. ModelProcessor builds the reply, which goes back through
 * owner.InvokeSYSPROScriptFunction; the class also routes named UI events and file dialogs to the
 * owner. SYSPROCommunication builds query XML, logs on once, reuses the static GuidOut for later
 * calls from any instance, and checks replies for an ERROR: prefix. When SharedHelpers.IsMocking
 * is set, replies are read from local files named after the business object instead of coming from
 * the WCF client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BrateVia.Helpers;
using SYSPROWCFServicesClientLibrary40;
using System.Xml.Linq;
using System.DirectoryServices.AccountManagement;
using System.IO;
using BrateVia.Interfaces;
using BrateVia.Enums;
using BrateVia.Models.Interop;
using BrateVia.Processing;
using BrateVia.Serialization;

namespace BrateVia.Interop
{
    /// <summary>
    /// ComVisible(true) lets COM clients call its public members; callFromScript,
    /// HandleEventTriggered, OpenFileDialog and the session accessors are the entry points.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ScriptingInterface : IUXHtmlProcessor, IScriptingInterface
    {
        /// <summary>
        /// The hosting control that every UI action and script reply goes through; OpenFileDialog
        /// is the only method that checks it for null before use.
        /// </summary>
        UXBrowserRehosted owner;

        /// <summary>
        /// Delegate to declare the parameters of a BrowserCallback occurence.
        /// </summary>
        /// <param name="Parameter1"></param>
        /// <param name="Parameter2"></param>
        public delegate void BrowserCallbackArgs(string Parameter1, string Parameter2);

        /// <summary>
        /// Event for containers to hook into the browser callbacks.
        /// </summary>
        public event BrowserCallbackArgs BrowserCallback;

        public ScriptingInterface(UXBrowserRehosted owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Returns at once and does no work on the caller's thread, so replies come back tagged
        /// with their callback index rather than in the order the calls were made.
        /// </summary>
        public void callFromScript(string InputBlob)
        {
            //Note that this function should precompile and execute the callFromScriptHandler() function on a separate thread.
            System.Threading.Thread oThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(callFromScriptHandler));
            // Start passes the string as an object, which the handler casts back.
            oThread.Start(InputBlob);
        }

        /// <summary>
        /// Runs on the worker thread: it deserializes the blob, lets ModelProcessor produce the
        /// reply, then passes that reply to the owner together with the script name and callback
        /// index the processor chose.
        /// </summary>
        private void callFromScriptHandler(object InputBlobObject)
        {
            try
            {
                SerializationHelper sh = new SerializationHelper();

                // A non-string argument throws InvalidCastException here, which the catch below
                // logs.
                string InputBlobStr = (string)InputBlobObject;

                // A blob that does not deserialize also ends in the catch, so the owner is never
                // called back for it.
                InputDataModel input = sh.Deserialize<InputDataModel>(InputBlobStr);

                // The processor receives this interface so that processing can call back into it.
                ModelProcessor mp = new ModelProcessor(this);

                // Both start empty and are filled by the processor through ref; the owner receives
                // whatever values they hold after the call.
                string sCallbackIndex = string.Empty;
                string sScriptName = string.Empty;
                string output = mp.callFromScriptHandler(input, ref sCallbackIndex, ref sScriptName);

                owner.InvokeSYSPROScriptFunction(sScriptName, output, sCallbackIndex);
            }
            catch (Exception ex)
            {
                // This runs on a thread of its own, where an unhandled error would end the host.
                LogHelper.HandleUnexpectedError(ex.Message, "callFromScript", false);
            }
        }


        /// <summary>
        /// Dispatches on an exact, case-sensitive match of AdditionalField1, and each event passes
        /// a different subset of the model's fields to the owner. A null or unknown value matches
        /// no branch and is only logged at the end.
        /// </summary>
        public void HandleEventTriggered(InputDataModel eventData)
        {
            // Unlike the other branches, this one has no return. After the smart tag is shown,
            // control runs through the checks below, matches none of them and also logs the event
            // at the end.
            if (eventData.AdditionalField1 == "showSmartTag")
            {
                owner.ShowSmartTag(eventData.KeyField, eventData.KeyFieldValue, eventData.FinalParameter);
            }

            if ( eventData.AdditionalField1 == "hyperlinkClicked" )
            {
                owner.HyperlinkClicked(eventData.KeyField, eventData.KeyFieldValue, eventData.FinalParameter);
                return;
            }

            if (eventData.AdditionalField1 == "openLink")
            {
                owner.OpenLink(eventData.KeyField, eventData.KeyFieldValue);
                return; 
            }

            if ( eventData.AdditionalField1 == "sparklineSeriesClick")
            {
                owner.SparklineSeriesClick(eventData.Application, eventData.KeyField, eventData.KeyFieldValue);
                return;
            }

            if ( eventData.AdditionalField1 == "iconSelected")
            {
                owner.IconSelected(eventData.Application, eventData.KeyField);
                return;
            }

            if ( eventData.AdditionalField1 == "fieldChange")
            {
                owner.FieldChange(eventData.Application, eventData.KeyField);
                return;
            }

            if ( eventData.AdditionalField1 == "fieldBrowse" )
            {
                owner.FieldBrowse(eventData.Application, eventData.KeyField);
                return;
            }

            if ( eventData.AdditionalField1 == "keyUp")
            {
                owner.InternalKeyUp(eventData.Application, eventData.KeyField, eventData.KeyFieldValue);
                return;
            }

            if ( eventData.AdditionalField1 == "keyDown")
            {
                owner.InternalKeyDown(eventData.Application, eventData.KeyField, eventData.KeyFieldValue);
                return;
            }

            if ( eventData.AdditionalField1 == "focus")
            {
                owner.InternalFocus(eventData.Application, eventData.KeyField);
                return;
            }

            if ( eventData.AdditionalField1 == "toolbarEvent")
            {
                owner.InternalToolbarEvent(eventData.Application, eventData.KeyField);
                return;
            }

            if (eventData.AdditionalField1 == "clipboardCommandCalled")
            {
                owner.InternalClipboardCommandThreadSafe(eventData.Application);
                return;
            }

            if ( eventData.AdditionalField1 == "tileClicked")
            {
                owner.TileClicked(eventData.Application, eventData.KeyField, eventData.KeyFieldValue, eventData.FinalParameter);
                return;
            }

            if ( eventData.AdditionalField1 == "popupDialogButtonClicked")
            {
                owner.PopupDialogButtonClicked(eventData.Application);
                return;
            }

            if ( eventData.AdditionalField1 =="contextMenuItemClicked")
            {
                owner.ContextMenuItemClicked(eventData.Application);
                return;
            }

            if ( eventData.AdditionalField1 == "invocationCallback")
            {
                owner.InvocationCallback(eventData.Application,eventData.KeyField);
                return;
            }

            // Reached by any unmatched name, including null, which produces "EVENT:  triggered in
            // framework.".
            LogHelper.LogMessage("EVENT: " + eventData.AdditionalField1 + " triggered in framework.");
        }


        /// <summary>
        /// Sends the message to BrowserCallback subscribers with "LogMessage" as the first argument
        /// when there are any; otherwise it goes to LogHelper with a "LOG: " prefix.
        /// </summary>
        public void LogMessage(string message)
        {
            if(BrowserCallback != null)
            {
                BrowserCallback("LogMessage", message);
            }
            else
            {
                LogHelper.LogMessage("LOG: " + message);
            }
        }

        /// <summary>
        /// Returns null when there is no owner; otherwise it returns a model that holds either the
        /// chosen file's extension, path and Base64 content, or an error message after a cancel.
        /// Both branches do the same work.
        /// </summary>
        public BrateVia.Models.Other.FileModel OpenFileDialog(BrateVia.Enums.FileDialogFilterType DialogType = FileDialogFilterType.Images)
        {
            BrateVia.Models.Other.FileModel newModel = new Models.Other.FileModel();

            if (owner != null)
            {
                // WinForms dialogs must run on the owner's thread, and this method can be reached
                // from the callFromScript worker thread. Invoke runs the lambda there, blocks
                // until it returns, and rethrows its exceptions on the calling thread.
                if (owner.InvokeRequired)
                {
                    return (BrateVia.Models.Other.FileModel)owner.Invoke(new Func<BrateVia.Models.Other.FileModel>(() =>
                    {
                        OpenFileDialog ofd = new OpenFileDialog();

                        //Images
                        //HTML Files
                        ofd.Filter = DialogType.ToCSSClass();

                        if (ofd.ShowDialog() == DialogResult.OK)
                        {
                            // The extension includes the leading dot, so "logo.png" gives ".png",
                            // and it is empty when the name has none.
                            string fileExtentionName = Path.GetExtension(ofd.FileName);
                            // The whole file is read into memory and encoded, which makes the
                            // Base64 text about four thirds of the file's size.
                            string fileAsBase64 = Convert.ToBase64String(File.ReadAllBytes(ofd.FileName));

                            newModel.FileExt = fileExtentionName;
                            newModel.FilePath = ofd.FileName;
                            newModel.FileBase64 = fileAsBase64;
                        }
                        else
                        {
                            // Any result other than OK, such as a cancel, leaves the file fields
                            // unset.
                            newModel.ErrorMessage = "No image selected";
                        }

                        return newModel;
                    }
                    ));
                }
                else
                {
                    OpenFileDialog ofd = new OpenFileDialog();

                    //Images
                    //HTML Files
                    ofd.Filter = DialogType.ToCSSClass();

                    if (ofd.ShowDialog() == DialogResult.OK)
                    {

                        string fileExtentionName = Path.GetExtension(ofd.FileName);
                        string fileAsBase64 = Convert.ToBase64String(File.ReadAllBytes(ofd.FileName));

                        newModel.FileExt = fileExtentionName;
                        newModel.FilePath = ofd.FileName;
                        newModel.FileBase64 = fileAsBase64;
                    }
                    else
                    {
                        newModel.ErrorMessage = "No image selected";
                    }

                    return newModel;
                } 
            }

            return null;
        }

        public object GetModel(string ModelId)
        {
            return owner.GetModel(ModelId);
        }

        /// <summary>
        /// Returns whatever was last stored in the shared static, which is null until something
        /// sets it.
        /// </summary>
        public string GetVisualDesignerFields()
        {
            return Helpers.SharedHelpers.AvailableFieldsXml;
        }

        /// <summary>
        /// Reads the file only after ResolveCollateralPath confirms it lies inside the collateral
        /// folder; a missing file throws from File.ReadAllText.
        /// </summary>
        public string RetrieveSamplesFile(string SYSPROInstance, string Filename)
        {
            return File.ReadAllText(ResolveCollateralPath(Filename));
        }

        /// <summary>
        /// Resolves Filename against the collateral folder and rejects any result outside it. For
        /// example, "C:\Collateral\" with "cards\a.html" gives "C:\Collateral\cards\a.html" and
        /// passes, while "..\x.txt" resolves to "C:\x.txt" and throws UnauthorizedAccessException.
        /// </summary>
        private static string ResolveCollateralPath(string Filename)
        {
            string basePath = SharedHelpers.CollateralFolderPath ?? string.Empty;
            // With no folder configured, the root is the process's current directory.
            string root = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            // The trailing separator keeps a sibling such as "C:\CollateralOld\" from passing a
            // prefix test meant for "C:\Collateral".
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }

            // No separator is inserted here, so the folder path must end with one. "C:\Collateral"
            // + "a.html" gives "C:\Collaterala.html", which fails the check below.
            string fullPath = Path.GetFullPath(basePath + Filename);
            // The comparison ignores case, as Windows paths do.
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("The requested file is outside the collateral folder.");
            }

            return fullPath;
        }

        /// <summary>
        /// Gets the harmony session currently stored in the shared helpers.
        /// </summary>
        /// <returns></returns>
        public string GetHarmonySession()
        {
            return SharedHelpers.HarmonySession;
        }

        /// <summary>
        /// Writes the shared static, so every instance and thread that reads
        /// SharedHelpers.HarmonySession sees the new value.
        /// </summary>
        public void SetHarmonySession(string Session)
        {
            SharedHelpers.HarmonySession = Session;
        }
    }


    /// <summary>
    /// Each business object call creates a new WCF client, but the logon session in GuidOut and the
    /// widget list cache are static and shared by all instances.
    /// </summary>
    public class SYSPROCommunication
    {
        /// <summary>
        /// Empty until the first non-mocked call logs on; after that, every call from any instance
        /// reuses it, and nothing in this class clears it.
        /// </summary>
        public static string GuidOut = null;
        /// <summary>
        /// Built once by GetHarmonyWidgetsList and returned on every later call.
        /// </summary>
        private static XElement HarmonyWidgetCache;

        /// <summary>
        /// OVERLOAD: Takes a single BusinessObject name and calls the Query, storing the GUID of the session to ensure subsequent calls
        /// to the library don't use additional logons (Operator consumption.)
        /// </summary>
        /// <param name="BOName"></param>
        /// <param name="XmlIn"></param>
        /// <returns></returns>
        public string CallBusinessObjectQueryJSON(string BOName, string XmlIn)
        {
            // Unlike CallBusinessObjectQuery, this method never throws: every failure, including
            // an ERROR: reply, comes back as JSON with an ErrorMessage field.
            var sh = new SerializationHelper();

            try
            {
                LogHelper.LogMessage("CallBusinessObjectQueryJSON: " + SharedHelpers.SYSPROWCFServiceAddress);

                // This guard runs even when mocking. Its exception is caught below and returned as
                // error JSON.
                if (string.IsNullOrEmpty(SharedHelpers.SYSPROWCFServiceAddress))
                {
                    throw new Exception("The Fusion  UX  Service was not initialized correctly with SYSPRO system information and cards were  unable to bind.");
                }

                string XmlOut = string.Empty;

                if (!SharedHelpers.IsMocking)
                {
                    // A new client is built on every call; only the session id survives between
                    // calls.
                    SYSPROWCFServicesPrimitiveClient client = new SYSPROWCFServicesPrimitiveClient(SharedHelpers.SYSPROWCFServiceAddress, SYSPROWCFBinding.basicHttpBinding_SYSPROWCFBinding);

                    // Logs on only when no session is stored yet, passing the operator, company
                    // and instance from SharedHelpers plus a fixed logon XML.
                    if (string.IsNullOrEmpty(GuidOut))
                    {
                        GuidOut = client.Logon(SharedHelpers.SYSPROOperator, "", SharedHelpers.SYSPROCompany, "", "", "", SharedHelpers.SYSPROInstance, "<Logon><Product>WebView Card</Product><Token>YOUR_LOGON_TOKEN</Token></Logon>");
                    }

                    LogHelper.LogMessage("CallBusinessObjectQueryJSON: " + BOName);

                    //Call Library Query Method
                    XmlOut = client.QueryQuery(GuidOut, BOName, XmlIn);

                    LogHelper.LogMessage("CallBusinessObjectQueryJSON: " + XmlOut);
                }
                else
                {
                    // The file name is the business object name followed by "out.xml", so "HRMQRY"
                    // reads HRMQRYout.xml from that folder.
                    XmlOut = System.IO.File.ReadAllText(@"c:\temp\schemas\" + BOName + "out.xml");
                    System.Console.WriteLine("Mocking Bo call for: " + BOName);
                }

                // Turns an ERROR: reply into an exception so that it reaches the catch and becomes
                // error JSON.
                CheckErrors(XmlOut);

                return sh.ConvertXmlToJSON(XmlOut, true);
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(string.Format("Error Mocking Bo call for '{0}': {1}", BOName, ex.Message));
                // The message goes through sh.Serialize rather than being pasted in as raw text.
                return "{ \"ErrorMessage\": " + sh.Serialize(ex.Message) + " }";
            }
        }

        /// <summary>
        /// Overload: Takes multiple BusinessObject and xml calls and rolls them together into a single JSON object.
        /// </summary>
        /// <param name="BONames"></param>
        /// <param name="XmlIn"></param>
        /// <returns></returns>
        public string CallBusinessObjectQueryJSON(List<string> BONames, string XmlIn)
        {
            // Queries several business objects in one session and merges their replies under a
            // single BOOutput root before converting to JSON. Errors come back as ErrorMessage
            // JSON, and this overload has no address check or logging.
            var sh = new SerializationHelper();

            try
            {
                string XmlOut = string.Empty;

                // XmlIn must hold a root whose children are named after the business objects, each
                // wrapping that object's request as its first child element. For example,
                // <R><HRMQRY><Query>…</Query></HRMQRY></R> sends <Query>…</Query> to HRMQRY.
                if (!SharedHelpers.IsMocking)
                {
                    SYSPROWCFServicesPrimitiveClient client = new SYSPROWCFServicesPrimitiveClient(SharedHelpers.SYSPROWCFServiceAddress, SYSPROWCFBinding.basicHttpBinding_SYSPROWCFBinding);

                    if (string.IsNullOrEmpty(GuidOut))
                    {
                        GuidOut = client.Logon(SharedHelpers.SYSPROOperator, "", SharedHelpers.SYSPROCompany, "", "", "", SharedHelpers.SYSPROInstance, "<Logon><Product>WebView Card</Product><Token>YOUR_LOGON_TOKEN</Token></Logon>");
                    }

                    //This will hold each BO Response in a BOOutput root container              
                    XDocument masterBOOut = new XDocument(new XElement("BOOutput"));

                    foreach (string BOName in BONames)
                    {
                        //Extract the XML for the requested BO
                        XDocument xDoc = XDocument.Parse(XmlIn);
                        // A name with no matching element, or one whose element is empty, is
                        // skipped and adds nothing to the output.
                        if (xDoc.Root.Element(BOName) != null && xDoc.Root.Element(BOName).Elements().FirstOrDefault() != null)
                        {
                            string sXmlIn = xDoc.Root.Element(BOName).Elements().First().ToString();

                            //Call Library Query Method
                            string sXmlOut = client.QueryQuery(GuidOut, BOName, sXmlIn);
                            // The first error reply aborts the whole call, and the replies already
                            // collected are discarded in favour of the error JSON.
                            CheckErrors(sXmlOut);

                            //Merge the BO Response into the parent root structure
                            XDocument boOut = XDocument.Parse(sXmlOut);
                            // Each reply root is wrapped in an element named after its business
                            // object, giving <BOOutput><HRMQRY><Query…/></HRMQRY></BOOutput>. A
                            // name listed twice is queried twice and appears twice.
                            masterBOOut.Root.Add(new XElement(BOName, boOut.Root));
                        }
                    }

                    XmlOut = masterBOOut.ToString();
                }
                else
                {
                    // Mocking reads only the first name's file, without the BOOutput wrapper, and
                    // an empty list makes First throw, which ends in the error JSON.
                    XmlOut = System.IO.File.ReadAllText(@"c:\temp\schemas\" + BONames.First() + "out.xml");
                }

                return sh.ConvertXmlToJSON(XmlOut, true);
            }
            catch (Exception ex)
            {
                return "{ \"ErrorMessage\": " + sh.Serialize(ex.Message) + " }";
            }
        }

        public string GetHarmonyWidgetHtml(string ComponentId, ref Models.HarmonyWidget widgetIn, string HarmonyComponents)
        {
            try
            {
                // When Harmony is off, the method returns a red inline message instead of
                // throwing, so that message is rendered as the widget.
                if( SharedHelpers.HarmonyEnabled == true )
                {
                    // Because widgetIn is passed by ref, the caller's variable now points at the
                    // new widget.
                    if (widgetIn == null)
                    {
                        widgetIn = new Models.HarmonyWidget();
                    }

                    var hrm = new HarmonyCommunication();
                    // The HarmonyCommunication call also receives this instance and may replace
                    // widgetIn through ref.
                    return hrm.GetHtmlForHarmonyComponent(ComponentId, HarmonyComponents, this, ref widgetIn);
                }
                else
                {
                    return "<div style='color: red;'>Harmony Widgets cannot be rendered when Harmony is not enabled.</div>";
                }
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Calls the HRMQRY SYSPRO BO to retrieve a list of all Harmony Widgets available to the current SYSPRO Instance.  This data is stored in memory so
        /// only one instance of the query will be run and then cached throughout the instance lifetime.
        /// </summary>
        /// <param name="KeyFieldsAvailable">The SYSPRO information available to the current user.</param>
        /// <returns>A list of widgets found in the HarmonyWidget element..</returns>
        public XElement GetHarmonyWidgetsList(string KeyFieldsAvailable)
        {
            // Queries HRMQRY with file type CL only when the cache is empty, and reshapes each
            // returned row into a HarmonyWidget element. The same XElement instance is then
            // returned on every call, so changes a caller makes to it alter the cache.
            try
            {
                if (HarmonyWidgetCache == null)
                {
                    StringBuilder sbHarmonyWidgetListXml = new StringBuilder();
                    sbHarmonyWidgetListXml.Append("<Query>");
                    sbHarmonyWidgetListXml.Append("<Key>");
                    sbHarmonyWidgetListXml.Append("<FileType>CL</FileType>");
                    sbHarmonyWidgetListXml.Append("</Key>");
                    sbHarmonyWidgetListXml.Append("</Query>");

                    // CallBusinessObjectQuery throws rather than returning error JSON, so failures
                    // propagate to the caller.
                    string sOut = this.CallBusinessObjectQuery("HRMQRY", sbHarmonyWidgetListXml.ToString());
                    CheckErrors(sOut);

                    var _doc = XDocument.Parse(sOut);

                    // Result shape:
                    // <HarmonyWidgetsAvailable><HarmonyWidget><ComponentId/><Name/><Description/></HarmonyWidget>…</HarmonyWidgetsAvailable>.
                    var _outModel = new XElement("HarmonyWidgetsAvailable");

                    // If the reply has no Query/Component element, the empty list is still cached
                    // and the query is not retried.
                    if (_doc.Element("Query") != null && _doc.Element("Query").Element("Component") != null)
                    {
                        foreach (var _row in _doc.Element("Query").Element("Component").Elements("Row"))
                        {
                            var _childModel = new XElement("HarmonyWidget");

                            // A row missing ComponentId, Name or ComponentDescription throws
                            // before the cache is set, so the next call queries again.
                            _childModel.Add(new XElement("ComponentId", _row.Element("ComponentId").Value));
                            _childModel.Add(new XElement("Name", _row.Element("Name").Value));
                            _childModel.Add(new XElement("Description", _row.Element("ComponentDescription").Value));

                            _outModel.Add(_childModel);
                        }
                    }

                    HarmonyWidgetCache = _outModel;
                }

                return HarmonyWidgetCache;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the raw reply XML. Unlike the JSON overloads, failures and ERROR: replies are
        /// thrown to the caller.
        /// </summary>
        public string CallBusinessObjectQuery(string BOName, string XmlIn)
        {
            try
            {
                string XmlOut = string.Empty;

                if (!SharedHelpers.IsMocking)
                {
                    SYSPROWCFServicesPrimitiveClient client = new SYSPROWCFServicesPrimitiveClient(SharedHelpers.SYSPROWCFServiceAddress, SYSPROWCFBinding.basicHttpBinding_SYSPROWCFBinding);

                    if (string.IsNullOrEmpty(GuidOut))
                    {
                        GuidOut = client.Logon(SharedHelpers.SYSPROOperator, "", SharedHelpers.SYSPROCompany, "", "", "", SharedHelpers.SYSPROInstance, "<Logon><Product>WebView Card</Product><Token>YOUR_LOGON_TOKEN</Token></Logon>");
                    }

                    // No address check is made here; an empty
                    // SharedHelpers.SYSPROWCFServiceAddress fails in the client instead.
                    XmlOut = client.QueryQuery(GuidOut, BOName, XmlIn);
                }
                else
                {
                    XmlOut = System.IO.File.ReadAllText(@"c:\temp\schemas\" + BOName + "out.xml");
                }

                CheckErrors(XmlOut);

                return XmlOut;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Posts a transaction and returns its raw reply XML; failures and ERROR: replies throw.
        /// </summary>
        public string CallBusinessObjectPost(string BOName, string XmlIn, string XmlParameter)
        {
            try
            {
                string XmlOut = string.Empty;

                if (!SharedHelpers.IsMocking)
                {
                    SYSPROWCFServicesPrimitiveClient client = new SYSPROWCFServicesPrimitiveClient(SharedHelpers.SYSPROWCFServiceAddress, SYSPROWCFBinding.basicHttpBinding_SYSPROWCFBinding);

                    if (string.IsNullOrEmpty(GuidOut))
                    {
                        GuidOut = client.Logon(SharedHelpers.SYSPROOperator, "", SharedHelpers.SYSPROCompany, "", "", "", SharedHelpers.SYSPROInstance, "<Logon><Product>WebView Card</Product><Token>YOUR_LOGON_TOKEN</Token></Logon>");
                    }

                    // TransactionPost takes the parameter XML before the document XML, the reverse
                    // of this method's own argument order.
                    XmlOut = client.TransactionPost(GuidOut, BOName, XmlParameter, XmlIn);
                }
                else
                {
                    // Mocked posts read the same per-object file as mocked queries.
                    XmlOut = System.IO.File.ReadAllText(@"c:\temp\schemas\" + BOName + "out.xml");
                }


                CheckErrors(XmlOut);

                return XmlOut;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The primary workhorse of the WebControl that specficially handles querying the SYSPRO business objects for a set of Tiles.
        /// </summary>
        /// <param name="ListOfTiles"></param>
        /// <param name="SYSPROKeyData"></param>
        /// <param name="BusinessObject"></param>
        /// <param name="TileParameters"></param>
        /// <param name="TileTypeNames"></param>
        /// <returns></returns>
        public string QueryForTiles(List<string> ListOfTiles, string SYSPROKeyData, string BusinessObject, Dictionary<string,string> TileParameters, Dictionary<string,string> TileTypeNames)
        {
            // Builds one query that asks the business object for every listed tile.
            string XmlIn = GenerateXmlForTiles(ListOfTiles, SYSPROKeyData, BusinessObject, TileParameters, TileTypeNames);

            // Goes through the JSON overload, so failures reach the caller as ErrorMessage JSON
            // rather than as exceptions.
            return this.CallBusinessObjectQueryJSON(BusinessObject, XmlIn);
        }

        /// <summary>
        /// Runs an ESPQRY search whose header lists column names. The first three columns are
        /// required; columns 4 to 10 fill the optional fields in order, and each Row becomes one
        /// model whose fields are read from the row's child elements with those names.
        /// </summary>
        public List<BrateVia.Models.Other.PredictiveSearchModel> PerformPredictiveSearch(string ParentName, string SearchText)
        {
            StringBuilder xmlIn = new StringBuilder();
            xmlIn.Append("<Query>");
            xmlIn.Append("<Key>");
            xmlIn.Append("<FileType>SS</FileType>");
            xmlIn.Append("<FileName>" + ParentName + "</FileName>");
            // The search text is XML-escaped and wrapped in asterisks, so "A&B" is sent as
            // "*A&amp;B*".
            xmlIn.Append("<SearchValue>*" + System.Security.SecurityElement.Escape(SearchText) + "*</SearchValue>");
            xmlIn.Append("</Key>");
            xmlIn.Append("</Query>");

            List<BrateVia.Models.Other.PredictiveSearchModel> sModel = new List<Models.Other.PredictiveSearchModel>();

            // Failures from CallBusinessObjectQuery propagate out of this method.
            var xmlDoc = XDocument.Parse(this.CallBusinessObjectQuery("ESPQRY", xmlIn.ToString()));

            // First throws if the reply has no HeaderDetails element.
            XElement headerDetails = xmlDoc.Element("Query").Descendants("HeaderDetails").First();

            string imageCol = "Image";
            string keyCol = string.Empty;
            string title = string.Empty;
            string description = string.Empty;
            string additionalField1 = string.Empty;
            string additionalField2 = string.Empty;
            string displayField1 = string.Empty;
            string displayField2 = string.Empty;
            string displayField3 = string.Empty;
            string displayField4 = string.Empty;
            string displayField5 = string.Empty;


            // ElementAt throws when the header has fewer than three columns.
            keyCol = headerDetails.Element("Columns").Elements("Column").ElementAt(0).Value;
            title = headerDetails.Element("Columns").Elements("Column").ElementAt(1).Value;
            //Skip 2 ='s that designate its a short-cut.
            description = headerDetails.Element("Columns").Elements("Column").ElementAt(2).Value;

            // Each further column fills the next field. With 6 columns, additionalField1,
            // additionalField2 and displayField1 are set and displayField2 to displayField5 stay
            // empty.
            if (headerDetails.Element("Columns").Elements("Column").Count() > 3)
            {
                additionalField1 = headerDetails.Element("Columns").Elements("Column").ElementAt(3).Value;

                if (headerDetails.Element("Columns").Elements("Column").Count() > 4)
                {
                    additionalField2 = headerDetails.Element("Columns").Elements("Column").ElementAt(4).Value;

                    if (headerDetails.Element("Columns").Elements("Column").Count() > 5)
                    {
                        displayField1 = headerDetails.Element("Columns").Elements("Column").ElementAt(5).Value;

                        if (headerDetails.Element("Columns").Elements("Column").Count() > 6)
                        {
                            displayField2 = headerDetails.Element("Columns").Elements("Column").ElementAt(6).Value;

                            if (headerDetails.Element("Columns").Elements("Column").Count() > 7)
                            {
                                displayField3 = headerDetails.Element("Columns").Elements("Column").ElementAt(7).Value;

                                if (headerDetails.Element("Columns").Elements("Column").Count() > 8)
                                {
                                    displayField4 = headerDetails.Element("Columns").Elements("Column").ElementAt(8).Value;
                                    if (headerDetails.Element("Columns").Elements("Column").Count() > 9)
                                    {
                                        displayField5 = headerDetails.Element("Columns").Elements("Column").ElementAt(9).Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Descendants finds Row elements at any depth under Query.
            foreach (XElement xmlThisElement in xmlDoc.Element("Query").Descendants("Row"))
            {
                string imageForTile = "";

                // A row without an Image element gets an empty image string.
                if (xmlThisElement.Element(imageCol) != null)
                {
                    // The file name is URI-escaped, so a space becomes %20, and the thumbnail size
                    // is fixed at 48 by 48.
                    imageForTile = SharedHelpers.SYSPROWCFRESTServiceAddress + "/ImageThumbnail?FileName=" + Uri.EscapeDataString(xmlThisElement.Element(imageCol).Value) + "&Width=48&Height=48";
                }

                var cModel = new BrateVia.Models.Other.PredictiveSearchModel();
                // Every row must contain the key column's element; a missing one throws
                // NullReferenceException.
                cModel.Id = xmlThisElement.Element(keyCol).Value;


                // A header column with an empty name is skipped. A named column whose element is
                // missing from a row throws, as with the key.
                if (!string.IsNullOrEmpty(title))
                {
                    cModel.Description = xmlThisElement.Element(title).Value;
                }

                cModel.Image = imageForTile;

                if (!string.IsNullOrEmpty(additionalField1))
                {
                    cModel.AdditionalField1 = xmlThisElement.Element(additionalField1).Value;
                }

                if (!string.IsNullOrEmpty(additionalField2))
                {
                    cModel.AdditionalField2 = xmlThisElement.Element(additionalField2).Value;
                }

                if (!string.IsNullOrEmpty(displayField1))
                {
                    cModel.DisplayField1 = xmlThisElement.Element(displayField1).Value;
                }

                if (!string.IsNullOrEmpty(displayField2))
                {
                    cModel.DisplayField2 = xmlThisElement.Element(displayField2).Value;
                }

                if (!string.IsNullOrEmpty(displayField3))
                {
                    cModel.DisplayField3 = xmlThisElement.Element(displayField3).Value;
                }

                if (!string.IsNullOrEmpty(displayField4))
                {
                    cModel.DisplayField4 = xmlThisElement.Element(displayField4).Value;
                }

                if (!string.IsNullOrEmpty(displayField5))
                {
                    cModel.DisplayField5 = xmlThisElement.Element(displayField5).Value;
                }

                sModel.Add(cModel);
            }


            return sModel;
        }

        /// <summary>
        /// Builds
        /// &lt;Query&gt;&lt;Options&gt;&lt;QueryType&gt;V&lt;/QueryType&gt;&lt;/Options&gt;key
        /// data&lt;Tiles&gt;…&lt;/Tiles&gt;&lt;/Query&gt;. Both dictionaries must be non-null
        /// whenever the list has entries; an empty list gives an empty Tiles element.
        /// </summary>
        private string GenerateXmlForTiles(List<string> ListOfTiles, string SYSPROKeyData, string BusinessObject, Dictionary<string,string> TileParameters, Dictionary<string,string> TileTypeNames)
        {
            StringBuilder xmlIn = new StringBuilder();

            xmlIn.Append("<Query>");
            xmlIn.Append("<Options>");
            xmlIn.Append("<QueryType>V</QueryType> ");
            xmlIn.Append("</Options>");

            // The key data is appended as raw text, so it must already be well-formed XML.
            xmlIn.Append(SYSPROKeyData);

            xmlIn.Append("<Tiles>");
            foreach (string tileIn in ListOfTiles)
            {
                xmlIn.Append("<Tile>");

                string tileNameToUse = tileIn;

                // A mapped name replaces only Name; Return keeps the original tile id. With tile
                // "A" mapped to "B", the output is <Name>B</Name><Return>A</Return>.
                if (TileTypeNames.ContainsKey(tileIn))
                {
                    tileNameToUse = TileTypeNames[tileIn];
                }

                xmlIn.Append("<Name>" + tileNameToUse + "</Name>");
                xmlIn.Append("<Return>" + tileIn + "</Return>");
                xmlIn.Append("<Level>V</Level>");

                // Parameters are inserted as a raw XML fragment inside the Tile element.
                if (TileParameters.ContainsKey(tileIn))
                {
                    xmlIn.Append(TileParameters[tileIn]);
                }

                xmlIn.Append("</Tile>");
            }

            xmlIn.Append("</Tiles>");
            xmlIn.Append("</Query>");

            return xmlIn.ToString();
        }

        /// <summary>
        /// Null and empty replies pass. A reply starting with the case-sensitive "ERROR:" throws
        /// with the text after those six characters, so "ERROR:Invalid key" becomes "Invalid key".
        /// </summary>
        private void CheckErrors(string XmlOut)
        {
            if (!string.IsNullOrEmpty(XmlOut) && XmlOut.StartsWith("ERROR:"))
            {
                throw new Exception(XmlOut.Substring(6));
            }
        }
    }
}
