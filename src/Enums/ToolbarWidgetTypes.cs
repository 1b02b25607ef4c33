/*
 * Toolbar widget kinds and their wrapper CSS classes. The edit and checkbox kinds share the inline
 * form class, Button's class is empty, and Dropdown and Seperator each have their own class.
 */
using BrateVia.Attributes;

namespace BrateVia.Enums
{
    public enum ToolbarWidgetTypes
    {
        [CSSClass("")]        
        Button,
        [CSSClass("navbar-form form-inline")]
        EditField,
        [CSSClass("navbar-form form-inline")]
        Checkbox,
        [CSSClass("navbar-form form-inline")]        
        EditFieldWithSelect,
        [CSSClass("dropdown")]
        Dropdown,
        [CSSClass("divider")]
        Seperator,
        [CSSClass("navbar-form form-inline")]
        FieldWithSelect
    }
}
