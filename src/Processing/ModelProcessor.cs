/*
 * Dispatches operations sent from script, by name, to HTML rendering helpers, the injected interop
 * processor, back-end query clients, file dialogs and a file downloader, and returns each result
 * as a JSON string. callFromScriptHandler first copies the callback index and method into its ref
 * parameters so the caller can route the reply. Unknown operations and caught exceptions switch
 * the method to the generic interop receiver and return an ErrorMessage object. Each branch reads
 * its arguments from the generic InputDataModel fields, whose meaning changes per operation. The
 * only state kept between calls is the injected HtmlInterop.
 */
using Newtonsoft.Json;
using BrateVia.Interfaces;
using BrateVia.Models;
using BrateVia.Models.Interop;
using BrateVia.Models.Other;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;

namespace BrateVia.Processing
{
    public class ModelProcessor
    {
        /// <summary>
        /// Supplied by the constructor. It is used by the event, log, model, card, field, service
        /// and file dialog branches.
        /// </summary>
        private IUXHtmlProcessor HtmlInterop;
        /// <summary>
        /// Lower-case extensions that openFile accepts. The name's extension is lower-cased before
        /// the check, so "Scan.PDF" passes, while "notes.txt" or a name with no extension
        /// (extension "") is rejected.
        /// </summary>
        private static readonly string[] OpenFileTypes = { ".bmp", ".jpg", ".gif", ".jpeg", ".png", ".pdf", ".docx", ".doc", ".xlsx", ".xls" };

        public ModelProcessor(IUXHtmlProcessor HtmlInterop)
        {
            this.HtmlInterop = HtmlInterop;
        }

        /// <summary>
        /// Returns the JSON reply, and sets CallbackIndex and CallbackMethod for the caller to
        /// route it. Operation names are compared exactly and case-sensitively against
        /// inputData.Operation.
        /// </summary>
        public string callFromScriptHandler(InputDataModel inputData, ref string CallbackIndex, ref string CallbackMethod)
        {
            // Created per call. Its Deserialize<Widget> picks the concrete widget class named by
            // the JSON TypeName property.
            Serialization.SerializationHelper sh = new Serialization.SerializationHelper();
            try
            {
                Console.WriteLine("callFromScriptHandler - 0");

                // Set before any branch runs. The unknown-operation branch changes only the
                // method, so it relies on the index copied here.
                CallbackIndex = inputData.CallbackIndex;
                CallbackMethod = inputData.CallbackMethod;

                // Names are matched literally, so the script must send exactly this spelling.
                if (inputData.Operation == "eventTrigged")
                {
                    HtmlInterop.HandleEventTriggered(inputData);
                    CallbackIndex = inputData.CallbackIndex;
                    // A fixed JSON literal whose Success value is the string "true", not a
                    // boolean.
                    return "{ \"Success\": \"true\"  }";
                }
                else if (inputData.Operation == "logMessage")
                {
                    // AdditionalField1 carries the text to log.
                    HtmlInterop.LogMessage(inputData.AdditionalField1);


                    return "{ \"Success\": \"true\"  }";
                }
                else if (inputData.Operation == "getModel")
                {
                    // KeyField selects the model. The result is serialized as-is, so a null model
                    // is returned as the JSON text null.
                    var result = HtmlInterop.GetModel(inputData.KeyField);
                    CallbackIndex = inputData.CallbackIndex;

                    return sh.Serialize(result);
                }
                else if (inputData.Operation == "performPredictiveSearch")
                {
                    // A new client per request. KeyField and KeyFieldValue are passed through
                    // unchanged, and the returned list is serialized to JSON.
                    var sysClient = new Interop.SYSPROCommunication();
                    var resultList = sysClient.PerformPredictiveSearch(inputData.KeyField, inputData.KeyFieldValue);
                    CallbackIndex = inputData.CallbackIndex;
                    return sh.Serialize(resultList);
                }
                else if (inputData.Operation == "getHtmlFromModel")
                {
                    // This indicates rendering the HTML for either a Row, Widget or Toolbar.
                    string elementType = inputData.KeyField;
                    // JSON of the model to render. elementType decides which model type it is
                    // deserialized into.
                    string modelIn = inputData.FinalParameter;
                    // Used only on widgets and off-canvas layouts: whether the HTML is a preview.
                    string isPreview = inputData.KeyFieldValue;
                    // A widget's sub type, or a row's parent layout widget.
                    string subTypeOrParentWidget = inputData.AdditionalField1;
                    // These three are read only by the Widget branch. Each arrives as a JSON
                    // string literal and is unwrapped before parsing.
                    string parentDisplayStyle = inputData.AdditionalField2;
                    string borderStyle = inputData.AdditionalField3;
                    string columnIndex = inputData.AdditionalField4;
                    // Stays false when isPreview is empty. Only the Widget and OffCanvas cases
                    // read it.
                    bool isPreviewParsed = false;
                    // Stays empty when elementType matches no case, so the reply is the JSON
                    // string "".
                    string htmlOut = string.Empty;

                    switch (elementType)
                    {
                        case "MainLayout":
                            htmlOut = Helpers.HtmlGenerationHelpers.RenderQueryLayout(sh.Deserialize<MainLayout>(modelIn));
                            break;
                        case "Row":
                            var rowIn = sh.Deserialize<Row>(modelIn);
                            // Remains null when no parent widget JSON is sent, and RenderRow
                            // receives it that way.
                            LayoutWidget parentWidget = null;
                            if (!string.IsNullOrEmpty(subTypeOrParentWidget))
                            {
                                parentWidget = sh.Deserialize<LayoutWidget>(subTypeOrParentWidget);
                            }
                            htmlOut = Helpers.HtmlGenerationHelpers.RenderRow(rowIn, parentWidget, true);
                            break;
                        case "Widget":
                            // If the class named by TypeName cannot be built, the helper falls
                            // back to a plain Widget.
                            var widget = sh.Deserialize<Widget>(modelIn);
                            // Defaults used when the matching argument is empty: Inline display,
                            // no border and column 1.
                            Enums.DisplayStyles displayStyles = Enums.DisplayStyles.Inline;
                            Enums.Borders borders = Enums.Borders.None;
                            int columnIndexParsed = 1;
                            if (!string.IsNullOrEmpty(subTypeOrParentWidget))
                            {
                                // Arguments are JSON-encoded strings, so "\"X\"" becomes X before
                                // use.
                                subTypeOrParentWidget = sh.Deserialize<string>(subTypeOrParentWidget);
                            }
                            if (!string.IsNullOrEmpty(parentDisplayStyle))
                            {
                                parentDisplayStyle = sh.Deserialize<string>(parentDisplayStyle);
                                // The generic TryParse overload used here is case-sensitive, and
                                // its bool result is not checked.
                                Enum.TryParse<Enums.DisplayStyles>(parentDisplayStyle, out displayStyles);
                            }
                            if (!string.IsNullOrEmpty(borderStyle))
                            {
                                borderStyle = sh.Deserialize<string>(borderStyle);
                                Enum.TryParse<Enums.Borders>(borderStyle, out borders);
                            }
                            if (!string.IsNullOrEmpty(columnIndex))
                            {
                                columnIndex = sh.Deserialize<string>(columnIndex);
                                // For example, "\"3\"" is unwrapped to "3" and parsed to 3.
                                int.TryParse(columnIndex, out columnIndexParsed);
                            }
                            if (!string.IsNullOrEmpty(isPreview))
                            {
                                // isPreview is JSON boolean text such as true or false.
                                isPreviewParsed = sh.Deserialize<bool>(isPreview);
                            }

                            htmlOut = Helpers.HtmlGenerationHelpers.RenderWidget(widget, subTypeOrParentWidget, displayStyles, borders, true, columnIndexParsed, "", isPreviewParsed);
                            break;
                        case "ToolbarWidget":
                            htmlOut = Helpers.HtmlGenerationHelpers.RenderToolbarWidget(sh.Deserialize<ToolbarWidget>(modelIn), null, true);
                            break;
                        case "ToolbarDropdown":
                            htmlOut = Helpers.HtmlGenerationHelpers.RenderToolbarDropdown(sh.Deserialize<ToolbarDropdown>(modelIn), true);
                            break;
                        case "Toolbar":
                            htmlOut = Helpers.HtmlGenerationHelpers.RenderToolbar(sh.Deserialize<Toolbar>(modelIn), true, false);
                            break;
                        case "Column":
                            htmlOut = Helpers.HtmlGenerationHelpers.RenderColumn(sh.Deserialize<Column>(modelIn), true);
                            break;
                        case "OffCanvas":
                            // Same preview parsing as in the Widget case.
                            if (!string.IsNullOrEmpty(isPreview))
                            {
                                isPreviewParsed = sh.Deserialize<bool>(isPreview);
                            }
                            // This is a special case because we need the OffCAnvas to initalize our Ux 
                            // to completely recreate the whole thing.
                            htmlOut = Helpers.HtmlGenerationHelpers.RenderOffCanvas(sh.Deserialize<MainLayout>(modelIn), true, isPreviewParsed);
                            break;
                        case "CardLayout":
                            // Fully qualified because CardLayout is in the Models.CardDesign
                            // namespace.
                            htmlOut = Helpers.HtmlGenerationHelpers.RenderCardLayout(sh.Deserialize<Models.CardDesign.CardLayout>(modelIn), true);
                            break;
                    }


                    CallbackIndex = inputData.CallbackIndex;
                    return sh.Serialize(htmlOut);
                }
                else if (inputData.Operation == "queryForCard")
                {
                    Console.WriteLine("queryForCard - 0");
                    // Created early but used only after the card XML has its placeholders filled.
                    var sysClient = new Interop.SYSPROCommunication();

                    // The sample file name is built from FinalParameter; for example, "Orders"
                    // reads "UX_CARD_Orders.xml".
                    var cardContent = HtmlInterop.RetrieveSamplesFile(Helpers.SharedHelpers.SYSPROInstance, "UX_CARD_" + inputData.FinalParameter + ".xml");

                    // One XML file will contain all of the card's metadata required for QueryBusinessObject.
                    // Split off the file into Card Metadata and the XML to be send to B.O.
                    var startIndex = "<!--";
                    var stopIndex = "-->";
                    // Worked example for content "<!--ab--><Q/>": iStart is 0+4=4 and iEnd is 6,
                    // so metadata is Substring(4,2)="ab". Remove(0, 6-0+3=9) then strips
                    // "<!--ab-->", leaving "<Q/>". Only the first comment is split off.
                    var iStart = cardContent.IndexOf(startIndex) + startIndex.Length;
                    var iEnd = cardContent.IndexOf(stopIndex);
                    var metadata = cardContent.Substring(iStart, iEnd - iStart);
                    cardContent = cardContent.Remove(iStart - startIndex.Length, (iEnd - (iStart-startIndex.Length) + stopIndex.Length));
                    Console.WriteLine("queryForCard - 1");


                    // The values received will be object Tuples, which will always be strings that have been encapsulated by quotes("").
                    // Remove quotes to convert the object to a string. If the value is empty insert a single space.
                    if (!string.IsNullOrEmpty(inputData.KeyFieldValue))
                    {
                        // Each value arrives JSON-quoted, so "\"1000\"" becomes "1000" before
                        // substitution.
                        inputData.KeyFieldValue = sh.Deserialize<string>(inputData.KeyFieldValue);
                    }
                    if (!string.IsNullOrEmpty(inputData.AdditionalField1))
                    {
                        inputData.AdditionalField1 = sh.Deserialize<string>(inputData.AdditionalField1);
                    }
                    if (!string.IsNullOrEmpty(inputData.AdditionalField2))
                    {
                        inputData.AdditionalField2 = sh.Deserialize<string>(inputData.AdditionalField2);
                        
                    }
                    Console.WriteLine("queryForCard - 2");
                    if (!string.IsNullOrEmpty(inputData.AdditionalField3))
                    {
                        inputData.AdditionalField3 = sh.Deserialize<string>(inputData.AdditionalField3);
                    }

                    
                    // Values are XML-escaped so characters such as < or & typed by the user stay
                    // text inside the query XML. Every occurrence of each placeholder is replaced.
                    cardContent = cardContent.Replace("{keyfieldvalue}", System.Security.SecurityElement.Escape(inputData.KeyFieldValue));
                    cardContent = cardContent.Replace("{additionalvalue1}", System.Security.SecurityElement.Escape(inputData.AdditionalField1));
                    cardContent = cardContent.Replace("{additionalvalue2}", System.Security.SecurityElement.Escape(inputData.AdditionalField2));
                    cardContent = cardContent.Replace("{additionalvalue3}", System.Security.SecurityElement.Escape(inputData.AdditionalField3));
                    Console.WriteLine("queryForCard - 3");
                    // The text taken from the leading comment must be JSON matching
                    // CardMetadataModel.
                    var metadataParsed = sh.Deserialize<CardMetadataModel>(metadata);
                    Console.WriteLine("queryForCard - 4");
                    string responseString = string.Empty;
                    // When GetMultipleBOS lists more than one business object, the list overload
                    // is used. With one or none, the single BusinessObject property is queried.
                    if (metadataParsed.GetMultipleBOS().Count > 1)
                    {
                        responseString = sysClient.CallBusinessObjectQueryJSON(metadataParsed.GetMultipleBOS(), cardContent);
                    }
                    else
                    {
                        responseString = sysClient.CallBusinessObjectQueryJSON(metadataParsed.BusinessObject, cardContent);

                    }
                    Console.WriteLine("queryForCard - 5");

                    CallbackIndex = inputData.CallbackIndex;
                    Console.WriteLine("queryForCard - 99");
                    // Returned unchanged, not wrapped with Serialize like the branches that build
                    // objects.
                    return responseString;
                }
                else if (inputData.Operation == "getAvailableFields")
                {
                    // Field metadata as XML. Both conversions below pass true for adding cards, so
                    // the cards list is inserted when that feature is enabled and a CardsAvailable
                    // node exists.
                    var XmlIn = HtmlInterop.GetVisualDesignerFields();

                    string sResponse = "";
                    // Only the exact string "true" selects the flat conversion. Any other value
                    // groups the fields by Category under EntryFields and DisplayFields nodes.
                    if (inputData.KeyField == "true")
                    {
                        sResponse = sh.ConvertXmlToJSON(XmlIn, false, false, true);
                    }
                    else
                    {
                        sResponse = sh.ConvertXmlToJSONAndCategorize(XmlIn);
                    }

                    CallbackIndex = inputData.CallbackIndex;

                    // Already JSON text from the conversion, so it is not serialized again.
                    return sResponse;
                }
                else if (inputData.Operation == "queryForTiles")
                {
                    // This branch logs through LogHelper rather than the console.
                    Helpers.LogHelper.LogMessage("queryForTiles - 0");
                    var sysClient = new Interop.SYSPROCommunication();
                    // Application holds a JSON array of object names, for example ["A","B"].
                    var objectNameArray = sh.Deserialize<List<string>>(inputData.Application);
                    var metadataFieldName = inputData.KeyField;

                    // Stays empty when no key values are sent.
                    string sKeyXml = string.Empty;

                    Dictionary<string, string> rawFilterValues = new Dictionary<string, string>();
                    Dictionary<string, string> filterValues = new Dictionary<string, string>();

                    Dictionary<string, string> metadataValues = new Dictionary<string, string>();


                    // Get the raw dictionary of Key Fields from the model
                    if (!string.IsNullOrEmpty(inputData.KeyFieldValue) && inputData.KeyFieldValue != "\"\"")
                    {
                        // For example, {"K":"1"} becomes <SYSPROKeyData><K>1</K></SYSPROKeyData>.
                        sKeyXml = sh.ConvertJSONToXml(inputData.KeyFieldValue, "SYSPROKeyData");
                    }

                    // Get the raw dictionary or filters to complete the query for the tiles.
                    if (!string.IsNullOrEmpty(inputData.FinalParameter) && inputData.FinalParameter != "\"\"")
                    {
                        
                        Helpers.LogHelper.LogMessage("inputData.FinalParameter: " + inputData.FinalParameter);
                        Helpers.LogHelper.LogMessage("inputData.AdditionalField1: " + inputData.AdditionalField1);
                        // FinalParameter is a JSON object whose values are themselves JSON
                        // strings, one per filter key.
                        rawFilterValues = sh.Deserialize<Dictionary<string, string>>(inputData.FinalParameter);
                                          
                        // Read only when filters are present; otherwise an empty metadata
                        // dictionary is passed on. When present, it must be a JSON object of
                        // strings.
                        metadataValues = sh.Deserialize<Dictionary<string, string>>(inputData.AdditionalField1);
                        // For each of the properties in the filters, XmlDoc will be the base node and the row key field will be the specific node.
                        foreach (KeyValuePair<string, string> kvp in rawFilterValues)
                        {
                            // Empty filter values are skipped, so their keys are absent from
                            // filterValues.
                            if (!string.IsNullOrEmpty(kvp.Value))
                            {

                                // The value is wrapped in a Parameters root, then only the
                                // children are concatenated. For example, {"A":"1","B":"2"} yields
                                // "<A>1</A><B>2</B>".
                                XDocument xi = sh.ConvertJSONToXElement(kvp.Value, "Parameters");
                                string filters = "";
                                foreach (XElement element in xi.Element("Parameters").Elements())
                                {
                                    filters += element.ToString();
                                }
                                filterValues.Add(kvp.Key, filters);
                            }
                        }
                    }

                    // For each of the business objects contained in the DataModel, call the query the B.O.
                    string returnedRows = sysClient.QueryForTiles(objectNameArray, sKeyXml, metadataFieldName, filterValues, metadataValues);

                    CallbackIndex = inputData.CallbackIndex;
                    // Returned as produced by QueryForTiles, without further serialization.
                    return returnedRows;
                }
                else if (inputData.Operation == "getIconsAvailable")
                {
                    // Splits the embedded resource into lines on the current platform's newline
                    // and drops blank lines.
                    string[] Icons = Properties.Resources.IconsAvailable.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                    List<IconModel> icons = new List<IconModel>();
                    foreach (string sIcon in Icons)
                    {
                        // The name is the text before the first space; for example, "arrow_back 1"
                        // gives Name "arrow_back" and Description "arrow back". A line with no
                        // space throws, and the catch returns that as an ErrorMessage.
                        var sName = sIcon.Substring(0, sIcon.IndexOf(" "));
                        icons.Add(new IconModel { Name = sName, Description = sName.Replace("_", " ")});
                    }
                    CallbackIndex = inputData.CallbackIndex;

                    return sh.Serialize(icons);
                }
                else if (inputData.Operation == "callHarmonyService")
                {
                    // Stays empty when KeyField is neither "GET" nor "POST", giving the reply "".
                    string response = string.Empty;

                    // The communication object receives the interop processor and
                    // AdditionalField1.
                    var comm = new Interop.HarmonyCommunication(HtmlInterop, inputData.AdditionalField1);

                    if (inputData.KeyField == "GET")
                    {
                        // KeyFieldValue and FinalParameter are passed through. Wait blocks this
                        // call until the request ends, and a failure surfaces as an
                        // AggregateException whose inner message the catch returns.
                        var task1 = comm.CallServiceGet(inputData.KeyFieldValue, inputData.FinalParameter);
                        task1.Wait();
                        response = task1.Result;

                    }
                    else if (inputData.KeyField == "POST")
                    {
                        var task1 = comm.CallServicePost(inputData.KeyFieldValue, inputData.FinalParameter);
                        task1.Wait();
                        response = task1.Result;
                    }
                    CallbackIndex = inputData.CallbackIndex;

                    // The response text is serialized again, so the script receives it as a JSON
                    // string literal.
                    return sh.Serialize(response);
                }
                else if (inputData.Operation == "selectImage")
                {
                 
                    // Always opens the dialog with the image filter.
                    var fileResults = HtmlInterop.OpenFileDialog(Enums.FileDialogFilterType.Images);
                    CallbackIndex = inputData.CallbackIndex;
                    return sh.Serialize(fileResults);

                }
                else if (inputData.Operation == "selectFile")
                {
                    // Defaults to the image filter. Application must exactly name a
                    // FileDialogFilterType member, because Enum.Parse is case-sensitive here;
                    // otherwise it throws and the catch reports the error.
                    var fileType = Enums.FileDialogFilterType.Images;
                    if (!string.IsNullOrEmpty(inputData.Application))
                    {
                        fileType = (Enums.FileDialogFilterType)Enum.Parse(typeof(Enums.FileDialogFilterType), inputData.Application);
                    }

                    var fileResults = HtmlInterop.OpenFileDialog(fileType);
                    CallbackIndex = inputData.CallbackIndex;
                    return sh.Serialize(fileResults);
                }
                else if (inputData.Operation == "openFile")
                {

                    // Never assigned, so a successful open replies with the JSON string "".
                    string sReturn = string.Empty;
                    
                    string sFileUrl = "";
                    string sFileName = "";

                    // Check input data
                    if (!string.IsNullOrEmpty(inputData.Application))
                    {
                        sFileUrl = inputData.Application;
                    }
                    else
                    {
                        // Thrown messages reach the script through the catch block as
                        // ErrorMessage.
                        throw new Exception("The url given for open file cannot be blank.");
                    }

                    if (!string.IsNullOrEmpty(inputData.KeyField))
                    {
                        sFileName = inputData.KeyField;
                    }else
                    {
                        sFileName = Guid.NewGuid().ToString();
                    }

                    // Only the image and document types that the file dialogs offer are opened.
                    if (!OpenFileTypes.Contains(System.IO.Path.GetExtension(sFileName).ToLowerInvariant()))
                    {
                        throw new Exception("The file type given for open file is not allowed.");
                    }

                    // Create bytes array from the given URL
                    HttpClient hc = new HttpClient();
                    // The whole file is downloaded into memory, and Wait blocks until it arrives.
                    // A failed download surfaces as an AggregateException whose inner message is
                    // reported.
                    var task1 = hc.GetByteArrayAsync(sFileUrl);
                    task1.Wait();
                    var bytes = task1.Result;

                    // Save the file into the local drive (in the temp directory)
                    string sTempPath = System.IO.Path.GetTempPath();
                    // Normalized with a trailing separator so the prefix check below cannot match
                    // a sibling folder; for example, "C:\Temp" would otherwise also prefix
                    // "C:\TempOther\x.pdf".
                    string sTempFolder = System.IO.Path.GetFullPath(sTempPath);
                    if (!sTempFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    {
                        sTempFolder += System.IO.Path.DirectorySeparatorChar;
                    }
                    // GetFullPath resolves ".." segments, so a name like "..\x.pdf" points outside
                    // the temp folder and fails the check below.
                    sTempPath = System.IO.Path.GetFullPath(sTempPath + "WEBVIEW_" + sFileName);
                    // The comparison ignores case, matching how Windows paths compare.
                    if (!sTempPath.StartsWith(sTempFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception("The file name given for open file is not valid.");
                    }
                    // Overwrites any earlier file with the same name.
                    System.IO.File.WriteAllBytes(sTempPath, bytes);

                    // Create a process to call the file that now resides in the local drive.
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = sTempPath; // Set the full absolute path, so that our UXTools will work independently, regardless of the installation

                    // If the parent application is the Web then the Shell isn't used to actually launch the Exe. We need to tell this explicitly.
                    Process P2 = new Process();
                    // Shell execution opens the file with the application associated with its
                    // extension.
                    startInfo.UseShellExecute = true;
                    P2. StartInfo = startInfo;
                    // Start does not wait for the opened application, so the reply is sent at
                    // once.
                    P2.Start();
                    CallbackIndex = inputData.CallbackIndex;
                    return sh.Serialize(sReturn);

                }
                else
                {
                    // Only the method is changed here; the index was already copied from the
                    // input.
                    CallbackMethod = "sysproInterop.interopCallbackReceived";
                    return "{ \"ErrorMessage\": \"Command not recognized.\" }";
                }
            }
            catch (Exception e)
            {
                // Both outputs are reset so the error goes to the generic receiver with the
                // caller's index.
                CallbackMethod = "sysproInterop.interopCallbackReceived";
                CallbackIndex = inputData.CallbackIndex;
                string sMessage = e.Message;
                // Uses one level of inner exception, which unwraps the AggregateException thrown
                // by the Wait calls above.
                if(e.InnerException != null)
                {
                    sMessage = e.InnerException.Message;
                }
                // The message is serialized so quotes and backslashes in it still form valid JSON.
                return "{  \"ErrorMessage\":  " + sh.Serialize(sMessage) + " }";
            }
        }

    }




}
