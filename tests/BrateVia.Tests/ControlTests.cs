/*
 * These tests drive the control as the host and the page do, all through TestHost. They cover
 * start-up and view loading, whole pages written to temporary files, single elements and dialogs
 * rendered from JSON models, and page events and requests passed through the script handler.
 * Rendered HTML is checked by substring, which pins down attribute names and markup that page
 * script reads. Page events are checked by the strings recorded for each host callback in the list
 * given to TestHost.Create. SharedHelpers and HtmlGenerationHelpers are static, so the state one
 * test sets there is visible to the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrateVia.Helpers;
using BrateVia.Interop;
using BrateVia.Models;
using BrateVia.Models.Interop;
using BrateVia.Models.Other;
using BrateVia.Serialization;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrateVia.Tests
{
    /// <summary>
    /// The control's jobs as the host starts them, and the page requests and events that reach it.
    /// </summary>
    public class ControlTests
    {
        /// <summary>
        /// Output pages go to the system temp folder under fixed names. Reruns overwrite them, and
        /// nothing deletes them.
        /// </summary>
        static string Temp(string Name)
        {
            return Path.Combine(Path.GetTempPath(), Name);
        }

        [Fact]
        public void StartUpReadsTheHostsSettingsAndLoadsTheViews()
        {
            var Control = TestHost.Create();
            // The operator, collateral folder, service address and silent flag asserted below are
            // whatever the test host's settings supply. Changing those settings changes these
            // expectations.
            Control.InitializeTemplates("", "");
            Assert.True(HtmlGenerationHelpers.TemplatesLoaded);
            Assert.Equal("ADMIN", SharedHelpers.SYSPROOperator);
            Assert.Equal("examples/collateral/", SharedHelpers.CollateralFolderPath);
            Assert.Equal("net.tcp://localhost:20000/SYSPROWCFService/Soap", SharedHelpers.SYSPROWCFServiceAddress);
            Assert.False(SharedHelpers.SilentMode);
        }

        [Fact]
        public void OpenQueryLayoutFullWritesEveryWidgetOfTheLayout()
        {
            var Control = TestHost.Create();
            string Output = Temp("layout-test.html");
            // A complete page is written from the example layout JSON to the output path, then
            // read back and checked for a marker of each widget kind.
            Control.OpenQueryLayoutFull(TestHost.Example("layout.json"), Output);
            string Html = File.ReadAllText(Output);

            // Some fragments show how values are written. A bool is written as text ("True"). Tile
            // parameters are JSON HTML-encoded into an attribute, so quotes become &quot;.
            // "Loading..." is the tile value shown before the page fills it.
            foreach (string Expected in new[] {
                "<title>Customer order</title>", "function sysproInteropFunction", "data-dateformat=\"yyyy-MM-dd\"",
                "data-fieldpath=\"Toolbar.Customer\"", "data-predictive=\"True\"", "class=\"ux-dropdown-toggle\"", "data-fieldname=\"Toolbar.Refresh\"",
                "data-fieldname=\"FusionInternal.HelpTour\"", "data-fieldname=\"Toolbar.xxxxxxxx11002\"", "id=\"ux-helptour\"", "<p>Welcome:",
                "id=\"page-content\" class=\"ux-columns ux-3col\"", "data-typename=\"DataWidget\"", ">Order number</span>", "class=\"ux-smarttag\"",
                "data-entrytype=\"Numeric\"", "type=\"number\"", "required=\"required\"", "data-keyaction=\"Hyperlink\"",
                "data-buttonid=\"approve\"", "data-offcanvas=\"details\"", "class=\"ux-static sys-bg-success\"", "data-typename=\"Row\"",
                "data-fieldpath=\"SOPop.Lines\"", "class=\"ux-series\"", "data-gridfield=\"StockGrid\"", "data-cardtypedetail=\"CUSTOMER\"",
                "<strong>Customer</strong>", "data-tiletypename=\"ORDER_VALUE\"", "data-parameters=\"{&quot;Currency&quot;:&quot;USD&quot;}\"",
                "ORDER_VALUE: <span class=\"tile-value\">Loading...</span>", "data-bindfunction=\"BindActivity\"",
                "data-offcanvasid=\"details\"", "navbar-offcanvas-right", "data-fieldpath=\"SOPop.Approver\"" })
                Assert.Contains(Expected, Html);
            Assert.DoesNotContain("|-", Html);
        }

        [Fact]
        public void VisualBuilderRendersThreeColumnsAndServesTheDesignerPage()
        {
            var Control = TestHost.Create();
            string Output = Temp("designer-test.html");
            // With an empty layout path the designer shows a default layout of three columns. The
            // same three columns appear in the model the page fetches with getModel and an empty
            // KeyField.
            Control.OpenVisualBuilder("", Output);
            string Html = File.ReadAllText(Output);
            Assert.Contains("<body class=\"ux-designer\"", Html);
            Assert.Contains("id=\"ux-fieldlist\"", Html);
            Assert.Contains(">Available fields</strong>", Html);
            // Splitting on the marker gives one more piece than there are occurrences, so Length -
            // 1 counts the columns: 4 pieces means 3 columns.
            Assert.Equal(3, Html.Split(new[] { "data-typename=\"Column\"" }, StringSplitOptions.None).Length - 1);

            var Layout = JObject.Parse(TestHost.Request(Control, new InputDataModel { Operation = "getModel", KeyField = "" }));
            Assert.Equal(3, ((JArray)Layout["Columns"]).Count);

            Control.SetAvailableFieldsXml(TestHost.Example("fields.xml"), "");
            // With KeyField "true" the fields from fields.xml come back as one flat Fields.Field
            // list. With "false" they come back grouped, for example under EntryFields.
            var Flat = JObject.Parse(TestHost.Request(Control, new InputDataModel { Operation = "getAvailableFields", KeyField = "true" }));
            Assert.Equal("SOPop.OrderNo", (string)Flat["Fields"]["Field"][0]["FieldPath"]);
            var Categorised = JObject.Parse(TestHost.Request(Control, new InputDataModel { Operation = "getAvailableFields", KeyField = "false" }));
            Assert.NotNull(Categorised["Fields"]["EntryFields"]);
        }

        [Fact]
        public void GetHtmlFromModelRendersEachElementType()
        {
            var Control = TestHost.Create();
            Control.InitializeTemplates("", "");
            var Cases = new Dictionary<string, string[]>
            {
                { "MainLayout", new[] { "{ 'Title': 'T', 'Columns': [] }", "<title>T</title>" } },
                { "Row", new[] { "{ 'Columns': [ { 'Index': 0, 'Widgets': [] } ] }", "data-typename=\"Row\"" } },
                { "Widget", new[] { "{ 'TypeName': 'DataWidget', 'FieldPath': 'A.B', 'Caption': { 'Name': 'Cap', 'Visibility': true } }", "data-fieldpath=\"A.B\"", "ux-remove" } },
                { "ToolbarWidget", new[] { "{ 'FieldName': 'Toolbar.X', 'ToolbarWidgetType': 4 }", "data-fieldname=\"Toolbar.X\"" } },
                { "ToolbarDropdown", new[] { "{ 'Title': 'Menu', 'Widgets': [] }", ">Menu</button>" } },
                { "Toolbar", new[] { "{ 'Columns': [] }", "ux-toolbar" } },
                { "Column", new[] { "{ 'Index': 4, 'Widgets': [] }", "id=\"col-4\"" } },
                { "OffCanvas", new[] { "{ 'Title': 'Side', 'Columns': [] }", "Side<button" } },
                { "CardLayout", new[] { "{ 'Tabs': [ { 'Title': 'General', 'TabId': 't1', 'Sections': [ { 'SectionTitle': 'Address', 'IncludeHR': true } ] } ] }", ">General</li>", "<strong>Address</strong>", "<hr />" } }
            };
            foreach (var Case in Cases)
            {
                // KeyField names the element type and FinalParameter carries its model as JSON.
                // Each case's first string is that model, and the rest are fragments the HTML must
                // contain.
                var Input = new InputDataModel { Operation = "getHtmlFromModel", KeyField = Case.Key, FinalParameter = Case.Value[0], KeyFieldValue = "false" };
                if (Case.Key == "Widget")
                {
                    // A Widget takes four more arguments, each JSON-encoded, so an empty string is
                    // passed as "\"\"".
                    Input.AdditionalField1 = "\"\""; Input.AdditionalField2 = "\"Inline\""; Input.AdditionalField3 = "\"None\""; Input.AdditionalField4 = "\"1\"";
                }
                // The reply is a JSON string, so it is deserialized to get the HTML text itself.
                string Html = new SerializationHelper().Deserialize<string>(TestHost.Request(Control, Input));
                foreach (string Expected in Case.Value.Skip(1))
                    Assert.Contains(Expected, Html);
            }
        }

        [Fact]
        public void DialogsMenusAndModalWindowsAreRendered()
        {
            var Control = TestHost.Create();
            Control.InitializeTemplates("", "");
            // The two inputs mean different things per dialog kind. For showPopupDialog the dialog
            // JSON is the third argument. For showContextMenu the menu JSON is second and "10,20"
            // third gives LocationX 10 and LocationY 20. For showModalWindow the second is a
            // layout file path.
            var Popup = (PopupDialogModel)HtmlGenerationHelpers.GenerateModelWithHtml("showPopupDialog", "", File.ReadAllText(TestHost.Example("popup.json")));
            Assert.Equal("Approve order", Popup.Title);
            Assert.Equal("yes", Popup.Buttons[0].ButtonId);
            foreach (string Expected in new[] { "Approve order 000123?", "<p>The order is over the credit limit.</p>", "value=\"notify\" data-optionid=\"notify\" checked=\"checked\"",
                                                "type=\"checkbox\"", "data-buttonid=\"no\"", "Approval is logged.", "icon-warning" })
                Assert.Contains(Expected, Popup.HtmlContent);

            // From the same popup JSON, showTaskDialog puts JSON, not HTML, into HtmlContent,
            // including the icon colour.
            var Task = JObject.Parse(HtmlGenerationHelpers.GenerateModelWithHtml("showTaskDialog", "", File.ReadAllText(TestHost.Example("popup.json"))).HtmlContent);
            Assert.Equal("sys-fg-warning", (string)Task["IconColor"]);

            var Menu = (ContextMenuModel)HtmlGenerationHelpers.GenerateModelWithHtml("showContextMenu", File.ReadAllText(TestHost.Example("contextmenu.json")), "10,20");
            Assert.Equal(new[] { 10, 20 }, new[] { Menu.LocationX, Menu.LocationY });
            Assert.Contains("data-action=\"copyOrder\"", Menu.HtmlContent);
            // A <ul> must follow the print item, so print's sub-items are rendered as a nested
            // list after it.
            Assert.Contains("<ul>", Menu.HtmlContent.Substring(Menu.HtmlContent.IndexOf("data-action=\"print\"")));
            Assert.Contains("data-action=\"printInvoice\"", Menu.HtmlContent);

            var Modal = (ModalWindowModel)HtmlGenerationHelpers.GenerateModelWithHtml("showModalWindow", TestHost.Example("layout.json"), "");
            // A modal window renders the layout's page content into the div ModalDiv, as a
            // fragment without an <html> element.
            Assert.Equal("ModalDiv", Modal.DivId);
            Assert.Contains("id=\"page-content\"", Modal.HtmlContent);
            Assert.DoesNotContain("<html>", Modal.HtmlContent);
        }

        [Fact]
        public void PageEventsReachTheHostWithTheirCommandNames()
        {
            // The list collects one string per host callback, with the command and its data joined
            // by "|".
            var Callbacks = new List<string>();
            var Control = TestHost.Create(Callbacks);
            Control.InitializeTemplates("", "");
            var Events = new[]
            {
                new InputDataModel { AdditionalField1 = "fieldChange", Application = "SOPop.Quantity", KeyField = "5 &amp; 6" },
                new InputDataModel { AdditionalField1 = "fieldBrowse", Application = "SOPop.Quantity", KeyField = "5" },
                new InputDataModel { AdditionalField1 = "keyUp", Application = "SOPop.Quantity", KeyField = "1", KeyFieldValue = "53" },
                new InputDataModel { AdditionalField1 = "keyDown", Application = "SOPop.Quantity", KeyField = "53", KeyFieldValue = "5" },
                new InputDataModel { AdditionalField1 = "focus", Application = "SOPop.Quantity" },
                new InputDataModel { AdditionalField1 = "toolbarEvent", Application = "Toolbar.Customer", KeyField = "13" },
                new InputDataModel { AdditionalField1 = "hyperlinkClicked", KeyField = "Customer", KeyFieldValue = "0000001", FinalParameter = "SOPop.Customer" },
                new InputDataModel { AdditionalField1 = "openLink", KeyField = "Customer", KeyFieldValue = "0000001" },
                new InputDataModel { AdditionalField1 = "showSmartTag", KeyField = "SalesOrder", KeyFieldValue = "000123", FinalParameter = "SOPop.OrderNo" },
                new InputDataModel { AdditionalField1 = "sparklineSeriesClick", Application = "Sales", KeyField = "2", KeyFieldValue = "5" },
                new InputDataModel { AdditionalField1 = "iconSelected", Application = "icon-letter-a", KeyField = "letter a" },
                new InputDataModel { AdditionalField1 = "contextMenuItemClicked", Application = "print" },
                new InputDataModel { AdditionalField1 = "clipboardCommandCalled", Application = "copy" },
                new InputDataModel { AdditionalField1 = "noSuchEvent" }
            };
            foreach (var Event in Events)
            {
                // Every event goes in as operation eventTrigged and is named by AdditionalField1.
                // The page gets the same success reply for each, including one the control does
                // not know.
                Event.Operation = "eventTrigged";
                Assert.Equal("{ \"Success\": \"true\"  }", TestHost.Request(Control, Event));
            }

            // The 14 events give 12 callbacks, because clipboardCommandCalled and noSuchEvent
            // reach the host with nothing. The expectations also fix these mappings: &amp; is
            // decoded to & for fieldChange, and hyperlinkClicked becomes HyperlinkClicked with
            // FinalParameter first and then KeyField;KeyFieldValue. openLink becomes openlink,
            // showSmartTag becomes ShowSmartTagWebView, and the sparkline's two values are joined
            // with ";".
            Assert.Equal(new[] { "fieldChange|SOPop.Quantity|5 & 6", "fieldBrowse|SOPop.Quantity|5", "keyUp|SOPop.Quantity|1|53", "keyDown|SOPop.Quantity|53|5",
                                 "focus|SOPop.Quantity", "toolbarEvent|Toolbar.Customer|13", "HyperlinkClicked|SOPop.Customer|Customer;0000001", "openlink|Customer;0000001",
                                 "ShowSmartTagWebView|SOPop.OrderNo|SalesOrder;000123", "sparklineSeriesClick|Sales|2;5", "iconSelected|icon-letter-a|letter a",
                                 "contextMenuItemClicked|print" }, Callbacks);
        }

        [Fact]
        public void TileClickQueriesTheDetailAndHandsTheHostItsFile()
        {
            var Callbacks = new List<string>();
            var Control = TestHost.Create(Callbacks);
            Control.InitializeTemplates("", "");
            // For tileClicked, KeyFieldValue is the tile type, KeyField its parameters and
            // FinalParameter the key values. COMQTL answers the detail query.
            TestHost.Mocking(() => TestHost.Request(Control, new InputDataModel
            {
                Operation = "eventTrigged", AdditionalField1 = "tileClicked", Application = "SOPop", KeyField = "{\"Currency\":\"USD\"}",
                KeyFieldValue = "ORDER_VALUE", FinalParameter = "{\"Customer\":\"0000001\"}"
            }), "COMQTL", "<Tiles><Detail>12</Detail></Tiles>");
            // The host is told twice: first preTileClicked with the tile type and an empty third
            // part, then tileClicked, whose third part is a file path. That file must hold
            // COMQTL's reply XML exactly.
            Assert.Equal("preTileClicked|ORDER_VALUE|", Callbacks[0]);
            Assert.StartsWith("tileClicked|ORDER_VALUE|", Callbacks[1]);
            Assert.Equal("<Tiles><Detail>12</Detail></Tiles>", File.ReadAllText(Callbacks[1].Split('|')[2]));
        }

        [Fact]
        public void PageRequestsForIconsLogsAndUnknownOperationsAreAnswered()
        {
            var Control = TestHost.Create();
            var Icons = JArray.Parse(TestHost.Request(Control, new InputDataModel { Operation = "getIconsAvailable" }));
            // 56 icons are listed. A description is the name with underscores turned into spaces,
            // so icon-card_loan gives "icon-card loan".
            Assert.Equal(56, Icons.Count);
            Assert.Equal("icon-card_loan", (string)Icons[1]["Name"]);
            Assert.Equal("icon-card loan", (string)Icons[1]["Description"]);

            Assert.Equal("{ \"Success\": \"true\"  }", TestHost.Request(Control, new InputDataModel { Operation = "logMessage", AdditionalField1 = "hello" }));

            string Index = "", Method = "";
            // The script handler is called directly so the callback index and method it sets by
            // ref can be checked. For an unknown operation the reply's ErrorMessage is "Command
            // not recognized.", the method is sysproInterop.interopCallbackReceived, and the index
            // is taken from CallbackIndex ("7").
            string Reply = new Processing.ModelProcessor(new ScriptingInterface(Control)).callFromScriptHandler(new InputDataModel { Operation = "noSuchOperation", CallbackIndex = "7", CallbackMethod = "cb" }, ref Index, ref Method);
            Assert.Equal("Command not recognized.", (string)JObject.Parse(Reply)["ErrorMessage"]);
            Assert.Equal("sysproInterop.interopCallbackReceived", Method);
            Assert.Equal("7", Index);

            // openFile checks the url first: a blank one is refused with index "8" taken over. A
            // url ending in setup.exe is then refused by file type.
            Reply = new Processing.ModelProcessor(new ScriptingInterface(Control)).callFromScriptHandler(new InputDataModel { Operation = "openFile", CallbackIndex = "8" }, ref Index, ref Method);
            Assert.Equal("The url given for open file cannot be blank.", (string)JObject.Parse(Reply)["ErrorMessage"]);
            Assert.Equal("8", Index);
            Reply = new Processing.ModelProcessor(new ScriptingInterface(Control)).callFromScriptHandler(new InputDataModel { Operation = "openFile", Application = "http://localhost:1/setup.exe", KeyField = "setup.exe" }, ref Index, ref Method);
            Assert.Equal("The file type given for open file is not allowed.", (string)JObject.Parse(Reply)["ErrorMessage"]);
        }

        [Fact]
        public void IconSelectionPageIsWritten()
        {
            var Control = TestHost.Create();
            string Output = Temp("icons-test.html");
            // The icon selection page is written to the output path with its own body class and
            // icon list.
            Control.OpenIconSelection("", Output);
            string Html = File.ReadAllText(Output);
            Assert.Contains("<body class=\"ux-iconpage\"", Html);
            Assert.Contains("id=\"ux-iconlist\"", Html);
        }

        [Fact]
        public void RenderingWithoutTheControlUsesTheMockingInterface()
        {
            // With no control created here, UXProcessor is the mocking interface. Its GetModel("")
            // layout holds the Toolbar.xxxxxxxx11002 widget and renders three columns, the same as
            // the designer's default.
            HtmlGenerationHelpers.InitializeTemplates();
            Assert.IsType<MockingScriptingInterface>(HtmlGenerationHelpers.UXProcessor);
            var Layout = (MainLayout)HtmlGenerationHelpers.UXProcessor.GetModel("");
            string Html = HtmlGenerationHelpers.RenderQueryLayout(Layout);
            Assert.Contains("data-fieldname=\"Toolbar.xxxxxxxx11002\"", Html);
            Assert.Equal(3, Html.Split(new[] { "data-typename=\"Column\"" }, StringSplitOptions.None).Length - 1);
        }
    }
}
