/*
 * Text sizes, each tagged with one CSS size class.
 */
using BrateVia.Attributes;

namespace BrateVia.Enums
{
    public enum DisplaySizes
    {
        [CSSClass("sys-txt-sm")]
        Small,
        [CSSClass("sys-txt-md")]
        Medium,
        [CSSClass("sys-txt-lg")]
        Large
    }
}
