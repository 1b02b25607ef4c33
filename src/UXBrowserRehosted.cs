/*
 * Hosts a WinForms WebBrowser that shows generated HTML layouts and passes messages both ways
 * between the page scripts and the embedding host. Host-facing methods such as the Bind, grid,
 * dialog and field methods build JSON and send it through CallIntoHtml to the page function
 * sysproInteropFunction. Page events come back through the scripting interface or the internal
 * handlers below, which build a command string and a parameter string and raise BrowserCallback
 * through CallIntoHost. SetEnvironmentParameters asks the host once for its settings and stores
 * them in static SharedHelpers fields; a non-empty WebId in that reply turns
 * SharedHelpers.SilentMode on, after which rendering and script calls go to FusionServiceClient
 * instead of the local browser. The static CachedBrowser, threadHolder and PopupModelClicked
 * fields are shared by all instances, and templates and environment must be initialised before
 * data is bound.
 */
using Microsoft.AspNet.SignalR.Client;
using BrateVia.Helpers;
using BrateVia.Interop;
using BrateVia.Models;
using BrateVia.Models.Interop;
using BrateVia.Models.Other;
using BrateVia.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using FusionServiceClient = BrateVia.Interop.FusionServiceClient;
using mshtml;


namespace BrateVia
{
    public class UXBrowserRehosted : UserControl
    {
        /// <summary>
        /// Every constructed instance is added here and removed in Dispose. In silent mode
        /// CallIntoHost sends host callbacks to the last entry, which is the newest instance that
        /// has not yet been disposed.
        /// </summary>
        static List<UXBrowserRehosted> CachedBrowser = new List<UXBrowserRehosted>();
        /// <summary>
        /// Static wait handle for a silent-mode popup. ShowPopupDialog creates a new one for each
        /// popup, and PopupDialogButtonClicked sets it once the page has answered.
        /// </summary>
        static ManualResetEvent threadHolder = null;
        /// <summary>
        /// The page's popup answer. A non-null value means an answer is ready. ShowPopupDialog
        /// serializes it and then sets it back to null, so the next popup waits for a new answer.
        /// </summary>
        static BrateVia.Models.Other.PopupDialogOutputModel PopupModelClicked = null;

        /// <summary>
        /// The layout most recently rendered by OpenQueryLayout or OpenVisualBuilder.
        /// GetMainLayoutModel, GetModel and UpdateVisualBuilderLayout read this model instead of
        /// asking the page.
        /// </summary>
        private BrateVia.Models.MainLayout LayoutModelLoaded;
        /// <summary>
        /// The bridge object that page scripts can reach. It stays null in silent mode, where
        /// SetEnvironmentParameters builds a separate local instance instead.
        /// </summary>
        private Interop.ScriptingInterface scriptingInterface = null;
        /// <summary>
        /// The client position of the last left-button press. Document_MouseMove reports drag
        /// distances relative to this point.
        /// </summary>
        private int MouseDownX = 0;
        private int MouseDownY = 0;
        private int bindcounter;

        /// <summary>
        /// Both parameters are passed by ref, so a host handler can overwrite them with a reply.
        /// The caller only sees that reply on the synchronous path of CallIntoHost.
        /// SetEnvironmentParameters depends on this to read the host's settings XML back from
        /// Parameter2.
        /// </summary>
        public delegate void BrowserCallbackArgs(ref string Parameter1, ref string Parameter2);
        /// <summary>
        /// Raised for every message to the host. When nothing is subscribed, CallIntoHost returns
        /// false and the caller logs the message as ignored.
        /// </summary>
        public event BrowserCallbackArgs BrowserCallback;

        public UXBrowserRehosted()

        {
            // Added for every instance and removed again in Dispose. This resolver only looks
            // inside the ManagedAssemblies folder.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
         
            // InitializeComponent must run before the block below, because it creates
            // wbRehostedMain and cmsClipboardOptions, which that block configures.
            InitializeComponent();

            // In silent mode no scripting bridge is attached to the browser. scriptingInterface stays
            // null here and is only created later, locally, in SetEnvironmentParameters.
            if (!SharedHelpers.SilentMode)
            {
                scriptingInterface = new BrateVia.Interop.ScriptingInterface(this);
                scriptingInterface.BrowserCallback += scriptingInterface_BrowserCallback;
                // Setting ObjectForScripting lets page script call members of scriptingInterface
                // through window.external.
                wbRehostedMain.ObjectForScripting = scriptingInterface;
                wbRehostedMain.ScrollBarsEnabled = true;
                wbRehostedMain.AllowWebBrowserDrop = false;
                wbRehostedMain.IsWebBrowserContextMenuEnabled = false;
                // A navigation replaces the Document object, so the mouse handlers are attached
                // again in Navigated rather than once here.
                wbRehostedMain.Navigated += WbRehostedMain_Navigated;
                // The browser's own context menu is turned off just above; this strip shows copy,
                // cut, paste, undo and redo in its place.
                wbRehostedMain.ContextMenuStrip = cmsClipboardOptions;
            }
            // The instance is registered in silent mode as well, because silent-mode callbacks
            // look up their target in this list.
            CachedBrowser.Add(this);
        }

        Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                string assemblyName = args.Name;

                // Keeps only the simple name that comes before the first comma, dropping version,
                // culture and key token.
                if (assemblyName.Contains(","))
                    assemblyName = assemblyName.Substring(0, assemblyName.IndexOf(","));

                assemblyName = assemblyName.Trim();
                if (!assemblyName.ToLower().EndsWith(".dll"))
                    assemblyName += ".dll";


                //First Try Managed Assemblies folder
                string CurrentStartPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                // If the executing assembly already lives in ManagedAssemblies, the folder name is
                // not added a second time.
                if (!CurrentStartPath.EndsWith("\\ManagedAssemblies"))
                {
                    CurrentStartPath += "\\ManagedAssemblies";
                }

                if (!CurrentStartPath.EndsWith("\\"))
                {
                    CurrentStartPath += "\\";
                }

                CurrentStartPath += assemblyName;

                if (System.IO.File.Exists(CurrentStartPath))
                {
                    return Assembly.LoadFrom(CurrentStartPath);
                }
                else
                    return null;

            }
            catch (Exception)
            {
                return null;
            }

        }

        void WbRehostedMain_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Each handler is removed before it is added, so repeated Navigated events for the
            // same Document do not register it twice.
            if (wbRehostedMain.Document != null)
            {
                wbRehostedMain.Document.MouseDown -= Document_MouseDown;
                wbRehostedMain.Document.MouseDown += Document_MouseDown;
                wbRehostedMain.Document.MouseMove -= Document_MouseMove;
                wbRehostedMain.Document.MouseMove += Document_MouseMove;
            }
        }

        void WbRehostedMain_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
        }

        /// <summary>
        /// While the left button is held, sends the distance from the press point. For example, a
        /// press at (100,50) and a current position of (130,45) send "MouseDrag" with "30,-5".
        /// </summary>
        void Document_MouseMove(object sender, HtmlElementEventArgs e)
        {
            if (e.MouseButtonsPressed == MouseButtons.Left)
            {
                String CommandString = "MouseDrag";
                String Parameters = (e.ClientMousePosition.X - MouseDownX).ToString()
                    + "," + (e.ClientMousePosition.Y - MouseDownY).ToString();
                CallIntoHost(ref CommandString, ref Parameters);
            }
        }

        /// <summary>
        /// On a left-button press, sends the absolute position (for example "100,50") with
        /// "StartDrag", then records it as the origin for later MouseDrag distances.
        /// </summary>
        void Document_MouseDown(object sender, HtmlElementEventArgs e)
        {
            if (e.MouseButtonsPressed == MouseButtons.Left)
            {
                String CommandString = "StartDrag";
                String Parameters = e.ClientMousePosition.X + "," + e.ClientMousePosition.Y;
                CallIntoHost(ref CommandString, ref Parameters);
                MouseDownX = e.ClientMousePosition.X;
                MouseDownY = e.ClientMousePosition.Y;
            }
        }

        //Method used for rehosted UX/HTML function calls that  use the e.net UXTools
        public void OpenQueryLayoutFull(string ModelInRawFilePath, string LayoutFilename)
        {
            try
            {
                BrateVia.Serialization.SerializationHelper HelperMethod = new BrateVia.Serialization.SerializationHelper();
                string ModelInRaw = System.IO.File.ReadAllText(ModelInRawFilePath);
                

                BrateVia.Models.MainLayout ModelIn = null;

                // Looks for a help tour file beside the model file by inserting "_HelpTour" before
                // the last dot; for example "layout.json" becomes "layout_HelpTour.json". A path
                // with no dot, or with a dot only at index 0, skips this check.
                int lastIndexOfDot = ModelInRawFilePath.LastIndexOf(".");
                if (lastIndexOfDot > 0)
                {
                    String possibleHelpTourFile = ModelInRawFilePath.Insert(lastIndexOfDot, "_HelpTour");
                    if (System.IO.File.Exists(possibleHelpTourFile))
                    {
                        // The model is deserialized this early only when a help tour exists, so
                        // that its text can be attached. Otherwise deserialization waits until the
                        // local branch needs it.
                        ModelIn = HelperMethod.Deserialize<BrateVia.Models.MainLayout>(ModelInRaw);
                        ModelIn.HelpTourContent = System.IO.File.ReadAllText(possibleHelpTourFile);
                    }
                }

                if (!SharedHelpers.SilentMode)
                {
                    // Templates and environment must be ready before rendering.
                    // InitializeTemplates can itself switch SilentMode on; the layout then goes
                    // the silent way.
                    InitializeTemplates(LayoutFilename, "");
                    if (SharedHelpers.SilentMode)
                    {
                        // SilentMode is now true, so this second call reads the files again and
                        // goes down the service branch instead.
                        OpenQueryLayoutFull(ModelInRawFilePath, LayoutFilename);
                        return;
                    }
                    if (ModelIn == null)
                    {
                        ModelIn = HelperMethod.Deserialize<BrateVia.Models.MainLayout>(ModelInRaw);
                    }
                    OpenQueryLayout(ModelIn, LayoutFilename);
                }
                else
                {
                    FusionServiceClient client = new FusionServiceClient();
                    try
                    {
                        // A model that has help tour content attached is serialized again so the
                        // service receives HelpTourContent; otherwise the file text is sent
                        // unchanged.
                        if (ModelIn != null)
                            ModelInRaw = HelperMethod.Serialize(ModelIn);

                        // Task.Run followed by Wait blocks the caller until the service call
                        // finishes, and the await does not resume on the UI thread's context.
                        // Errors are shown in a message box and not rethrown.
                        Task.Run(async () => await client.InitializeHtmlForScreen(ModelInRaw)).Wait();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("InitializeHtmlForScreen Post Error: " + ex.Message);
                    }
                }


            }
            catch (Exception e)
            {
                // Any other failure, such as an unreadable file or invalid JSON, is logged through
                // HandleUnexpectedError and not thrown to the caller.
                BrateVia.Helpers.LogHelper.HandleUnexpectedError(e.Message, "OpenQueryLayoutFull", true);
            }
            finally
            {
            }
        }

        //Method used for rehosted UX/HTML function calls that  use the e.net UXTools
        public void OpenVisualBuilder(string ModelInRawFilePath, string LayoutFilename)
        {
            try
            {
                string ModelInRaw = string.Empty;

                bool  CreateNewModel = true;

                // A null or empty path, a missing file or an empty file all lead to the default
                // model below.
                if (!string.IsNullOrEmpty(ModelInRawFilePath) && System.IO.File.Exists(ModelInRawFilePath))
                {
                    ModelInRaw = System.IO.File.ReadAllText(ModelInRawFilePath);
                    if(!string.IsNullOrEmpty(ModelInRaw))
                    {
                        CreateNewModel = false;
                    }
                }

                if (CreateNewModel)
                {
                    // The default layout has three empty columns with Index 0, 1 and 2, each with
                    // PrimaryStyle 0 and ResponsiveStyle 3.
                    ModelInRaw = "{'Columns': [{ 'PrimaryStyle': 0,'ResponsiveStyle': 3,'Widgets': [   ], 'Index': 0,    'TypeName': 'Column' }, {  'PrimaryStyle': 0, 'ResponsiveStyle': 3,'Widgets': [ ], 'Index': 1, 'TypeName': 'Column'}, { 'PrimaryStyle': 0,  'ResponsiveStyle': 3,'Widgets': [],  'Index': 2, 'TypeName': 'Column' }] }";
                }

                if (!SharedHelpers.SilentMode)
                {
                    InitializeTemplates(LayoutFilename, "");
                    if (SharedHelpers.SilentMode)
                    {
                        // Same re-entry as in OpenQueryLayoutFull: the second call takes the
                        // silent branch because SilentMode is now set.
                        OpenVisualBuilder(ModelInRawFilePath, LayoutFilename);
                        return;
                    }

                    SerializationHelper HelperMethod = new SerializationHelper();
                    MainLayout ModelIn = HelperMethod.Deserialize<MainLayout>(ModelInRaw);
                    LayoutModelLoaded = ModelIn;

                    // The HTML is written in the encoding named by SharedHelpers.Charset, which
                    // comes from the host's XMLCodePage or the UTF-8 default. new Uri needs an
                    // absolute path, so a relative LayoutFilename throws here and ends in the
                    // outer catch.
                    System.IO.File.WriteAllText(LayoutFilename, HtmlGenerationHelpers.RenderVisualBuilder(ModelIn), Encoding.GetEncoding(SharedHelpers.Charset));
                    wbRehostedMain.Navigate(new Uri(LayoutFilename));
                }
                else
                {
                    FusionServiceClient client = new FusionServiceClient();
                    // Unlike OpenQueryLayoutFull, this has no inner catch, so a service failure
                    // reaches the outer catch and is logged instead of shown in a message box.
                    Task.Run(async () => await client.InitializeHtmlForDesignerScreen(ModelInRaw)).Wait();
                }
            }
            catch (Exception e)
            {
                BrateVia.Helpers.LogHelper.HandleUnexpectedError(e.Message, "OpenVisualBuilder", true);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Stores the model before navigating. Navigation finishes later, and scripts on the loaded
        /// page then read this model through GetModel.
        /// </summary>
        private void OpenQueryLayout(MainLayout ModelIn, string LayoutFilename)
        {
            LayoutModelLoaded = ModelIn;
            System.IO.File.WriteAllText(LayoutFilename, HtmlGenerationHelpers.RenderQueryLayout(ModelIn), Encoding.GetEncoding(SharedHelpers.Charset));
            wbRehostedMain.Navigate(new Uri(LayoutFilename));

        }

        private void UXBrowserRehosted_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The order matters: templates are set up first and need scriptingInterface. The
        /// environment is loaded next and may switch SilentMode on. The second SilentMode check
        /// reads the flag again, so a reply that carries a WebId skips Harmony and translation.
        /// Parameter2 is not used. Failures are logged only, so callers check SilentMode afterwards
        /// instead of catching exceptions.
        /// </summary>
        public void InitializeTemplates(string Parameter1, string Parameter2)
        {
            try
            {
                if (!SharedHelpers.SilentMode)
                {
                    BrateVia.Helpers.HtmlGenerationHelpers.InitializeTemplates(this.scriptingInterface);
                }

                SetEnvironmentParameters(Parameter1);

                if (!SharedHelpers.SilentMode)
                {
                    //Initiailize Harmony Service in the background
                    HarmonyCommunication hc = new HarmonyCommunication(this.scriptingInterface);
                    hc.Initialize(false);

                    // The translation language is SharedHelpers.SYSPROLanguage, which
                    // SetEnvironmentParameters has just filled from OperatorLanguageAlpha when the
                    // host sent it.
                    BrateVia.Helpers.TranslationHelper.LoadTranslation(SharedHelpers.SYSPROLanguage);
                }
            }
            catch (Exception ex)
            {
                BrateVia.Helpers.LogHelper.HandleUnexpectedError(ex.Message, "InitializeTemplates", false);
            }
        }

        /// <summary>
        /// Like InitializeTemplates, except that template loading runs on a separate STA thread
        /// that is never joined, so it may still be running when this method returns. The
        /// environment is always queried again (DirectCall is true). Translation is loaded before
        /// Harmony, which is initialised with true.
        /// </summary>
        public void InitializeTemplatesAsync(string Parameter1, string Parameter2)
        {
            try
            {
                if (!SharedHelpers.SilentMode)
                {
                    Thread TemplatesThread = new Thread(() =>
                    {
                        try
                        {
                            BrateVia.Helpers.HtmlGenerationHelpers.InitializeTemplates(this.scriptingInterface);
                        }
                        catch (Exception ex)
                        {
                            BrateVia.Helpers.LogHelper.HandleUnexpectedError(ex.Message, "", false);
                        }
                    });
                    TemplatesThread.SetApartmentState(ApartmentState.STA);
                    TemplatesThread.Start();
                }
                // This runs at the same time as the template thread started above. The environment
                // query therefore does not wait for templates.
                SetEnvironmentParameters(Parameter1, true);

                if (!SharedHelpers.SilentMode)
                {
                    //Initiailize Harmony Service in the background
                    BrateVia.Helpers.TranslationHelper.LoadTranslation(SharedHelpers.SYSPROLanguage);
                    HarmonyCommunication hc = new HarmonyCommunication(this.scriptingInterface);
                    hc.Initialize(true);
                }
            }
            catch (Exception ex)
            {
                BrateVia.Helpers.LogHelper.HandleUnexpectedError(ex.Message, "", false);
            }
            finally
            {

            }

        }

        /// <summary>
        /// Fills the static SharedHelpers settings from the host's reply to "GetSysproInfo". When
        /// the host gave no collateral folder, it derives one from LayoutFilename. Every failure is
        /// caught at the end and only logged, so earlier settings stay in place.
        /// </summary>
        private void SetEnvironmentParameters(string LayoutFilename, bool DirectCall = false)
        {
            try
            {
                // The host is asked only once per process, because SYSPROInfoLoaded is static.
                // DirectCall forces a new query and resets all defaults first.
                if (!SharedHelpers.SYSPROInfoLoaded || DirectCall)
                {
                    // Kept unless the host reply has a WebAddress.
                    SharedHelpers.FusionServiceAddress = "http://localhost/UXTools/";
                    SharedHelpers.HarmonyAddress = "http://localhost:82/api/";
                    SharedHelpers.SYSPROWCFServiceAddress = "net.tcp://localhost:20000/SYSPROWCFService/Soap";
                    SharedHelpers.SYSPROWCFRESTServiceAddress = "http://localhost:20001/SYSPROWCFService/Rest";

                    //Defaults
                    SharedHelpers.DecimalCharacter = ".";
                    SharedHelpers.ThousandSeperator = ",";
                    SharedHelpers.DateFormat = "yyyy-MM-dd";
                    SharedHelpers.Charset = "UTF-8";


                    String FunctionInGetSyspro = "GetSysproInfo";
                    String ParametersInGetSyspro = "";
                    // CallIntoHost returns false when the host has no handler, which leads to the
                    // exception in the else branch. The host writes its XML reply into
                    // ParametersInGetSyspro through the ref parameter. That only happens on the
                    // synchronous path; otherwise the string stays empty and XDocument.Parse fails
                    // into the outer catch.
                    if (CallIntoHost(ref FunctionInGetSyspro, ref ParametersInGetSyspro))
                    {
                        try
                        {
                            // Cuts out the first MapURL element, from "<MapURL Value=\"" up to and
                            // including the next "/>". For example, "<a/><MapURL
                            // Value=\"x\"/><b/>" becomes "<a/><b/>". If there is no MapURL,
                            // IndexOf returns -1, Remove throws, and the text is left as it was.
                            ParametersInGetSyspro = ParametersInGetSyspro.Remove(ParametersInGetSyspro.IndexOf("<MapURL Value=\""), ParametersInGetSyspro.IndexOf("/>", ParametersInGetSyspro.IndexOf("<MapURL Value=\"")) + "/>".Length - ParametersInGetSyspro.IndexOf("<MapURL Value=\""));
                        }
                        catch (Exception)
                        {
                            //Ignore problems here because the SYSPRO Environmental Variables are not enought to decide if we should start the service
                        }
                        SharedHelpers.SYSPROXml = ParametersInGetSyspro;
                        // Invalid XML throws into the outer catch before SYSPROInfoLoaded is set,
                        // so the next call asks the host again.
                        XDocument xXdoc = XDocument.Parse(ParametersInGetSyspro);

                        // Values are read from the Value attribute of children of
                        // Variables/SystemVariables. NetworkUserName and Company are read without
                        // null checks, so they must be present. The other variables are optional.
                        if (xXdoc.Element("Variables") != null && xXdoc.Element("Variables").Element("SystemVariables") != null)
                        {
                            SYSPROCommunication.GuidOut = string.Empty;
                            SharedHelpers.SYSPROOperator = xXdoc.Element("Variables").Element("SystemVariables").Element("NetworkUserName").Attribute("Value").Value;
                            SharedHelpers.SYSPROCompany = xXdoc.Element("Variables").Element("SystemVariables").Element("Company").Attribute("Value").Value;
                            // The instance is "0" unless the reply contains enetBasedirInstance.
                            SharedHelpers.SYSPROInstance = "0";
                            if (xXdoc.Element("Variables").Element("SystemVariables").Element("enetBasedirInstance") != null)
                            {
                                SharedHelpers.SYSPROInstance = xXdoc.Element("Variables").Element("SystemVariables").Element("enetBasedirInstance").Attribute("Value").Value;
                            }

                        
                            // When SystemVariables is present, both service addresses are rebuilt
                            // from these parts, replacing the presets above. For example, a server
                            // name of "app01" with no port elements gives SOAP on app01 port 20000
                            // and REST on app01 port 60001.
                            string serviceServerName = "localhost";
                            string serviceServerSOAPPort = "20000";
                            string serviceServerRESTPort = "60001";

                   
                            if (xXdoc.Element("Variables").Element("SystemVariables").Element("e.netServiceServerName") != null)
                            {
                                serviceServerName = xXdoc.Element("Variables").Element("SystemVariables").Element("e.netServiceServerName").Attribute("Value").Value;
                            }                           
                      
                            if (xXdoc.Element("Variables").Element("SystemVariables").Element("e.netServiceSOAPPort") != null)
                            {
                                serviceServerSOAPPort = xXdoc.Element("Variables").Element("SystemVariables").Element("e.netServiceSOAPPort").Attribute("Value").Value;
                            }
                           
                            if (xXdoc.Element("Variables").Element("SystemVariables").Element("e.netServiceRESTPort") != null)
                            {
                                serviceServerRESTPort = xXdoc.Element("Variables").Element("SystemVariables").Element("e.netServiceRESTPort").Attribute("Value").Value;
                            }

                            SharedHelpers.SYSPROWCFServiceAddress = "net.tcp://" + serviceServerName + ":" + serviceServerSOAPPort + "/SYSPROWCFService/Soap";
                            SharedHelpers.SYSPROWCFRESTServiceAddress = "http://" + serviceServerName + ":" + serviceServerRESTPort + "/SYSPROWCFService/Rest";
                 
                            SharedHelpers.InputMaskEscapeChar = "~";

                            if (xXdoc.Element("Variables").Element("SystemVariables").Element("DecimalCharacter") != null)
                            {
                                SharedHelpers.DecimalCharacter = xXdoc.Element("Variables").Element("SystemVariables").Element("DecimalCharacter").Attribute("Value").Value;
                            }
                            if (xXdoc.Element("Variables").Element("SystemVariables").Element("ThousandsSeparator") != null)
                            {
                                SharedHelpers.ThousandSeperator = xXdoc.Element("Variables").Element("SystemVariables").Element("ThousandsSeparator").Attribute("Value").Value;
                            }

                            if (xXdoc.Element("Variables").Element("SystemVariables").Element("DateDisplayFormat") != null)
                            {
                                SharedHelpers.DateFormat = xXdoc.Element("Variables").Element("SystemVariables").Element("DateDisplayFormat").Attribute("Value").Value;
                            }

                            // This value is later passed to Encoding.GetEncoding when files are
                            // read and written, so it must be a name that method accepts.
                            if (xXdoc.Element("Variables").Element("SystemVariables").Element("XMLCodePage") != null)
                            {
                                SharedHelpers.Charset = xXdoc.Element("Variables").Element("SystemVariables").Element("XMLCodePage").Attribute("Value").Value;
                            }

                            if (xXdoc.Element("Variables").Element("SystemVariables").Element("OperatorLanguageAlpha") != null)
                            {
                                SharedHelpers.SYSPROLanguage = xXdoc.Element("Variables").Element("SystemVariables").Element("OperatorLanguageAlpha").Attribute("Value").Value;
                            }

                            if (xXdoc.Element("Variables").Element("SystemVariables").Element("CollateralFolderPath") != null)
                            {
                                SharedHelpers.CollateralFolderPath = xXdoc.Element("Variables").Element("SystemVariables").Element("CollateralFolderPath").Attribute("Value").Value;
                            }

                            if (xXdoc.Element("Variables").Element("SystemVariables").Element("HarmonyEnabled") != null)
                            {
                                // bool.Parse accepts only "true" or "false" in any letter case;
                                // any other text throws FormatException into the outer catch.
                                SharedHelpers.HarmonyEnabled = bool.Parse(xXdoc.Element("Variables").Element("SystemVariables").Element("HarmonyEnabled").Attribute("Value").Value);
                            }

                            if (xXdoc.Element("Variables").Element("SystemVariables").Element("HarmonyServiceAddress") != null)
                            {
                                SharedHelpers.HarmonyAddress = xXdoc.Element("Variables").Element("SystemVariables").Element("HarmonyServiceAddress").Attribute("Value").Value;
                            }

                            // A non-empty WebId stores the session id and turns SilentMode on.
                            // Nothing in this class turns it off again, so every later call on
                            // every instance takes the service paths.
                            if (xXdoc.Element("Variables").Element("SystemVariables").Element("WebId") != null)
                            {
                                SharedHelpers.FusionSessionId = xXdoc.Element("Variables").Element("SystemVariables").Element("WebId").Attribute("Value").Value;
                                if (!string.IsNullOrEmpty(SharedHelpers.FusionSessionId))
                                {
                                    SharedHelpers.SilentMode = true;
                                }
                            }

                            if (xXdoc.Element("Variables").Element("SystemVariables").Element("WebAddress") != null)
                            {
                                SharedHelpers.FusionServiceAddress = xXdoc.Element("Variables").Element("SystemVariables").Element("WebAddress").Attribute("Value").Value;
                            }
                        }
                            // The flag is set even when the reply had no SystemVariables, in which
                            // case the defaults stay in use for the rest of the process.
                            SharedHelpers.SYSPROInfoLoaded = true;
                        if (SharedHelpers.SilentMode)
                        {
                            // Silent mode saves the raw reply (without MapURL) to
                            // SetEnvironmentParameters.xml in the temp folder, replacing any
                            // earlier copy.
                            System.IO.File.WriteAllText(Path.Combine(Path.GetTempPath(), "SetEnvironmentParameters.xml"), ParametersInGetSyspro);
                            // This local bridge shadows the scriptingInterface field, which stays
                            // null. Its callbacks still reach the host through CallIntoHost.
                            ScriptingInterface scriptingInterface = new ScriptingInterface(this);
                            scriptingInterface.BrowserCallback += scriptingInterface_BrowserCallback;

                            PushHandlerClient Client = new PushHandlerClient(scriptingInterface, SharedHelpers.FusionSessionId);
                            // Push events are subscribed before the session is initialised,
                            // because InitializeSession needs the connection id that this call
                            // returns.
                            string ConnectionId = Client.SubscribeToPushEvents();

                            Interop.FusionServiceClient client = new Interop.FusionServiceClient();
                            try
                            {
                                // The session gets the session id, the push connection id and the
                                // reply XML. A failure is shown in a message box and does not stop
                                // this method.
                                client.InitializeSession(SharedHelpers.FusionSessionId, ConnectionId, ParametersInGetSyspro);
                            }
                            catch (Exception ex)
                            {
                                System.Windows.Forms.MessageBox.Show("ERROR:  " + ex.Message);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("This usercontrol must be run inside SYSPRO.");
                    }
                }

                // When the host gave no collateral folder, walks up from LayoutFilename to the
                // nearest ancestor named "BASE" in any letter case and uses its Samples subfolder.
                // For example, "C:\\Sys\\Base\\Settings\\x.html" gives "C:\\Sys\\Base\\Samples\\".
                // This also runs when the environment was already loaded.
                if (string.IsNullOrEmpty(SharedHelpers.CollateralFolderPath) && !string.IsNullOrEmpty(LayoutFilename))
                {
                    DirectoryInfo dirParentInfo = null;
                    try
                    {
                        dirParentInfo = System.IO.Directory.GetParent(LayoutFilename);
                        while (dirParentInfo != null && dirParentInfo.Name.ToUpper() != "BASE")
                        {
                            dirParentInfo = System.IO.Directory.GetParent(dirParentInfo.FullName);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ArgumentException("The layout filename give must reside inside the SYSPRO base directory.", ex);
                    }
                    // No matching ancestor leaves dirParentInfo null. The resulting
                    // ArgumentException, like the one above, is caught by the outer catch and only
                    // logged.
                    if (dirParentInfo == null)
                    {
                        throw new ArgumentException("The layout filename give must reside inside the SYSPRO base directory.");
                    }
                    SharedHelpers.CollateralFolderPath = dirParentInfo.FullName + "\\Samples\\";
                }



            }
            catch (Exception e)
            {
                // The false flag is passed to HandleUnexpectedError. The exception is not
                // rethrown, so callers continue with whatever settings are already stored.
                BrateVia.Helpers.LogHelper.HandleUnexpectedError(e.Message, "SetEnvironmentParameters", false);
            }
            finally
            {
            }
        }

        void Connection_StateChanged(StateChange obj)
        {
        }

        /// <summary>
        /// Relays callbacks from the scripting interface to the host. The parameters are not ref
        /// here, so any reply the host writes back is dropped.
        /// </summary>
        void scriptingInterface_BrowserCallback(string Parameter1, string Parameter2)
        {
            CallIntoHost(ref Parameter1, ref Parameter2);
        }

        /// <summary>
        /// Raises BrowserCallback on the target instance: this one normally, or the last cached
        /// instance in silent mode. It returns true whenever a handler exists, even when a
        /// LogMessage is filtered out, and false only when none exists. Off the UI thread the call
        /// is queued with BeginInvoke and returns at once; the lambda works on copies, so ref
        /// replies are lost. Exceptions from a synchronous handler reach the caller.
        /// </summary>
        public bool CallIntoHost(ref String Parameter1, ref String Parameter2)
        {
            try
            {
                UXBrowserRehosted BrowserToCallbackTo = this;
                if (SharedHelpers.SilentMode)
                {
                    BrowserToCallbackTo = CachedBrowser.Last();
                }
                if (BrowserToCallbackTo.BrowserCallback != null)
                {
                    //Ignore the log callback when running on client side and the user has not specified the explicit setting to log to console also
                    if (Parameter1 != "LogMessage" || SharedHelpers.LogFromConsole)
                    {
                        // InvokeRequired is checked on the target instance, which in silent mode
                        // may be a different control from this one.
                        if (BrowserToCallbackTo.InvokeRequired)
                        {
                            BrowserToCallbackTo.BeginInvoke(new Action<String, String>((string Parameter1In, string Parameter2In) =>
                            {
                                BrowserToCallbackTo.BrowserCallback(ref Parameter1In, ref Parameter2In);
                                ;
                            }), Parameter1, Parameter2);
                        }
                        else
                        { BrowserToCallbackTo.BrowserCallback(ref Parameter1, ref Parameter2); }


                    }
                    return true;
                }
                else
                {

                    return false;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            { }
        }

        internal WebBrowser GetWebBrowser()
        {
            return wbRehostedMain;

        }
        /// <summary>
        /// Runs a page function by name and returns its string result. A null result becomes
        /// "Done", and a missing document gives "". In silent mode only the first argument goes to
        /// InvokeScriptOnClient and FunctionIn is not used. Every exception, including a non-string
        /// result failing the cast, is swallowed and returns "".
        /// </summary>
        public String InvokeFunctionInBrowser(String FunctionIn, object[] Arguments)
        {
            try
            {
                if (!SharedHelpers.SilentMode)
                {

                    if (this.wbRehostedMain != null)
                    {
                        if (!wbRehostedMain.InvokeRequired)
                        {
                            if (wbRehostedMain.Document != null)
                            {
                                var result = wbRehostedMain.Document.InvokeScript(FunctionIn, Arguments);

                                var output = (string)result;
                                if (output != null)
                                {
                                    return output;
                                }
                                return "Done";

                            }
                            return "";
                        }
                        else
                        {
                            // Invoke runs the same steps on the browser's UI thread and blocks
                            // this thread until they finish, so the result can be returned
                            // directly.
                            return (string)this.wbRehostedMain.Invoke(new Func<String>(() =>
                            {
                                if (wbRehostedMain.Document != null)
                                {
                                    var result = wbRehostedMain.Document.InvokeScript(FunctionIn, Arguments);

                                    var output = (string)result;
                                    if (output != null)
                                    {
                                        return output;
                                    }
                                    return "Done";

                                }
                                return "";
                            }));
                        }

                    }
                }
                else
                {

                    FusionServiceClient clientIn = new FusionServiceClient();
                    // .Result blocks until the service answers. Arguments must contain at least
                    // one item; First throws on an empty array, and the catch below then returns
                    // "".
                    return Task.Run(async () => await clientIn.InvokeScriptOnClient((String)Arguments.First())).Result;

                }
            }
            catch (Exception)
            { }

            return "";
        }

        /// <summary>
        /// Builds a call to the page function named by FunctionIn. For example, FunctionIn "onDone"
        /// produces "onDone(" + the serialized OutputDataModel + ");", where the model carries
        /// CallbackIndex and DataIn. That script text is then run through the page's
        /// "executeScript" action. An empty FunctionIn returns "" without calling the page.
        /// </summary>
        public String InvokeSYSPROScriptFunction(String FunctionIn, String DataIn, String CallbackIndex)
        {
            SerializationHelper HelperMethod = new SerializationHelper();
            StringBuilder SYSPROFunctionToBeCalled = new StringBuilder();
            OutputDataModel ModelForOutputData = new OutputDataModel();
            ModelForOutputData.CallbackIndex = CallbackIndex;
            ModelForOutputData.OutputData = DataIn;
            SYSPROFunctionToBeCalled.AppendFormat("{0}(", FunctionIn);

            SYSPROFunctionToBeCalled.Append(HelperMethod.Serialize(ModelForOutputData));

            SYSPROFunctionToBeCalled.Append(");");

            if (!string.IsNullOrEmpty(FunctionIn))
                return this.CallIntoHtml("executeScript", SYSPROFunctionToBeCalled.ToString());
            else
                return "";
        }

        /// <summary>
        /// Every call into the page goes through here. FunctionIn and DataIn are each serialized
        /// and inserted as the two arguments of sysproInterop.callFromSYSPRO(...). The whole
        /// statement is passed as the only argument to the page function sysproInteropFunction, so
        /// the result follows InvokeFunctionInBrowser's rules.
        /// </summary>
        public String CallIntoHtml(String FunctionIn, String DataIn)
        {
            SerializationHelper HelperMethod = new SerializationHelper();
            StringBuilder SYSPROFunctionToBeCalled = new StringBuilder();
            SYSPROFunctionToBeCalled.Append("sysproInterop.callFromSYSPRO(");
            SYSPROFunctionToBeCalled.AppendFormat("{0}, {1});", HelperMethod.Serialize(FunctionIn), HelperMethod.Serialize(DataIn));
            return this.InvokeFunctionInBrowser("sysproInteropFunction", new Object[] { SYSPROFunctionToBeCalled.ToString() });
        }

        /// <summary>
        /// Parameter1 must already be JSON. ComponentName is set to "page-content" only when
        /// Parameter2 is empty; otherwise it keeps the model's default, because the value of
        /// Parameter2 is not copied into the model. Application is always "ARSPEN".
        /// </summary>
        private String BindDataInFull(String Parameter1, string Parameter2)
        {
            SerializationHelper HelperMethod = new SerializationHelper();
            DataInBindModel DataInBindJson = new DataInBindModel();
            DataInBindJson.Application = "ARSPEN";
            if ( string.IsNullOrEmpty(Parameter2) )
                DataInBindJson.ComponentName = "page-content";
            DataInBindJson.DataIn = Parameter1;

            return CallIntoHtml("bindDataTo", HelperMethod.Serialize(DataInBindJson));
        }

        /// <summary>
        /// Parameter1 is a file path. The file is read in the SharedHelpers.Charset encoding and
        /// handled as raw XML.
        /// </summary>
        public String BindDataInFullXml(String Parameter1, string Parameter2)
        {
            var fileData = System.IO.File.ReadAllText(Parameter1, Encoding.GetEncoding(SharedHelpers.Charset));
            return BindDataInFullRawXml(fileData, Parameter2);
        }

        public String BindDataInFullRawXml(String Parameter1, string Parameter2)
        {
            SerializationHelper HelperMethod = new SerializationHelper();

            // The XML is converted to JSON with the fixed flags shown, then bound to the page
            // component.
            string JsonIn = HelperMethod.ConvertXmlToJSON(Parameter1, false, true, false);
            return BindDataInFull(JsonIn, Parameter2);
        }

        /// <summary>
        /// Same as BindDataInFullXml, but the result goes to the toolbar binding.
        /// </summary>
        public String BindToolbarXml(String Parameter1, string Parameter2)
        {
            var fileData = System.IO.File.ReadAllText(Parameter1, Encoding.GetEncoding(SharedHelpers.Charset));
            return BindToolbarRawXml(fileData, Parameter2);
        }

        public String BindToolbarRawXml(String Parameter1, string Parameter2)
        {
           SerializationHelper HelperMethod = new SerializationHelper();
           
           string JsonIn = HelperMethod.ConvertXmlToJSON(Parameter1, false, true, false);
           return BindToolbar(JsonIn, Parameter2);
        }

        /// <summary>
        /// Mirrors BindDataInFull, with Application set to "" and "syspro-toolbar" as the default
        /// component used when Parameter2 is empty. The data goes to the page action "bindToolbar".
        /// </summary>
        private String BindToolbar(String Parameter1, string Parameter2)
        {
            SerializationHelper HelperMethod = new SerializationHelper();
            DataInBindModel DataInBindJson = new DataInBindModel();
            DataInBindJson.Application = "";
            if (string.IsNullOrEmpty(Parameter2))
                DataInBindJson.ComponentName = "syspro-toolbar";
            DataInBindJson.DataIn = Parameter1;

            return CallIntoHtml("bindToolbar", HelperMethod.Serialize(DataInBindJson));
        }

        /// <summary>
        /// Parameter2 is the path of a file whose whole text is sent as GridData. IsAppend is not
        /// set here, so the model's default value is used.
        /// </summary>
        public string CreateGridList(string Parameter1, string Parameter2)
        {
            SerializationHelper HelperMethod = new SerializationHelper();
            BrateVia.Models.Other.GridDataModel GridDataInBind = new BrateVia.Models.Other.GridDataModel();

            //First parameter is the field to display the data in
            GridDataInBind.FieldName = Parameter1;
            //Second parameter is name of the file were is writen out the grid data 
            GridDataInBind.GridData = System.IO.File.ReadAllText(Parameter2);

            return CallIntoHtml("createGridList", HelperMethod.Serialize(GridDataInBind));
        }

        /// <summary>
        /// RefreshGridList and AppendToGridList call the same page action, "refreshGridList". The
        /// only difference is IsAppend: false replaces the grid rows, true adds to them.
        /// </summary>
        public string RefreshGridList(string Parameter1, string Parameter2)
        {
            SerializationHelper HelperMethod = new SerializationHelper();
            BrateVia.Models.Other.GridDataModel GridDataInBind = new BrateVia.Models.Other.GridDataModel();

            //First parameter is the field to display the data in
            GridDataInBind.IsAppend = false;
            GridDataInBind.FieldName = Parameter1;
            //Second Parameter is name of the file were is writen out the grid data 
            GridDataInBind.GridData = System.IO.File.ReadAllText(Parameter2);

            return CallIntoHtml("refreshGridList", HelperMethod.Serialize(GridDataInBind));
        }

        public string AppendToGridList(string Parameter1, string Parameter2)
        {
            SerializationHelper HelperMethod = new SerializationHelper();
            BrateVia.Models.Other.GridDataModel GridDataInBind = new BrateVia.Models.Other.GridDataModel();

            //First parameter is the field to display the data in
            GridDataInBind.FieldName = Parameter1;
            GridDataInBind.IsAppend = true;
            //Second parameter is name of the file were is writen out the grid data 
            GridDataInBind.GridData = System.IO.File.ReadAllText(Parameter2);

            return CallIntoHtml("refreshGridList", HelperMethod.Serialize(GridDataInBind));
        }

        /// <summary>
        /// Shows a popup and blocks until the page reports which button was pressed, then returns
        /// that answer as JSON. Parameter1 is passed to RenderAndCallIntoHtml as its Parameter2,
        /// with an empty JsonIn. Parameter2 is not used. If no answer ever arrives, the call never
        /// returns.
        /// </summary>
        public string ShowPopupDialog(string Parameter1, string Parameter2)
        {
            SerializationHelper HelperMethod = new SerializationHelper();
         
            RenderAndCallIntoHtml("showPopupDialog", "", Parameter1);


            // Silent mode blocks this thread on a fresh event until PopupDialogButtonClicked sets
            // it, unless the answer arrived before the event was made. The previous event is
            // disposed first, so only one popup wait can be pending at a time.
            if (SharedHelpers.SilentMode)
            {
                if (threadHolder != null)
                    threadHolder.Dispose();

                threadHolder = new ManualResetEvent(false);
                if (PopupModelClicked == null)
                    threadHolder.WaitOne();
            }
            else
            {
                // Outside silent mode the wait runs on the UI thread. Sleep(1) with DoEvents keeps
                // messages flowing, so the page's button click can reach PopupDialogButtonClicked
                // on this same thread.
                while (PopupModelClicked == null)
                {
                    Thread.Sleep(1);
                    Application.DoEvents();
                }
            }

            String JsonOut = HelperMethod.Serialize(PopupModelClicked);
            // Cleared after reading so the next popup does not return this answer straight away.
            PopupModelClicked = null;

            return JsonOut;
        }

        /// <summary>
        /// Unlike ShowPopupDialog, this does not wait for a result and always returns "true".
        /// </summary>
        public string ShowTaskDialog(string Parameter1, string Parameter2)
        {
            RenderAndCallIntoHtml("showTaskDialog", "", Parameter1);


            return "true";
        }

        /// <summary>
        /// Templates and environment are set up again each time, with DirectCall forcing a new host
        /// query. Outside silent mode the fields XML is only stored in
        /// SharedHelpers.AvailableFieldsXml; in silent mode it is sent to the service.
        /// </summary>
        public string SetAvailableFields(string Parameter1, string Parameter2)
        {
            InitializeTemplatesAsync("", "");

            if (!SharedHelpers.SilentMode)
            {
                SharedHelpers.AvailableFieldsXml = Parameter1;
            }
            else
            {
                FusionServiceClient client = new FusionServiceClient();
                client.SetAvailableFields(Parameter1);
            }
            return "";
        }

        /// <summary>
        /// Parameter1 is a file path, read in the SharedHelpers.Charset encoding.
        /// </summary>
        public string SetAvailableFieldsXml(string Parameter1, string Parameter2)
        {
            var fileData = System.IO.File.ReadAllText(Parameter1, Encoding.GetEncoding(SharedHelpers.Charset));
            return SetAvailableFields(fileData, Parameter2);
        }

        /// <summary>
        /// Returns whatever the page function returns, under InvokeFunctionInBrowser's rules, so it
        /// can also be "Done" or "".
        /// </summary>
        public string GetVisualBuilderLayout(string Parameter1, string Parameter2)
        {
            return this.CallIntoHtml("getVisualBuilderLayout", "");
        }

        public string GetUnsavedChanges(string Parameter1, string Parameter2)
        {
            return this.CallIntoHtml("getUnsavedChanges", "");
        }

        public string SetFocus(string Parameter1, string Parameter2)
        {
            return this.CallIntoHtml("setFocus", Parameter1);
        }

        /// <summary>
        /// EnabledModel builds its list of field names from the two parameters. When that list is
        /// empty the page is not called and "" is returned.
        /// </summary>
        public string SetEnabled(string Parameter1, string Parameter2)
        {
            //Parameter1 = FieldName
            //Parameter2 = true,  false  -->  Enable or Disable
            EnabledModel EnabledModel = new EnabledModel(Parameter1, Parameter2);
            if (EnabledModel.FieldNames.Count() > 0)
            {
                SerializationHelper HelperMethod = new SerializationHelper();
                return this.CallIntoHtml("setEnabled", HelperMethod.Serialize(EnabledModel));
            }
            return "";
        }

        public string SetFieldValue(string Parameter1, string Parameter2)
        {
            //Parameter1 = FieldName
            //Parameter2 = FieldValue
            FieldValueModel FieldValueModel = new FieldValueModel(Parameter1, Parameter2);
            SerializationHelper HelperMethod = new SerializationHelper();
            return this.CallIntoHtml("setFieldValue", HelperMethod.Serialize(FieldValueModel));

        }

        public string CreateButtonOnEntryField(string Parameter1, string Parameter2)
        {
            return this.CallIntoHtml("createButtonOnEntryField", Parameter1);
        }

        /// <summary>
        /// Reads the current layout from the page and saves it to the path in Parameter1. The round
        /// trip through MainLayout means the file holds the serializer's own form of the layout,
        /// not the page's raw text. WriteAllText without an encoding writes UTF-8.
        /// </summary>
        public string SaveVisualBuilderLayout(string Parameter1, string Parameter2)
        {
            string RawVisualBuilderLayout = GetVisualBuilderLayout("", "");
            SerializationHelper HelperMethod = new SerializationHelper();
            BrateVia.Models.MainLayout ModelIn = HelperMethod.Deserialize<BrateVia.Models.MainLayout>(RawVisualBuilderLayout);
            string OutputString = HelperMethod.Serialize(ModelIn);
            System.IO.File.WriteAllText(Parameter1, OutputString);
            return "";
        }

        /// <summary>
        /// Parameter1 is passed as the JSON input and Parameter2 as the render parameter.
        /// </summary>
        public string ShowModalWindow(string Parameter1, string Parameter2)
        {
            return this.RenderAndCallIntoHtml("showModalWindow", Parameter1, Parameter2);
        }

        /// <summary>
        /// Parameter2 is XML whose Query element may hold KeyField and KeyValue. First the key
        /// field's table is looked up through "ESPQRY". Parameter1 then selects the action:
        /// "TrackHistory" posts "AH", "UnTrackHistory" posts "DH", and "IsTracked" queries
        /// "COMQRL". Any other value becomes a Harmony GET on "Follow/" plus that value.
        /// Exceptions, including a failed parse of Parameter2, reach the caller.
        /// </summary>
        public string HarmonyFollowing(string Parameter1, string Parameter2)
        {
            // The operator is filled by SetEnvironmentParameters, so an empty value means the host
            // settings have not been loaded yet.
            if (string.IsNullOrEmpty(SharedHelpers.SYSPROOperator))
            {
                SetEnvironmentParameters("");
            }
            string output = "";
            String Alias = "";
            String KeyTable = "";
            String KeyField = "";
            String KeyValue = "";
            String FollowField = "";
            String Context = "";

            XDocument xXdoc = XDocument.Parse(Parameter2);
            if (xXdoc.Element("Query") != null)
            {
                if (xXdoc.Element("Query").Element("KeyField") != null)
                {
                    KeyField = xXdoc.Element("Query").Element("KeyField").Value;
                }
                if (xXdoc.Element("Query").Element("KeyValue") != null)
                {
                    KeyValue = xXdoc.Element("Query").Element("KeyValue").Value;
                }
            }


            SYSPROCommunication SYSPROComms = new SYSPROCommunication();

            //Get Table Name
            var XmlQueryOut = new StringBuilder();
            XmlQueryOut.Append("<Query>");
            XmlQueryOut.Append("<Key>");
            XmlQueryOut.Append("<FileType>SI</FileType>");
            XmlQueryOut.Append("</Key>");
            XmlQueryOut.Append("<Filter>");
            // SecurityElement.Escape replaces the XML special characters, so "A&B" is sent as
            // "A&amp;B" and cannot break the attribute.
            XmlQueryOut.Append("<KeyFieldName FilterType=\"L\" FilterValue=\"" + System.Security.SecurityElement.Escape(KeyField) + "\" />");
            XmlQueryOut.Append("</Filter>");
            XmlQueryOut.Append("</Query>");
            XDocument _xdoc = System.Xml.Linq.XDocument.Parse(SYSPROComms.CallBusinessObjectQuery("ESPQRY", XmlQueryOut.ToString()));
            if (_xdoc.Element("Query") != null && _xdoc.Element("Query").Element("Item") != null
              && _xdoc.Element("Query").Element("Item").Element("TableName") != null)
            {
                KeyTable = _xdoc.Element("Query").Element("Item").Element("TableName").Value;
            }

            // If no Item/TableName comes back, the method stops here, whatever action Parameter1
            // asked for.
            if (string.IsNullOrEmpty(KeyTable))
                throw new Exception(string.Format("No Key Table was  found in SYSPRO  for  the Key Field '{0}'.", KeyField));

            //Track History
            StringBuilder ParametersIn = new StringBuilder();
            ParametersIn.Append("<PostComtrl>");
            ParametersIn.Append("<Parameters>");
            // {0}, {1} and {2} are filled by string.Format below. The values are escaped first and
            // passed as arguments, so braces inside them do not affect the formatting.
            ParametersIn.Append("<FileType>{0}</FileType>");
            ParametersIn.Append("<HistoryTable>{1}</HistoryTable>");
            ParametersIn.Append("<HistoryColumn>{2}</HistoryColumn>");
            ParametersIn.Append("</Parameters>");
            ParametersIn.Append("</PostComtrl>");
            if (Parameter1 == "TrackHistory")
            {
                string ParametersInformatted = string.Format(ParametersIn.ToString(), "AH", System.Security.SecurityElement.Escape(KeyTable), System.Security.SecurityElement.Escape(KeyField));
                SYSPROComms.CallBusinessObjectPost("COMTRL", "<Comtrl/>", ParametersInformatted);
                output = "true";
            }
            else if (Parameter1 == "UnTrackHistory")
            {
                string ParametersInformatted = string.Format(ParametersIn.ToString(), "DH", System.Security.SecurityElement.Escape(KeyTable), System.Security.SecurityElement.Escape(KeyField));
                SYSPROComms.CallBusinessObjectPost("COMTRL", "<Comtrl/>", ParametersInformatted);
                output = "true";
            }
            else if (Parameter1 == "IsTracked")
            {
                XmlQueryOut = new StringBuilder();
                XmlQueryOut.Append("<Query>");
                XmlQueryOut.Append("<Key>");
                XmlQueryOut.Append("<Function>QT</Function>");
                XmlQueryOut.Append("</Key>");
                XmlQueryOut.Append("<Options>");
                XmlQueryOut.Append("<HistoryTable>" + System.Security.SecurityElement.Escape(KeyTable) + "</HistoryTable>");
                XmlQueryOut.Append("<HistoryColumn>" + System.Security.SecurityElement.Escape(KeyField) + "</HistoryColumn>");
                XmlQueryOut.Append("</Options>");
                XmlQueryOut.Append("</Query>");
                XDocument _xdocResults = System.Xml.Linq.XDocument.Parse(SYSPROComms.CallBusinessObjectQuery("COMQRL", XmlQueryOut.ToString()));
                // Only a Found element with the exact value "Y" counts as tracked. A missing
                // element or any other value gives "false".
                if (_xdocResults.Element("Query").Element("Found") != null
                     && _xdocResults.Element("Query").Element("Found").Value == "Y")
                {
                    output = "true";
                }
                else
                {
                    output = "false";
                }
            }
            else
            {
                HarmonyCommunication harmComms = new HarmonyCommunication(this.scriptingInterface);
                // Values are URL encoded. Alias, FollowField and Context are always empty here.
                string strUrlParameters = "Alias=" + Uri.EscapeDataString(Alias);
                strUrlParameters += "&KeyTable=" + Uri.EscapeDataString(KeyTable);
                strUrlParameters += "&KeyColumn=" + Uri.EscapeDataString(KeyField);
                strUrlParameters += "&KeyValue=" + Uri.EscapeDataString(KeyValue);
                strUrlParameters += "&FollowField=" + Uri.EscapeDataString(FollowField);
                strUrlParameters += "&Context=" + Uri.EscapeDataString(Context);
                Task<String> result = Task.Run(async () => await harmComms.CallServiceGet("Follow/" + Parameter1, strUrlParameters));
                // Wait blocks until the service answers. A failure is rethrown wrapped in an
                // AggregateException.
                result.Wait();
                output = result.Result;
            }

            return output;
        }

        public string ShowContextMenu(string Parameter1, string Parameter2)
        {
            return this.RenderAndCallIntoHtml("showContextMenu", Parameter1, Parameter2);
        }

        /// <summary>
        /// LayoutFilename is used only to load templates and environment. Parameter2 is the output
        /// HTML path, written with the default encoding and then opened, so it must be absolute for
        /// new Uri. There is no silent-mode branch here.
        /// </summary>
        public void OpenIconSelection(string LayoutFilename, string Parameter2)
        {
            InitializeTemplates(LayoutFilename, "");
            System.IO.File.WriteAllText(Parameter2, HtmlGenerationHelpers.RenderIconSelection());
            wbRehostedMain.Navigate(new Uri(Parameter2));
        }

        /// <summary>
        /// Sends only the Columns of the stored LayoutModelLoaded to the page; the two parameters
        /// are not used.
        /// </summary>
        public String UpdateVisualBuilderLayout(string Parameter1, string Parameter2)
        {
            SerializationHelper HelperMethod = new SerializationHelper();
            MainLayout ModelOut = GetMainLayoutModel();
            CallIntoHtml("setVisualBuilderLayout", HelperMethod.Serialize(ModelOut.Columns));
            return "";
        }

        /// <summary>
        /// Outside silent mode the HTML model is generated locally and passed to the page action
        /// named ActionName. In silent mode the request is sent to the service for rendering,
        /// ModelOut stays null, and the local page is not called. The method always returns "".
        /// Service errors are shown in a message box.
        /// </summary>
        internal string RenderAndCallIntoHtml(string ActionName, string JsonIn, string Parameter2)
        {
            SerializationHelper HelperMethod = new SerializationHelper();
            ModelWithHtmlContent ModelOut = null;
            if (!SharedHelpers.SilentMode)
            {
                ModelOut = BrateVia.Helpers.HtmlGenerationHelpers.GenerateModelWithHtml(ActionName, JsonIn, Parameter2);
            }
            else
            {
                FusionServiceClient client = new FusionServiceClient();
                try
                {
                    var model = new ModelForRender
                    {
                        ActionName = ActionName,
                        JsonIn = JsonIn,
                        Parameter2 = Parameter2
                    };
                 
                    string modelInRaw = HelperMethod.Serialize(model);

                    Task.Run(async () => await client.RenderHtmlAndSend(modelInRaw)).Wait();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("InitializeHtmlForScreen Post Error: " + ex.Message);
                }
            }

            if (ModelOut != null)
            {
                CallIntoHtml(ActionName, HelperMethod.Serialize(ModelOut));
            }
            return "";
        }

        internal MainLayout GetMainLayoutModel()
        {
            return LayoutModelLoaded;
        }

        /// <summary>
        /// An empty or null ModelId returns the whole layout. Otherwise it searches depth-first
        /// through the top-level columns and their widgets, going into nested LayoutWidget rows. It
        /// returns the first widget whose Id.ToString() equals ModelId, for example "42", or null
        /// if none match.
        /// </summary>
        internal object GetModel(string ModelId)
        {
            try
            {
                if (!string.IsNullOrEmpty(ModelId))
                {
                    foreach (Column CurrentColumn in LayoutModelLoaded.Columns)
                    {
                        foreach (var CurrentWidget in CurrentColumn.Widgets)
                        {
                            Widget MatchedWidget = GetChildWidget(ModelId, CurrentWidget);
                            if (MatchedWidget != null)
                            {
                                return MatchedWidget;
                            }
                        }
                    }
                }
                else
                {
                    return LayoutModelLoaded;
                }

                return null;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            { }
        }

        /// <summary>
        /// Sends "ShowSmartTagWebView" with "KeyFieldName|KeyField;value", where the value is
        /// HTML-decoded first. For example, "Cust", "Customer" and "A&amp;amp;B" give
        /// "Cust|Customer;A&amp;B". A message the host does not handle is logged as ignored rather
        /// than thrown.
        /// </summary>
        internal String ShowSmartTag(string KeyField, string KeyFieldValue, string KeyFieldName)
        {
            try
            {
                String CommandString = "ShowSmartTagWebView";
                string DecodedOutput = KeyFieldValue;
                if (!String.IsNullOrEmpty(DecodedOutput))
                {
                    DecodedOutput = System.Net.WebUtility.HtmlDecode(DecodedOutput);
                }
                String Parameters = KeyFieldName + "|" + KeyField + ";" + DecodedOutput;
                if (!CallIntoHost(ref CommandString, ref Parameters))
                {
                    BrateVia.Helpers.LogHelper.HandleUnexpectedError(CommandString + ": " + Parameters, "ShowSmartTagIgnored", false);
                }
                return "";
            }
            catch (Exception)
            {
                throw;
            }
            finally
            { }
        }

        /// <summary>
        /// Resumes the service-side wait stored under CallbackId with the page's result. An unknown
        /// id is ignored and "" is returned.
        /// </summary>
        internal String InvocationCallback(string CallbackResult, string CallbackId)
        {
            try
            {
                if (FusionServiceClient.CallbackHolders.ContainsKey(CallbackId))
                {
                    FusionServiceClient.CallbackHolders[CallbackId].InvocationCallbackContinue(CallbackResult);
                }
                return "";
            }
            catch (Exception)
            {
                throw;
            }
            finally
            { }
        }

        /// <summary>
        /// Uses the same "KeyFieldName|KeyField;value" format, with HTML decoding, as ShowSmartTag,
        /// under the command "HyperlinkClicked".
        /// </summary>
        internal String HyperlinkClicked(string KeyField, string KeyFieldValue, string KeyFieldName)
        {
            try
            {
                String CommandString = "HyperlinkClicked";
                string DecodedOutput = KeyFieldValue;
                if (!String.IsNullOrEmpty(DecodedOutput))
                {
                    DecodedOutput = System.Net.WebUtility.HtmlDecode(DecodedOutput);
                }
                String Parameters = KeyFieldName + "|" + KeyField + ";" + DecodedOutput;
                if (!CallIntoHost(ref CommandString, ref Parameters))
                {
                    BrateVia.Helpers.LogHelper.HandleUnexpectedError(CommandString + ": " + Parameters, "HyperlinkClickedIgnored", false);
                }

                return "";
            }
            catch (Exception)
            {
                throw;
            }
            finally
            { }
        }


        /// <summary>
        /// Sends "openlink" with "KeyField;value", with no field name part. The value is
        /// HTML-decoded.
        /// </summary>
        internal String OpenLink(string KeyField, string KeyFieldValue)
        {
            try
            {
                String CommandString = "openlink";
                string DecodedOutput = KeyFieldValue;
                if (!String.IsNullOrEmpty(DecodedOutput))
                {
                    DecodedOutput = System.Net.WebUtility.HtmlDecode(DecodedOutput);
                }
                String Parameters = KeyField + ";" + DecodedOutput;
                if (!CallIntoHost(ref CommandString, ref Parameters))
                {
                    BrateVia.Helpers.LogHelper.HandleUnexpectedError(CommandString + ": " + Parameters, "OpenLinkIgnored", false);
                }

                return "";
            }
            catch (Exception)
            {
                throw;
            }
            finally
            { }
        }

        /// <summary>
        /// Sends "SeriesName|KeyField;value". The value is passed as it is, without the HTML
        /// decoding the other click handlers do.
        /// </summary>
        internal String SparklineSeriesClick(string SeriesName, string KeyField, string KeyFieldValue)
        {
            try
            {
                String CommandString = "sparklineSeriesClick";
                String Parameters = SeriesName + "|" + KeyField + ";" + KeyFieldValue;
                if (!CallIntoHost(ref CommandString, ref Parameters))
                {
                    BrateVia.Helpers.LogHelper.HandleUnexpectedError(CommandString + ": " + Parameters, "SparklineSeriesClickIgnored", false);
                }

                return "";
            }
            catch (Exception)
            {
                throw;
            }
            finally
            { }
        }

        internal String IconSelected(string IconName, string IconDescription)
        {
            try
            {
                String CommandString = "iconSelected";
                // For example, icon "save" with description "Save file" sends "save|Save file".
                String Parameters = IconName + "|" + IconDescription;
                if (!CallIntoHost(ref CommandString, ref Parameters))
                {
                    BrateVia.Helpers.LogHelper.HandleUnexpectedError(CommandString + ": " + Parameters, "IconSelectedIgnored", false);
                }

                return "";
            }
            catch (Exception)
            {
                throw;
            }
            finally
            { }
        }

        /// <summary>
        /// Sends "fieldChange" with "FieldName|value", where the value is HTML-decoded first.
        /// FieldBrowse below uses the same format under "fieldBrowse".
        /// </summary>
        internal string FieldChange(string FieldName, string FieldValue)
        {
            try
            {
                String CommandString = "fieldChange";
                string DecodedOutput = FieldValue;
                if (!String.IsNullOrEmpty(DecodedOutput))
                {
                    DecodedOutput = System.Net.WebUtility.HtmlDecode(DecodedOutput);
                }
                String Parameters = FieldName + "|" + DecodedOutput;
                if (!CallIntoHost(ref CommandString, ref Parameters))
                {
                    BrateVia.Helpers.LogHelper.HandleUnexpectedError(CommandString + ": " + Parameters, "FieldChangeIgnored", false);
                }

                return "";
            }
            catch (Exception)
            {
                throw;
            }
            finally
            { }
        }

        internal string FieldBrowse(string FieldName, string FieldValue)
        {
            try
            {
                String CommandString = "fieldBrowse";
                string DecodedOutput = FieldValue;
                if (!String.IsNullOrEmpty(DecodedOutput))
                {
                    DecodedOutput = System.Net.WebUtility.HtmlDecode(DecodedOutput);
                }
                String Parameters = FieldName + "|" + DecodedOutput;
                if (!CallIntoHost(ref CommandString, ref Parameters))
                {
                    BrateVia.Helpers.LogHelper.HandleUnexpectedError(CommandString + ": " + Parameters, "FieldBrowseIgnored", false);
                }
                return "";
            }
            catch (Exception)
            {
                throw;
            }
            finally
            { }
        }

        /// <summary>
        /// Makes two host calls. First "preTileClicked|" plus TileTypeDetail with empty parameters,
        /// then "tileClicked|" plus TileTypeDetail with the path of a temp file holding the
        /// "COMQTL" query result. The tile name travels inside the command string after "|". The
        /// first message is sent even if the query later fails.
        /// </summary>
        internal string TileClicked(string KeyField, string TileParameters, string TileTypeDetail, string SYSPROKeyData)
        {
            try
            {
                String CommandString = "preTileClicked|" + TileTypeDetail;
                String Parameters = "";
                if (!CallIntoHost(ref CommandString, ref Parameters))
                {
                    BrateVia.Helpers.LogHelper.HandleUnexpectedError(CommandString, "PreTileClickedIgnored", false);
                }

                CommandString = "tileClicked|" + TileTypeDetail;
                SerializationHelper HelperMethod = new SerializationHelper();

                SYSPROCommunication SYSPROComms = new SYSPROCommunication();
                StringBuilder XmlQueryOut = new StringBuilder();
                string SYSPROKeyXml = "";

                // A literal "\"\"" (an empty JSON string) counts as no data, just like an empty
                // value. Otherwise the key JSON becomes an XML element named SYSPROKeyData.
                if (!string.IsNullOrEmpty(SYSPROKeyData) && SYSPROKeyData != "\"\"")
                {
                    SYSPROKeyXml = HelperMethod.ConvertJSONToXml(SYSPROKeyData, "SYSPROKeyData");
                }

                string QueryParametersXmlNodes = "";

                if (!string.IsNullOrEmpty(TileParameters) && TileParameters != "\"\"")
                {
                    var JsonOut = HelperMethod.Deserialize<Dictionary<string, string>>(TileParameters);
                    XDocument XMLOut = HelperMethod.ConvertJSONToXElement(TileParameters, "Parameters");
                    // Each child of the converted Parameters element is copied into the Tile
                    // element as XML text.
                    foreach (XElement ParameterNode in XMLOut.Element("Parameters").Elements())
                    {
                        QueryParametersXmlNodes += ParameterNode.ToString();
                    }
                }
                // The resulting query has this shape: Query, then Options with QueryType D, then
                // the optional key XML, then Tiles/Tile containing the escaped Name followed by
                // the parameter nodes.
                XmlQueryOut.Append("<Query>");
                XmlQueryOut.Append("<Options>");
                XmlQueryOut.Append("<QueryType>D</QueryType>");
                XmlQueryOut.Append("</Options>");
                XmlQueryOut.Append(SYSPROKeyXml);
                XmlQueryOut.Append("<Tiles>");
                XmlQueryOut.Append("<Tile>");
                XmlQueryOut.Append("<Name>" + System.Security.SecurityElement.Escape(TileTypeDetail) + "</Name>");
                XmlQueryOut.Append(QueryParametersXmlNodes);
                XmlQueryOut.Append("</Tile>");
                XmlQueryOut.Append("</Tiles>");
                XmlQueryOut.Append("</Query>");
                string XmlResults = SYSPROComms.CallBusinessObjectQuery("COMQTL", XmlQueryOut.ToString());

                // GetTempFileName creates an empty file, which is then overwritten with the
                // results. The file is not deleted here; the host reads it using the path it
                // receives.
                var FilePath = System.IO.Path.GetTempFileName();
                System.IO.File.WriteAllText(FilePath, XmlResults);
                if (!CallIntoHost(ref CommandString, ref FilePath))
                {
                    BrateVia.Helpers.LogHelper.HandleUnexpectedError(CommandString, "TileClickedIgnored", false);
                }

                return "";

            }
            catch (Exception)
            {
                throw;
            }
            finally
            { }
        }

        internal String InternalKeyUp(string FieldName, string InputLocation, string KeyValue)
        {
            try
            {
                String CommandString = "keyUp";
                // Sends "keyUp" with "FieldName|InputLocation|KeyValue". Values are not decoded.
                String Parameters = FieldName + "|" + InputLocation + "|" + KeyValue;
                if (!CallIntoHost(ref CommandString, ref Parameters))
                {
                    BrateVia.Helpers.LogHelper.HandleUnexpectedError(CommandString + ": " + Parameters, "InternalKeyUpIgnored", false);
                }
                return "";
            }
            catch (Exception)
            {
                throw;
            }
            finally
            { }
        }

        internal String InternalKeyDown(string FieldName, string KeyCode, string FieldValue)
        {
            try
            {
                String CommandString = "keyDown";
                // Sends "keyDown" with "FieldName|KeyCode|FieldValue". Values are not decoded.
                String Parameters = FieldName + "|" + KeyCode + "|" + FieldValue;
                if (!CallIntoHost(ref CommandString, ref Parameters))
                {
                    BrateVia.Helpers.LogHelper.HandleUnexpectedError(CommandString + ": " + Parameters, "InternalKeyDownIgnored", false);
                }
                return "";
            }
            catch (Exception)
            {
                throw;
            }
            finally
            { }
        }

        internal String InternalFocus(string FieldName, string OtherValue)
        {
            try
            {
                String CommandString = "focus";
                // Only the field name is sent; OtherValue is not used.
                String Parameters = FieldName;
                if (!CallIntoHost(ref CommandString, ref Parameters))
                {
                    BrateVia.Helpers.LogHelper.HandleUnexpectedError(CommandString + ": " + Parameters, "InternalFocusIgnored", false);
                }
                return "";
            }
            catch (Exception)
            {
                throw;
            }
            finally
            { }
        }

        internal String InternalToolbarEvent(string FieldName, string KeyCode)
        {
            try
            {
                String CommandString = "toolbarEvent";
                String Parameters = FieldName + "|" + KeyCode;
                if (!CallIntoHost(ref CommandString, ref Parameters))
                {
                    BrateVia.Helpers.LogHelper.HandleUnexpectedError(CommandString + ": " + Parameters, "InternalToolbarEventIgnored", false);
                }
                return "";
            }
            catch (Exception)
            {
                throw;
            }
            finally
            { }
        }

        /// <summary>
        /// Called when a popup button is pressed. The answer is stored before the event is set, so
        /// the thread woken in ShowPopupDialog sees it. If the answer arrives before
        /// ShowPopupDialog starts waiting, the non-null model lets it skip the wait. A deserialize
        /// failure is rethrown and the event is not set.
        /// </summary>
        internal String PopupDialogButtonClicked(string PopupData)
        {
            try
            {
                SerializationHelper HelperMethod = new SerializationHelper();
                PopupModelClicked = HelperMethod.Deserialize<BrateVia.Models.Other.PopupDialogOutputModel>(PopupData);

                if (threadHolder != null)
                    threadHolder.Set();
                return "";
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
            }
        }

        internal String ContextMenuItemClicked(string Action)
        {
            try
            {
                String CommandString = "contextMenuItemClicked";
                String Parameters = Action;
                if (!CallIntoHost(ref CommandString, ref Parameters))
                {
                    BrateVia.Helpers.LogHelper.HandleUnexpectedError(CommandString + ": " + Parameters, "ContextMenuItemClicked", false);
                }
                return "";
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Runs FunctionToCall on the browser's UI thread. Invoke blocks until it has finished, so
        /// its result can be returned. Returns null when there is no browser control.
        /// </summary>
        string CallThreadSafeInBrowserFunction(Func<String, String> FunctionToCall, string CommandName)
        {
            if (this.wbRehostedMain != null)
            {
                if (!wbRehostedMain.InvokeRequired)
                {
                    return FunctionToCall(CommandName);

                }
                return (string)this.wbRehostedMain.Invoke(new Func<String>(() =>
                {
                    return FunctionToCall(CommandName);
                }));
            }

            return null;
        }

        internal string InternalClipboardCommandThreadSafe(string CommandName)
        {
            return CallThreadSafeInBrowserFunction(InternalClipboardCommand, CommandName);
        }

        /// <summary>
        /// Maps the lowercase command names stored in the menu items' Tag to document ExecCommand
        /// calls. An unknown name, or no loaded document, does nothing and still returns "".
        /// </summary>
        private String InternalClipboardCommand(string CommandName)
        {
            try
            {
                if (wbRehostedMain.Document != null)
                {
                    switch (CommandName)
                    {
                        case "copy":
                            wbRehostedMain.Document.ExecCommand("Copy", false, null);
                            break;
                        case "cut":
                            wbRehostedMain.Document.ExecCommand("Cut", false, null);
                            break;
                        case "paste":
                            wbRehostedMain.Document.ExecCommand("Paste", false, null);
                            break;
                        case "undo":
                            wbRehostedMain.Document.ExecCommand("Undo", false, null);
                            break;
                        case "redo":
                            wbRehostedMain.Document.ExecCommand("Redo", false, null);
                            break;
                    }
                }
                return "";
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
            }
        }

        private bool IsCommandEnabled(String wCmd)
        {
            // Asks the document through the mshtml IHTMLDocument2 interface whether the command
            // can run. If the DOM document is not that interface, the result is false.
            var htmlDocument = wbRehostedMain.Document.DomDocument as IHTMLDocument2;
            return htmlDocument != null && htmlDocument.queryCommandEnabled(wCmd);
        }

        /// <summary>
        /// Called each time the context menu opens, so each item's enabled state matches the
        /// current selection and clipboard.
        /// </summary>
        private void UpdateButtons()
        {
            copyToolStripMenuItem.Enabled = IsCommandEnabled("Copy");
            cutToolStripMenuItem.Enabled = IsCommandEnabled("Cut");
            pasteToolStripMenuItem.Enabled = IsCommandEnabled("Paste");
            redoToolStripMenuItem.Enabled = IsCommandEnabled("Redo");
            undoToolStripMenuItem.Enabled = IsCommandEnabled("Undo");
        }

        public void LoadUrl(string UrlToLoad)
        {
            wbRehostedMain.Navigate(UrlToLoad);
        }

        /// <summary>
        /// Sets static fields on HtmlGenerationHelpers, so the folder applies to every instance,
        /// not only this one.
        /// </summary>
        public void SetFolderPathForViews(string FolderPath)
        {
            BrateVia.Helpers.HtmlGenerationHelpers.LoadFromFolder = true;
            BrateVia.Helpers.HtmlGenerationHelpers.LoadFromFolderPath = FolderPath;
        }

        #region Helper Methods

        /// <summary>
        /// Checks the widget itself first. Only a LayoutWidget is searched further, through its
        /// rows, columns and child widgets. Any other widget whose id does not match gives null.
        /// </summary>
        Widget GetChildWidget(string ModelId, Widget ParentWidget)
        {
            if (ParentWidget.Id.ToString() == ModelId)
            {
                return ParentWidget;
            }

            if (ParentWidget is LayoutWidget)
            {
                foreach (var CurrentRow in ((LayoutWidget)ParentWidget).Rows)
                {
                    foreach (var CurrentColumn in CurrentRow.Columns)
                    {
                        foreach (var CurrentWidgetItem in CurrentColumn.Widgets)
                        {
                            Widget MatchedWidget = GetChildWidget(ModelId, CurrentWidgetItem);
                            if (MatchedWidget != null)
                            {
                                return MatchedWidget;
                            }
                        }
                    }
                }
            }
            else
            {
                return null;
            }

            return null;

        }
        #endregion Helper Methods

        /// <summary>
        /// All five menu items share this handler. The Tag set in InitializeComponent ("copy",
        /// "cut", "paste", "undo" or "redo") chooses the command.
        /// </summary>
        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.InternalClipboardCommandThreadSafe((String)((ToolStripMenuItem)sender).Tag);
        }

        private void cmsClipboardOptions_Opening(object sender, CancelEventArgs e)
        {
            UpdateButtons();
        }
       

        /// <summary>
        /// Scripting and mouse handlers are detached only when a document is loaded. The instance
        /// is removed from CachedBrowser so that silent-mode callbacks no longer target it, and the
        /// resolver added in the constructor is removed. All of this happens before base.Dispose,
        /// while the browser is still usable.
        /// </summary>
        protected override void Dispose(bool disposing)
        {


            if (wbRehostedMain.Document != null)
            {
                wbRehostedMain.ObjectForScripting = null;
                wbRehostedMain.Document.MouseDown -= Document_MouseDown;
                wbRehostedMain.Document.MouseMove -= Document_MouseMove;
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            CachedBrowser.Remove(this);
            AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// ScrollBarsEnabled is false in the designer settings, but the constructor turns it on
        /// outside silent mode.
        /// </summary>
        private System.Windows.Forms.WebBrowser wbRehostedMain;
        private System.Windows.Forms.ContextMenuStrip cmsClipboardOptions;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem redoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem undoToolStripMenuItem;

        /// <summary>
        /// Designer-generated setup. Each menu item's Tag holds the command name for
        /// InternalClipboardCommand, and every item's Click event is wired to
        /// copyToolStripMenuItem_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UXBrowserRehosted));
            this.wbRehostedMain = new System.Windows.Forms.WebBrowser();
            this.cmsClipboardOptions = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.undoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.redoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsClipboardOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // wbRehostedMain
            // 
            this.wbRehostedMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wbRehostedMain.Location = new System.Drawing.Point(0, 0);
            this.wbRehostedMain.MinimumSize = new System.Drawing.Size(20, 20);
            this.wbRehostedMain.Name = "wbRehostedMain";
            this.wbRehostedMain.ScrollBarsEnabled = false;
            this.wbRehostedMain.Size = new System.Drawing.Size(721, 498);
            this.wbRehostedMain.TabIndex = 0;
            // 
            // cmsClipboardOptions
            // 
            this.cmsClipboardOptions.BackColor = System.Drawing.SystemColors.Menu;
            this.cmsClipboardOptions.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.cmsClipboardOptions.DropShadowEnabled = false;
            this.cmsClipboardOptions.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmsClipboardOptions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItem,
            this.cutToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.undoToolStripMenuItem,
            this.redoToolStripMenuItem});
            this.cmsClipboardOptions.Name = "cmsClipboardOptions";
            this.cmsClipboardOptions.Size = new System.Drawing.Size(174, 156);
            this.cmsClipboardOptions.Text = "Copy";
            this.cmsClipboardOptions.Opening += new System.ComponentModel.CancelEventHandler(this.cmsClipboardOptions_Opening);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("copyToolStripMenuItem.Image")));
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+C";
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(173, 26);
            this.copyToolStripMenuItem.Tag = "copy";
            this.copyToolStripMenuItem.Text = "Copy";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // cutToolStripMenuItem
            // 
            this.cutToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("cutToolStripMenuItem.Image")));
            this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            this.cutToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+X";
            this.cutToolStripMenuItem.Size = new System.Drawing.Size(173, 26);
            this.cutToolStripMenuItem.Tag = "cut";
            this.cutToolStripMenuItem.Text = "Cut";
            this.cutToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("pasteToolStripMenuItem.Image")));
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+V";
            this.pasteToolStripMenuItem.Size = new System.Drawing.Size(173, 26);
            this.pasteToolStripMenuItem.Tag = "paste";
            this.pasteToolStripMenuItem.Text = "Paste";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // undoToolStripMenuItem
            // 
            this.undoToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("undoToolStripMenuItem.Image")));
            this.undoToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.White;
            this.undoToolStripMenuItem.Name = "undoToolStripMenuItem";
            this.undoToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+Z";
            this.undoToolStripMenuItem.Size = new System.Drawing.Size(173, 26);
            this.undoToolStripMenuItem.Tag = "undo";
            this.undoToolStripMenuItem.Text = "Undo";
            this.undoToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // redoToolStripMenuItem
            // 
            this.redoToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("redoToolStripMenuItem.Image")));
            this.redoToolStripMenuItem.Name = "redoToolStripMenuItem";
            this.redoToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+Y";
            this.redoToolStripMenuItem.Size = new System.Drawing.Size(173, 26);
            this.redoToolStripMenuItem.Tag = "redo";
            this.redoToolStripMenuItem.Text = "Redo";
            this.redoToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // UXBrowserRehosted
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.wbRehostedMain);
            this.Name = "UXBrowserRehosted";
            this.Size = new System.Drawing.Size(721, 498);
            this.Load += new System.EventHandler(this.UXBrowserRehosted_Load);
            this.cmsClipboardOptions.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
