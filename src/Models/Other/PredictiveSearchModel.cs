/*
 * Holds one predictive search result: an id, a description, an image value, two additional fields
 * and five display fields.
 */
namespace BrateVia.Models.Other
{
    public class PredictiveSearchModel
    {
        public string Id { get; set; }

        public string Description { get; set; }

        public string Image { get; set; }

        public string AdditionalField1 { get; set; }

        public string AdditionalField2 { get; set; }

        public string DisplayField1 { get; set; }

        public string DisplayField2 { get; set; }

        public string DisplayField3 { get; set; }

        public string DisplayField4 { get; set; }

        public string DisplayField5 { get; set; }
    }
}
