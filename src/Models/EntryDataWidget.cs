/*
 * A data widget for entry fields. Its TypeName lets Deserialize<Widget> restore this class,
 * including the mandatory flag and entry type.
 */
using Newtonsoft.Json;
using BrateVia.Enums;

namespace BrateVia.Models
{

    public class EntryDataWidget : DataWidget
    {
        public EntryDataWidget()
        {
            this.TypeName = "EntryDataWidget";
        }

        public bool IsMandatory { get; set; }

        public EntryTypes EntryType { get; set; }

    }
}
