/*
 * Maps an EntryTypes value to an HTML input type, read from the HtmlInputType attribute on its
 * enum field, or uses the member's name when there is none.
 */
using BrateVia.Attributes;
using BrateVia.Enums;

namespace BrateVia.Helpers
{
    public static class EntryTypeHelper
    {
        public static string ToHtmlInputType(this EntryTypes value)
        {
            HtmlInputType[] attributes = (HtmlInputType[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(HtmlInputType), false);
            return attributes.Length > 0 ? attributes[0].GetInputType() : value.ToString();
        }
    }
}
