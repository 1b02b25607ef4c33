/*
 * Describes one option in a dialog as a widget. The constructor sets TypeName so that
 * Deserialize<Widget> can rebuild this subclass, and it defaults the option to a non-default radio
 * button with an empty OptionId.
 */
using Newtonsoft.Json;
using BrateVia.Enums;

namespace BrateVia.Models
{
    public class DialogOptionWidget : Widget
    {
        public DialogOptionWidget()
        {
            this.TypeName = "DialogOptionWidget";
            IsDefault = false;
            OptionId = "";
            OptionType = DialogOptionType.RadioButton;
        }

        public bool IsDefault { get; set; }

        public string OptionId { get; set; }

        public DialogOptionType OptionType { get; set; }
    }
}
