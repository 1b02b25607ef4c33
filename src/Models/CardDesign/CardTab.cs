/*
 * Describes one card tab: a title, an id, a class name and the sections it shows.
 */
using BrateVia.Models;
using BrateVia.Models.CardDesign;
using System.Collections.Generic;

namespace BrateVia.Models.CardDesign
{
    public class CardTab : ItemBase
    {
        public CardTab()
        {
            TypeName = "CardTab";
            // Starts empty so sections can be added at once.
            Sections = new List<CardSection>();
        }

        public string Title { get; set; }

        public string TabId { get; set; }

        public string TabClass { get; set; }

        public List<CardSection> Sections { get; set; }
    }
}
