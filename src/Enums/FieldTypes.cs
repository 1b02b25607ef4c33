/*
 * Two field kinds with no attributes, so no CSS mapping.
 */
namespace BrateVia.Enums
{
    public enum FieldTypes
    {
        Data,
        Link
    }
}
