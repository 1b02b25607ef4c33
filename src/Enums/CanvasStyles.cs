/*
 * Canvas placement options, each tagged with one CSS class. ParentLayout's class is an empty
 * string.
 */
using BrateVia.Attributes;

namespace BrateVia.Enums
{
    public enum CanvasStyles
    {
        [CSSClass("")]
        ParentLayout, //Inherits from parent layout
        [CSSClass("navbar-offcanvas-right")]
        OffCanvasRight,
        [CSSClass("navbar-offcanvas-bottom")]
        OffCanvasBottom,
        [CSSClass("modal-center")]
        ModalCenter
    }
}
