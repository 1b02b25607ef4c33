/*
 * Colour choices, each carrying four strings: a background class, a foreground class, a
 * '#'-prefixed colour value and an hr class. GetAllClasses on these members would therefore place
 * the colour value among the class names. Code that needs the colour value on its own should read
 * it with GetThirdClass.
 */
using BrateVia.Attributes;

namespace BrateVia.Enums
{
    public enum DisplayColors
    {
        [CSSClass("sys-bg-primary", "sys-fg-primary", "#016699", "sys-hr-primary")]        
        Primary,
        [CSSClass("sys-bg-info", "sys-fg-info", "#33CCCC", "sys-hr-info")]
        Info,
        [CSSClass("sys-bg-success", "sys-fg-success", "#27AE60", "sys-hr-success")]
        Success,
        [CSSClass("sys-bg-warning", "sys-fg-warning", "#F39C12", "sys-hr-warning")]
        Warning,
        [CSSClass("sys-bg-danger", "sys-fg-danger", "#DD4B39", "sys-hr-danger")]
        Danger,
        [CSSClass("sys-bg-very-light-gray", "sys-fg-very-light-gray", "#F6F6F6", "sys-hr-very-light-gra")]
        VeryLightGray,
        [CSSClass("sys-bg-light-gray", "sys-fg-light-gray", "#DFDFDF", "sys-hr-light-gray")]
        LightGray,
        [CSSClass("sys-bg-gray", "sys-fg-gray", "#999999", "sys-hr-gray")]
        Gray,
        [CSSClass("sys-bg-inverse", "sys-fg-inverse", "#222222", "sys-hr-inverse")]
        Inverse,
        [CSSClass("sys-bg-white", "sys-fg-white", "#FFFFFF", "sys-hr-white")]
        White
    }
}
