/*
 * Row layout modes that carry no attributes, so no CSS mapping.
 */
namespace BrateVia.Enums
{
    public enum RowStyles
    {
        Inline,
        Marquee,
        ListView
    }
}
