using Newtonsoft.Json;
using BrateVia.Conversion;
using BrateVia.Enums;
using BrateVia.Helpers;
using BrateVia.Models.Other;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// These are the basic models related to Client Side rendering and App Layout Building.
/// For stand-alone components please use the Components namespace.
/// </summary>
namespace BrateVia.Models
{
    /// <summary>
    /// Basic model for the card's basic information.
    /// </summary>
    [Serializable]
    public class Card : Widget
    {
        public string CardType { get; set; }

        public string CardTypeDetail { get; set; }

        /// <summary>
        /// This is the parent's field path for parameters , for example 'SOPop.OrderNo' will send the 'SOPop' collection to the call back function.
        /// </summary>
        public string ParentFieldPath { get; set; }

        /// <summary>
        /// This is the field with detail picture , link or text.
        /// </summary>
        public FieldDetail Details { get; set; }

        public Card()
        {
            TypeName = "Card";
            Details = new FieldDetail();
        }
    }

    [Serializable]
    public class HarmonyWidget : Widget
    {
        public string ComponentId { get; set; }

        public string ComponentName { get; set; }

        public string ControllerName { get; set; }

        public string ComponentDescription { get; set; }

        /// <summary>
        /// This is the parent's field path for parameters , for example 'SOPop.OrderNo' will send the 'SOPop' collection to the call back function.
        /// </summary>
        public string ParentFieldPath { get; set; }

        public string BindFunctionName { get; set; }

        /// <summary>
        /// This is the Component's Icon field , the properties that we would like to evaluate are the visibility , size and color.
        /// </summary>
        public FieldDetail Details { get; set; }

        public HarmonyWidget()
        {
            TypeName = "HarmonyWidget";
            Details = new FieldDetail();
        }
    }

    /// <summary>
    /// This model is for the popup dialog widget.
    /// </summary>
    public class PopupDialog : Widget
    {
        public PopupDialog()
        {
            TypeName = "PopupDialog";
            MainIcon = new FieldDetail();
            FooterIcon = new FieldDetail();
            Buttons = new List<Other.BasicButtonModel>();
            Options = new List<DialogOptionWidget>();
        }

        /// <summary>
        /// This is the main instruction at the top left displayed in bold font.
        /// </summary>
        public string MainInstruction { get; set; }

        /// <summary>
        /// This is the main inner html content.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// This is the footer , which by default is below the bottom buttons.
        /// </summary>
        public string Footer { get; set; }

        /// <summary>
        /// This is the main icon next to the instruction.
        /// </summary>
        public FieldDetail MainIcon { get; set; }

        public FieldDetail FooterIcon { get; set; }

        /// <summary>
        /// The list of buttons at the bottom.
        /// </summary>
        public List<BasicButtonModel> Buttons { get; set; }

        /// <summary>
        /// To include options on top of the buttons or as replacement.
        /// </summary>
        public List<DialogOptionWidget> Options { get; set; }
    }

    [Serializable]
    public class StaticElement : Widget
    {
        /// <summary>
        /// Currently there is only "CIS" needed for the client side rendering middle layer feature.
        /// </summary>
        public DisplayColors Color { get; set; }

        /// <summary>
        /// Currently there is only "Plus" option for the web client plus symbol when using a multisource listview.
        /// </summary>
        public string SubType { get; set; }

        public StaticElement()
        {
            TypeName = "StaticElement";
        }
    }

    [Serializable]
    public class Tile : Widget
    {
        public string TileType { get; set; }

        public string TileTypeIcon { get; set; }

        public DisplayColors TileTypeIconColor { get; set; }

        public string TileTypeDetail { get; set; }

        public string TileTypeName { get; set; }

        /// <summary>
        /// This is the parent's field path for parameters , for example 'SOPop' will send the 'SOPop' collection to the call back function.
        /// </summary>
        public string ParentFieldPath { get; set; }

        public string DetailAvailable { get; set; }

        public FieldDetail Details { get; set; }

        /// <summary>
        /// Available widths are 'Narrow' , 'Wide2' , 'Wide3' and 'Wide4'
        /// </summary>
        public TileWidths TileWidth { get; set; }

        public Dictionary<string, string> TileParameters { get; set; }

        public Tile()
        {
            TypeName = "Tile";
            // Tiles default to the narrow width.
            TileWidth = TileWidths.Narrow;
            Details = new FieldDetail();
        }

        /// <summary>
        /// Serializes the parameters into JSON
        /// </summary>
        public string OutputDataParameters()
        {
            Serialization.SerializationHelper sh = new Serialization.SerializationHelper();
            return sh.Serialize(TileParameters);
        }
    }

    /// <summary>
    /// This is the Toolbar widget for the Client Side Rendering Middle Layer
    /// </summary>
    [Serializable]
    public class Toolbar : ItemBase
    {
        public Toolbar()
        {
            Columns = new List<Column>();
        }

        /// <summary>
        /// This is the list of columns within the toolbar.
        /// </summary>
        public List<Column> Columns { get; set; }

        /// <summary>
        /// Records whether the setter has ever run, so that an explicit false can be told apart
        /// from a value that was never set.
        /// </summary>
        private bool _IsToolbarVisibleBackingSet = false;

        private bool _IsToolbarVisibleBacking = true;

        /// <summary>
        /// The flag is always written to JSON, even when false, so the client never has to assume a
        /// default.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool IsToolbarVisible
        {
            // With no widgets in any column the toolbar is shown only when the setter ran with
            // true; with widgets it is shown unless the setter ran with false. For example, two
            // columns holding 0 and 3 widgets give a count of 3, so the toolbar is visible by
            // default.
            get
            {
                //find if any child widgets are set visible already.
                int VisibleCount=0;
                if (Columns != null)
                {
                    foreach (Column C in Columns)
                    {
                        // Counts widgets in every column regardless of each widget's own
                        // visibility, and a column whose Widgets list is null throws here.
                        VisibleCount += C.Widgets.Count();
                    }
                }
                
                
                //if not visible then send false.
                if(VisibleCount==0){

                    if (_IsToolbarVisibleBackingSet == true)
                    {
                        if (_IsToolbarVisibleBacking == true)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    if (_IsToolbarVisibleBackingSet == false || _IsToolbarVisibleBacking == true)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

            }
            set
            {
                // Setting the property, even to true, switches the getter from the widget-count
                // default to the stored value.
                _IsToolbarVisibleBackingSet = true;
                _IsToolbarVisibleBacking = value;
            }
        }

        /// <summary>
        /// Outside the app builder and off-canvas mode, this adds the help-tour button (when there
        /// is help content) and then the design button to the first right-aligned column, creating
        /// that column if needed. Otherwise it only makes sure a left and a right column exist.
        /// </summary>
        public void AddDesignerButton(bool IsInAppBuilder,bool IsOffCanvas,bool HasHelpTourContent)
        {
            if (Columns == null)
            {
                Columns = new List<Column>();
            }

            if (!IsInAppBuilder && !IsOffCanvas)
            {
                // The first matching column by list order is taken, not the one with the lowest
                // Index.
                var AlignRight = Columns.Where(item => item.Alignment == AlignmentStyles.Right);
                Column Col = null;

                if (AlignRight.Count() > 0)
                {
                    Col = AlignRight.First();
                }
                else
                {
                    Col = new Column();
                    // A new right column gets Index 1 and a new left column gets Index 0, whatever
                    // the existing columns hold, so Index values can repeat.
                    Col.Index = 1;
                    Col.Alignment = AlignmentStyles.Right;
                    Columns.Add(Col);
                }

                // Added before the design button, so AddWidget gives it the lower Index and it
                // sits to the left of the design button.
                if (HasHelpTourContent)
                {
                    ToolbarWidget HelpTourButton = new ToolbarWidget();
                    HelpTourButton.ToolbarWidgetType = ToolbarWidgetTypes.Button;
                    // The client matches this FieldName to start the help tour.
                    HelpTourButton.FieldName = "FusionInternal.HelpTour";
                    HelpTourButton.Tooltip = "Start the help tour";
                    HelpTourButton.Icon.Name = "help";
                    HelpTourButton.Icon.Visibility = true;
                    // Calling this twice adds duplicate buttons, because nothing checks for an
                    // existing one.
                    Col.AddWidget(HelpTourButton);
                }

                ToolbarWidget DesignButton = new ToolbarWidget();
                DesignButton.ToolbarWidgetType = ToolbarWidgetTypes.Button;
                // The client matches toolbar clicks by FieldName, so this string must stay the
                // same on both sides.
                DesignButton.FieldName = "Toolbar.xxxxxxxx11002";
                DesignButton.Tooltip = "Design options";
                DesignButton.Icon.Name = "settings";
                DesignButton.Icon.Visibility = true;
                Col.AddWidget(DesignButton);                
            }
            else
            {
                //make sure the columns are there
                var AlignLeft = Columns.Where(item => item.Alignment == AlignmentStyles.Left);

                if (AlignLeft.Count() == 0)
                {
                    Column Col = new Column();
                    Col.Index = 0;
                    Col.Alignment = AlignmentStyles.Left;
                    Columns.Add(Col);
                }

                var AlignRight = Columns.Where(item => item.Alignment == AlignmentStyles.Right);

                if (AlignRight.Count() == 0)
                {
                    Column Col = new Column();
                    Col.Index = 1;
                    Col.Alignment = AlignmentStyles.Right;
                    Columns.Add(Col);
                }
            }
        }
    }


    /// <summary>
    /// Serialized through a custom converter, so the nested Widgets list is written by that
    /// converter rather than by default property handling.
    /// </summary>
    [JsonConverter(typeof(ToolbarDropdownConverter))]
    public class ToolbarDropdown : ToolbarWidget
    {
        public List<Widget> Widgets { get; set; }

        public ToolbarDropdown()
        {
            Widgets=new List<Widget>();
        }
    }

    public class ToolbarWidget : Widget
    {
        public ToolbarWidgetTypes ToolbarWidgetType { get; set; }

        public string FieldName { get; set; }

        public FieldDetail Icon { get; set; }

        public string Tooltip { get; set; }

        public ToolbarWidget()
        {
            TypeName = "ToolbarWidget";
            Icon = new FieldDetail();
        }
    }

    /// <summary>
    /// One column in a row
    /// </summary>
    [Serializable]
    [JsonConverter(typeof(ColumnWidgetsConverter))]
    public class Column : ItemBase
    {
        public AlignmentStyles Alignment { get; set; }

        /// <summary>
        /// PrimaryStyle in Columns are normally flex values (1 or 2 or 3), Left or Right justify "Pull"
        /// </summary>
        public int PrimaryStyle { get; set; }

        public ResponsiveStyles ResponsiveStyle { get; set; }

        /// <summary>
        /// SubWidgets contained in this column.
        /// </summary>
        public List<Widget> Widgets { get; set; }

        public Column()
        {
            TypeName = "Column";
            Widgets = new List<Widget>();
        }

        /// <summary>
        /// Index is set to the position at the end of the list, so it stays right only while
        /// widgets are added through this method and never removed or reordered. For example, a
        /// third widget gets Index 2.
        /// </summary>
        public void AddWidget(Widget widgetIn)
        {
            widgetIn.Index = Widgets.Count;
            Widgets.Add(widgetIn);
        }
    }

    [Serializable]
    public class DataWidget : Widget
    {
        public string FieldName { get; set; }

        public string FieldPath { get; set; }

        /// <summary>
        /// ie... Amount , Date , Date and Time etc
        /// </summary>
        public string DataType { get; set; }

        public bool HasSmartTag { get; set; }

        public FieldDetail Caption { get; set; }

        public FieldDetail Value { get; set; }

        public FieldDetail Icon { get; set; }

        public string KeyAction { get; set; }

        public string Keyfield { get; set; }

        public DataWidget()
        {
            TypeName = "DataWidget";
            HasSmartTag = false;
            Caption = new FieldDetail();
            Value = new FieldDetail();
            Icon = new FieldDetail();
        }
    }

    [Serializable]
    public class FieldDetail
    {
        /// <summary>
        /// This is the color for the element that you wish to appear.
        /// </summary>
        public DisplayColors Color { get; set; }

        /// <summary>
        /// This is the size of the element (generally icon or similar) that appears.
        /// </summary>
        public DisplaySizes Size { get; set; }

        /// <summary>
        /// This is the name of the element that you want to appear , ie... width for the tile , arrow or download for a link widget.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// This is a flag to set whether that element is visible (True/False).
        /// </summary>
        public bool Visibility { get; set; }

        /// <summary>
        /// Aligns the element to the left or right.
        /// </summary>
        public AlignmentStyles Alignment { get; set; }

        /// <summary>
        /// This is to set the font weight for the label and value, options is normal , strong , bold.
        /// </summary>
        public WeightStyles Weight { get; set; }

        public string Tooltip { get; set; }

    }

    /// <summary>
    /// This class should be inherited every time we have an object with an Index and Name.
    /// </summary>
    [Serializable]
    public class ItemBase
    {
        /// <summary>
        /// Generated ID
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Order in Parent
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// For Ease of Reading
        /// </summary>
        public int index { get; set; }

        /// <summary>
        /// Type Name of this item, used for Typeof(X) later on
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// Does this have children (NOT Widgets, app should do that), flags ability of JS/C# to loop into object
        /// </summary>
        public bool HasChildren { get; set; }

        /// <summary>
        /// Each item gets a new Guid when it is built, so a deserialized object gets a new Id
        /// unless the JSON supplies one.
        /// </summary>
        public ItemBase()
        {
            Index = 0;
            Id = Guid.NewGuid();
            HasChildren = false;
        }
    }

    /// <summary>
    /// LayoutWidget is a Row with multiple Columns
    /// </summary>
    [Serializable]
    public class LayoutWidget : Widget
    {
        /// <summary>
        /// RowStyle default = None , can be fix to paint a predetermiend background color for visual separation
        /// </summary>
        public RowStyles RowStyle { get; set; }

        /// <summary>
        /// DisplayStyle default = Flex , icon (?)
        /// </summary>
        public DisplayStyles DisplayStyle { get; set; }

        /// <summary>
        /// List of Rows
        /// </summary>
        public List<Row> Rows { get; set; }

        /// <summary>
        /// Only used for 'Statusbar' , this is the optional icon on the right side of the statusbar.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Add row to a widget's ROWS.
        /// </summary>
        public void AddRow(Row rowIn)
        {
            // Index equals the row's position at the time it is added, so it is 0-based.
            rowIn.Index = Rows.Count;

            Rows.Add(rowIn);
        }

        public LayoutWidget()
        {
            TypeName = "LayoutWidget";
            // Every layout starts as "Joined" until the caller sets another SubType.
            SubType = "Joined";
            HasChildren = true;
            Rows = new List<Row>();
        }
    }

    [Serializable]
    public class LinkWidget : DataWidget
    {
        /// <summary>
        /// These hide the DataWidget members of the same name, so a value set through a DataWidget
        /// reference is not seen through a LinkWidget reference.
        /// </summary>
        public string KeyAction { get; set; }

        public string Keyfield { get; set; }

        public LinkWidget()
        {
            TypeName = "LinkWidget";
        }
    }

    [Serializable]
    public class Listview : Widget
    {
        public string FieldName { get; set; }

        public string FieldPath { get; set; }

        public FieldDetail Details { get; set; }

        public Listview()
        {
            TypeName = "Listview";
            Details = new FieldDetail();
        }
    }

    /// <summary>
    /// A row. Nothing too fancy, simple container.
    /// </summary>
    [Serializable]
    public class Row : ItemBase
    {
        public Row()
        {
            TypeName = "Row";
            HasChildren = true;
            Columns = new List<Column>();
        }

        /// <summary>
        /// As with rows, Index is the position at the time the column is added.
        /// </summary>
        public void AddColumn(Column columnIn)
        {
            columnIn.Index = Columns.Count;
            Columns.Add(columnIn);
        }

        /// <summary>
        /// List of Columns
        /// </summary>
        public List<Column> Columns { get; set; }

    }


    [Serializable]
    public class Sparkline : Widget
    {
        public string FieldName { get; set; }

        public string FieldPath { get; set; }

        public string Icon { get; set; }

        public FieldDetail Details { get; set; }

        public bool ChartLegend { get; set; }

        public bool ChartTitle { get; set; }

        public Sparkline()
        {
            TypeName = "Sparkline";
            Details = new FieldDetail();
        }
    }

    [Serializable]
    public class Widget : ItemBase
    {
        /// <summary>
        /// subtype - many options : static (CIS bar) , fieldvalue (caption/value) , datafield (caption only) , statusbar (icon on right side for statusbar's JOB SUMMARY)
        /// </summary>
        public string SubType { get; set; }

        /// <summary>
        /// The original name of the widget, used for the widget picker
        /// </summary>
        public string Title { get; set; }

        public int PrimaryStyle { get; set; }

        public int SecondaryStyle { get; set; }

        public string WidgetName { get; set; }

        /// <summary>
        /// Some widgets can be Collapsed , customers will change styling.
        /// </summary>
        public bool Collapsible { get; set; }

        /// <summary>
        /// Used for visibility , toggles visibility on open or closed.
        /// </summary>
        public bool IsCollapsibleOpen { get; set; }

        public Borders Border { get; set; }

        public DisplayColors BackgroundColor { get; set; }

        public DisplayColors TitleBackground { get; set; }

        public DisplayColors TitleForeground { get; set; }

        public Widget()
        {
            // Widgets default to a white background. This is written to JSON and passed to
            // TaskDialogModel.
            BackgroundColor = DisplayColors.White;
            TypeName = "Widget";
        }
    }
}
