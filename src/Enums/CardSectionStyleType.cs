/*
 * Card section layouts. Each is labelled with a System.ComponentModel Description holding readable
 * text rather than a CSS class. The column and row counts in the layout names match their labels.
 */
using BrateVia.Attributes;
using System.ComponentModel;

namespace BrateVia.Enums
{
    public enum CardSectionStyleType
    {       
        [Description("Include accordion")]
        IncludeAccordion,
        [Description("Include carousel")]
        IncludeCarousel,
        [Description("Include status")]
        IncludeStatus,
        [Description("2 Columns - 2 Rows")]
        Columns2Rows2,
        [Description("2 Columns - 2 Rows with icons")]
        Columns2Rows2Icon,
        [Description("3 Columns - 1 Rows")]
        Columns3Rows1,
        [Description("3 Columns - 2 Rows")]
        Columns3Rows2,
        [Description("None")]
        None
    }
}
