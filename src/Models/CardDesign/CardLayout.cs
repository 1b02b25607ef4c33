/*
 * Describes a card's layout as a list of tabs, each holding its own sections, plus a header image
 * flag.
 */
using BrateVia.Models;
using BrateVia.Models.CardDesign;
using System.Collections.Generic;

namespace BrateVia.Models.CardDesign
{
    public class CardLayout : ItemBase
    {
        public CardLayout()
        {
            TypeName = "CardLayout";
            // Starts with an empty tab list so tabs can be added without a null check.
            Tabs = new List<CardTab>();
        }

        public bool IncludeHeaderImage { get; set; }

        public List<CardTab> Tabs { get; set; }

    }
}
