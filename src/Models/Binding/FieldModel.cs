using BrateVia.Enums;

namespace BrateVia.Models.Binding
{
    public class FieldModel
    {
        /// <summary>
        /// Groups fields, for example in a field picker.
        /// </summary>
        public string Category { get; set; }

        public string FieldPath { get; set; }

        public string Caption { get; set; }

        public string DataType { get; set; }

        public FieldTypes FieldType { get; set; }

        /// <summary>
        /// Only carried with the field; the shown code gives it no meaning.
        /// </summary>
        public string EventCode { get; set; }

        public string Value { get; set; }
    }
}
