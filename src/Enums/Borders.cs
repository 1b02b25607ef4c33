/*
 * Border choices mapped to CSS classes. Outside and Internal share one class, and Both adds a
 * second.
 */
using BrateVia.Attributes;

namespace BrateVia.Enums
{
    public enum Borders
    {        
        [CSSClass("sys-bd-off")]
        None,
        [CSSClass("sys-bd-light-gray")]
        Outside,
        [CSSClass("sys-bd-light-gray")]
        Internal,
        [CSSClass("sys-bd-light-gray", "table-bordered")]
        Both
    }
}
