using BrateVia.Models.Interop;

namespace BrateVia.Models.Other
{
    /// <summary>
    /// This is the model that is instantiated when the contextual menu opens
    /// </summary>
    public class ContextMenuModel : ModelWithHtmlContent
    {
        /// <summary>
        /// Screen position of the menu, in pixels.
        /// </summary>
        public int LocationX { get; set; }

        public int LocationY { get; set; }
    }
}
