/*
 * Extension methods that return the DisplayColors member one, two or three positions further on,
 * by adding the offset to the enum's underlying number.
 */
using BrateVia.Enums;

namespace BrateVia.Helpers
{
    public static class ComplementaryColorHelper
    {
        public static DisplayColors GetComplementaryColor1(this DisplayColors value)
        {
            return value + 1;
        }

        public static DisplayColors GetComplementaryColor2(this DisplayColors value)
        {
            return value + 2;
        }

        public static DisplayColors GetComplementaryColor3(this DisplayColors value)
        {
            return value + 3;
        }
    }
}
