/*
 * Display modes that carry no attributes, so no CSS mapping.
 */
namespace BrateVia.Enums
{
    public enum DisplayStyles
    {
        Inline,
        Listview,
        Carousel,
        LinkListview,
        Tiles,
        EntryForm,
        Heading,
        Toolbar,
        GridList
    }
}
