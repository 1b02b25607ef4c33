/*
 * Alignment choices, each with a text class and a secondary class. Top and Bottom have an empty
 * text class.
 */
using BrateVia.Attributes;

namespace BrateVia.Enums
{
    public enum AlignmentStyles
    {
        [CSSClass("text-left", "pull-left")]
        Left,
        [CSSClass("text-right", "pull-right", "navbar-right")]
        Right,
        [CSSClass("text-center", "text-center")]
        Centre,
        [CSSClass("", "text-center")]
        Top,
        [CSSClass("", "text-center")]
        Bottom
    }
}
