/*
 * Dialog option kinds, each tagged with one CSS class.
 */
using BrateVia.Attributes;

namespace BrateVia.Enums
{
    public enum DialogOptionType
    {
        [CSSClass("radio")]
        RadioButton,
        [CSSClass("button")]
        Button,
        [CSSClass("checkbox")]
        CheckBox
    }
}
