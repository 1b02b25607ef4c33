/*
 * Entry field kinds tagged with HTML input type strings. LongText, DropDown, DropDownMultiple,
 * Browse, Slider and DropDownEditable have no HtmlInputType attribute, so an attribute lookup
 * finds nothing for them.
 */
using BrateVia.Attributes;

namespace BrateVia.Enums
{
    public enum EntryTypes
    {
        [HtmlInputType("text")]  
        Text,
        [HtmlInputType("number")]
        Numeric,
        [HtmlInputType("date")]
        Date,
        [HtmlInputType("email")]
        Email,
        [HtmlInputType("password")]
        Password,
        LongText,
        [HtmlInputType("checkbox")]
        CheckBox,
        [HtmlInputType("radio")]
        RadioButton,
        DropDown,
        DropDownMultiple,
        Browse,
        Slider,
        DropDownEditable
    }
}
