/*
 * Tests the serialization, model, layout and translation helpers in-process, without starting a
 * host. Each test builds its input inline or from the examples folder, calls one helper and checks
 * the exact strings, types or indexes returned. The first test sets the static REST address in
 * SharedHelpers, which the expected image URLs are built from.
 */
using System;
using System.Linq;
using BrateVia.Enums;
using BrateVia.Helpers;
using BrateVia.Models;
using BrateVia.Models.Other;
using BrateVia.Serialization;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrateVia.Tests
{
    public class RulesTests
    {
        [Fact]
        public void BoundXmlBecomesJsonWithImageUrlsAndHtmlColours()
        {
            // Image values are expected to become this address plus /GetImage?FileName= and the
            // file name, so the address is set before converting.
            SharedHelpers.SYSPROWCFRESTServiceAddress = "http://localhost:20001/Rest";
            var Json = JObject.Parse(new SerializationHelper().ConvertXmlToJSON(
                "<Fields><SOPop><Photo><Value>a.png</Value><DataType>I</DataType></Photo><Total><Value>5 & 6</Value><ValueColor>255000000</ValueColor><IconColor>12</IconColor></Total><Name><Value>Bikes &amp; Co &lt;UK&gt;</Value></Name></SOPop><Image>b.png</Image></Fields>",
                true, true, false));

            Assert.Equal("http://localhost:20001/Rest/GetImage?FileName=a.png", (string)Json["Fields"]["SOPop"]["Photo"]["Value"]);
            Assert.Equal("5 & 6", (string)Json["Fields"]["SOPop"]["Total"]["Value"]);
            Assert.Equal("Bikes & Co <UK>", (string)Json["Fields"]["SOPop"]["Name"]["Value"]);
            // ValueColor 255000000 is expected as #FF0000, while IconColor 12 is left as written.
            Assert.Equal("#FF0000", (string)Json["Fields"]["SOPop"]["Total"]["ValueColor"]);
            Assert.Equal("12", (string)Json["Fields"]["SOPop"]["Total"]["IconColor"]);
            Assert.Equal("http://localhost:20001/Rest/GetImage?FileName=b.png", (string)Json["Fields"]["Image"]);
        }

        [Fact]
        public void AvailableFieldsAreCategorisedLeavingKeyDataAlone()
        {
            // Appends a Field whose Category contains a slash, to check that the category name is
            // kept as a key under DisplayFields.
            var Json = JObject.Parse(new SerializationHelper().ConvertXmlToJSONAndCategorize(System.IO.File.ReadAllText(TestHost.Example("fields.xml"))
                .Replace("</Fields>", "<Field><FieldPath>SOPop.Credit</FieldPath><Category>Returns/Credits</Category></Field></Fields>")));

            Assert.Equal("SOPop.Quantity", (string)Json["Fields"]["EntryFields"]["Order"]["Field"]["FieldPath"]);
            Assert.Equal("SOPop.OrderNo", (string)Json["Fields"]["DisplayFields"]["Order"]["Field"]["FieldPath"]);
            Assert.Equal("SOPop.Customer", (string)Json["Fields"]["DisplayFields"]["Customer_details"]["Field"]["FieldPath"]);
            Assert.Equal("0000001", (string)Json["Fields"]["SYSPROKeyData"]["Customer"]);
            Assert.Equal("ORDER_VALUE", (string)Json["Fields"]["TilesAvailable"]["Sales_orders"]["Tile"]["Name"]);
            Assert.Equal("SOPop.Credit", (string)Json["Fields"]["DisplayFields"]["Returns/Credits"]["Field"]["FieldPath"]);
        }

        [Fact]
        public void WidgetsAndColumnsDeserialiseByTypeName()
        {
            var Helper = new SerializationHelper();
            // Deserialize picks the concrete class from TypeName. An unknown TypeName falls back
            // to the base Widget instead of failing, and a serialized StaticElement comes back as
            // a StaticElement.
            Assert.IsType<EntryDataWidget>(Helper.Deserialize<Widget>("{ 'TypeName': 'EntryDataWidget', 'EntryType': 2 }"));
            Assert.IsType<Widget>(Helper.Deserialize<Widget>("{ 'TypeName': 'NoSuchWidget', 'Title': 'x' }"));
            Assert.IsType<StaticElement>(Helper.Deserialize<Widget>(Helper.Serialize(new StaticElement())));

            // Nested widget lists are resolved the same way, so a ToolbarDropdown's own Widgets
            // hold ToolbarWidget objects. Alignment 1 is read as AlignmentStyles.Right.
            var Column = Helper.Deserialize<Column>("{ 'Index': 2, 'Alignment': 1, 'ResponsiveStyle': 4, 'Widgets': [ { 'TypeName': 'Tile', 'TileType': 'T' }, { 'TypeName': 'ToolbarDropdown', 'Title': 'D', 'Widgets': [ { 'TypeName': 'ToolbarWidget', 'FieldName': 'Toolbar.A' } ] } ] }");
            Assert.Equal(2, Column.Index);
            Assert.Equal(AlignmentStyles.Right, Column.Alignment);
            Assert.Equal("T", ((Tile)Column.Widgets[0]).TileType);
            Assert.Equal("Toolbar.A", ((ToolbarWidget)((ToolbarDropdown)Column.Widgets[1]).Widgets[0]).FieldName);
        }

        [Fact]
        public void FieldValueAndEnabledModelsParseTheHostsText()
        {
            // The path is split into parent and field name. PropertyName defaults to Value, takes
            // the third segment when present and ignores any after it, and stays Value when that
            // segment is empty. A one-segment path throws ArgumentException.
            var Value = new FieldValueModel("SOPop.OrderNo", "12");
            Assert.Equal(new[] { "SOPop", "OrderNo", "Value", "12" }, new[] { Value.ParentName, Value.FieldName, Value.PropertyName, Value.Value });
            Assert.Equal("Caption", new FieldValueModel("SOPop.OrderNo.Caption.Extra", "x").PropertyName);
            Assert.Equal("Value", new FieldValueModel("A.B.", "x").PropertyName);
            Assert.Throws<ArgumentException>(() => new FieldValueModel("OrderNo", "12"));

            // Empty names between commas are dropped, TRUE enables while yes does not, and an
            // empty name string gives an empty list.
            var Enabled = new EnabledModel("A,,B", "TRUE");
            Assert.True(Enabled.Enable);
            Assert.Equal(new[] { "A", "B" }, Enabled.FieldNames);
            Assert.False(new EnabledModel("A", "yes").Enable);
            Assert.Empty(new EnabledModel("", "true").FieldNames);
        }

        [Fact]
        public void ToolbarGetsDesignerAndHelpTourButtonsAndVisibility()
        {
            var Toolbar = new Toolbar();
            Assert.False(Toolbar.IsToolbarVisible);
            // With the first argument false, the help tour and a second ToolbarWidget go into the
            // right-aligned column, indexed 0 and 1 in that order, and the toolbar becomes
            // visible.
            Toolbar.AddDesignerButton(false, false, true);
            var Right = Toolbar.Columns.Single(c => c.Alignment == AlignmentStyles.Right);
            Assert.Equal(new[] { "FusionInternal.HelpTour", "Toolbar.xxxxxxxx11002" }, Right.Widgets.Cast<ToolbarWidget>().Select(w => w.FieldName));
            Assert.Equal(new[] { 0, 1 }, Right.Widgets.Select(w => w.Index));
            Assert.True(Toolbar.IsToolbarVisible);
            Toolbar.IsToolbarVisible = false;
            Assert.False(Toolbar.IsToolbarVisible);

            var Designer = new Toolbar();
            // With the first argument true, two empty columns are made and the toolbar stays
            // hidden, though IsToolbarVisible can still be set directly.
            Designer.AddDesignerButton(true, false, true);
            Assert.Equal(2, Designer.Columns.Count);
            Assert.Empty(Designer.Columns.SelectMany(c => c.Widgets));
            Assert.False(Designer.IsToolbarVisible);
            Designer.IsToolbarVisible = true;
            Assert.True(Designer.IsToolbarVisible);
        }

        [Fact]
        public void MainLayoutNamesAndPadsItsColumns()
        {
            var Layout = new MainLayout();
            // An empty layout is named 1col and padded with dummy columns indexed 0 to 2. With two
            // columns only index 2 remains, and with three none do.
            Assert.Equal("1col", Layout.GetResponsiveColumnsName());
            Assert.Equal(new[] { 0, 1, 2 }, Layout.GetDummyColumns().Select(c => c.Index));
            Layout.AddColumn(new Column { ResponsiveStyle = ResponsiveStyles.ExtraSmallSix });
            Layout.AddColumn(new Column { ResponsiveStyle = ResponsiveStyles.Narrow });
            // The two-column name depends on which side holds Narrow: ExtraSmallSix then Narrow
            // gives 2colleft, and the swapped order gives 2colright.
            Assert.Equal("2colleft", Layout.GetResponsiveColumnsName());
            Assert.Equal(new[] { 2 }, Layout.GetDummyColumns().Select(c => c.Index));
            Layout.Columns[0].ResponsiveStyle = ResponsiveStyles.Narrow;
            Layout.Columns[1].ResponsiveStyle = ResponsiveStyles.ExtraSmallSix;
            Assert.Equal("2colright", Layout.GetResponsiveColumnsName());
            Layout.AddColumn(new Column());
            Assert.Equal("3col", Layout.GetResponsiveColumnsName());
            Assert.Empty(Layout.GetDummyColumns());

            // With OffCanvas and help tour content set, LoadDesignerButton(false) is expected to
            // add no widgets to the main toolbar.
            var Layout2 = new MainLayout { MainToolbar = new Toolbar(), OffCanvas = CanvasStyles.OffCanvasRight, HelpTourContent = "tour" };
            Layout2.LoadDesignerButton(false);
            Assert.Empty(Layout2.MainToolbar.Columns.SelectMany(c => c.Widgets));
        }

        [Fact]
        public void MarkedTextIsTranslatedAndUnmarkedTextKept()
        {
            // Text between |- and -| loses its markers and is translated, and here Save comes back
            // as Save. Reversed markers or an unclosed |- leave the text unchanged.
            Assert.Equal("<b>Save</b> and Save", TranslationHelper.ParseAndTranslate("<b>|-Save-|</b> and |-Save-|"));
            Assert.Equal("a -| b |- c", TranslationHelper.ParseAndTranslate("a -| b |- c"));
            Assert.Equal("x |-open", TranslationHelper.ParseAndTranslate("x |-open"));
        }
    }
}
