/*
 * Widget model holding a grid's caption, icon and data field name.
 */
namespace BrateVia.Models
{
    public class GridList: Widget
    {
        public string Caption { get; set; }
        public string Icon { get; set; }
        public string GridDataFieldName { get; set; }
    }
}
