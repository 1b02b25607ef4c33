namespace BrateVia.Models.Interop
{
    /// <summary>
    /// This model includes HTML and is used for display with divContextMenu.
    /// </summary>
    public class ModelWithHtmlContent
    {
        /// <summary>
        /// This is the html that is rendered in Kendo.
        /// </summary>
        public string HtmlContent { get; set; }
    }
}
