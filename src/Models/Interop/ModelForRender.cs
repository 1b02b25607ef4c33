namespace BrateVia.Models.Interop
{
    /// <summary>
    /// This model is used for the client side rendering in the C# dll.
    /// </summary>
    public class ModelForRender
    {
        public string ActionName { get; set; }

        /// <summary>
        /// A JSON payload whose shape depends on ActionName.
        /// </summary>
        public string JsonIn { get; set; }

        public string Parameter2 { get; set; }
    }
}
