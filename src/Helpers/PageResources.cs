using System.IO;

namespace BrateVia.Helpers
{
    /// <summary>
    /// The page script and style that the page views write into their pages, kept once as the
    /// embedded resources BrateVia.Scripts.&lt;Name&gt;.
    /// </summary>
    public static class PageResources
    {
        public static string Read(string Name)
        {
            using (var Reader = new StreamReader(typeof(PageResources).Assembly.GetManifestResourceStream("BrateVia.Scripts." + Name)))
            {
                return Reader.ReadToEnd();
            }
        }
    }
}
