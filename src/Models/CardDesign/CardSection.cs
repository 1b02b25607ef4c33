using BrateVia.Models;
using BrateVia.Models.CardDesign;

namespace BrateVia.Models.CardDesign
{
    public class CardSection : ItemBase
    {
        public CardSection()
        {
            TypeName = "CardSection";
        }

        public string SectionTitle { get; set; }

        /// <summary>
        /// Held as text, not a number, so it must be parsed before it is used for layout.
        /// </summary>
        public string NrOfColumns { get; set; }

        public string NrOfRows { get; set; }

        public bool Icons { get; set; }

        public bool Tags { get; set; }

        public bool IncludeHR { get; set; }

        /// <summary>
        /// This is initial but could get a little more complicated , Csv list for className
        /// </summary>
        public string LayoutStyle { get; set; }
    }
}
