/*
 * Font weights mapped to classes named by weight number.
 */
using BrateVia.Attributes;

namespace BrateVia.Enums
{
    public enum WeightStyles
    {
        [CSSClass("sys-300")]
        Thin,
        [CSSClass("sys-500")]
        Regular,
        [CSSClass("sys-700")]
        Bold
    }
}
