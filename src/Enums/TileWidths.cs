/*
 * Explicit values 2 and 7 mean that 0 and 1 name no member.
 */
using BrateVia.Attributes;

namespace BrateVia.Enums
{
    public enum TileWidths
    {
        [CSSClass("col-sm-4 col-xs-6")]
        Narrow = 2,
        [CSSClass("col-sm-8 col-xs-12")]
        Wide = 7
    }
}
