using Newtonsoft.Json;
using BrateVia.Enums;

namespace BrateVia.Models
{
    public class ButtonWidget: DataWidget
    {
        public ButtonWidget()
        {
            // TypeName must equal the class name exactly, because Deserialize<Widget> finds the
            // concrete type by prefixing it with "BrateVia.Models.".
            this.TypeName = "ButtonWidget";
        }
        /// <summary>
        /// Indicates whether the widget is the default for tab-focus when the page loads.
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// The identifier to be used by WebView for button ID and 
        /// possible switch-casing actions.
        /// </summary>
        public string ButtonId { get; set; }

        /// <summary>
        /// Other text to show when the user hovers over the button
        /// </summary>
        public string Tooltip { get; set; }

        public string OffCanvasLayoutId { get; set; }
    }
}
