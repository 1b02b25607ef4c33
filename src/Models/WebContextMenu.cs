/*
 * Context menu models: a menu with an Id and its top-level items, where each item may hold nested
 * sub-items.
 */
using System.Collections.Generic;

namespace BrateVia.Models
{
    public class WebContextMenu
    {
        public WebContextMenu()
        {
            Items = new List<WebContextMenuItem>();
        }
        public string Id { get; set; }
        public List<WebContextMenuItem> Items { get; set; }
    }

    public class WebContextMenuItem
    {
        public string Text {get; set;}
        public string Icon { get; set; }
        public string Action { get; set; }
        /// <summary>
        /// Left null unless assigned, unlike the menu's own Items list, which the constructor
        /// creates.
        /// </summary>
        public List<WebContextMenuItem> Items { get; set; }
    }
}
