/*
 * Describes one popup dialog button: its id, caption and whether it is the default.
 */
using BrateVia.Models.Interop;

namespace BrateVia.Models.Other
{
    public class BasicButtonModel
    {
        public string ButtonId { get; set; }

        public bool IsDefault { get; set; }

        public string Caption { get; set; }
    }
}
