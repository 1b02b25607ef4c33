/*
 * Validation levels, each tagged with one CSS class.
 */
using BrateVia.Attributes;

namespace BrateVia.Enums
{
    public enum ValidationType
    {
        [CSSClass("has-error")]
        Error,
        [CSSClass("has-info")]
        Information,
        [CSSClass("has-warning")]
        Warning
    }
}
