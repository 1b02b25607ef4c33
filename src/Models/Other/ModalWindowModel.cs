using BrateVia.Models.Interop;

namespace BrateVia.Models.Other
{
    /// <summary>
    /// This is the model for the ModalWindow widget.
    /// </summary>
    public class ModalWindowModel : ModelWithHtmlContent
    {
        /// <summary>
        /// ModalId names the modal, and DivId is the element it renders into.
        /// </summary>
        public string ModalId { get; set; }

        public string DivId { get; set; }

    }
}
