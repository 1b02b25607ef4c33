/*
 * Grid column classes. One CSSClass string may hold several classes. For example, Narrow is six of
 * twelve columns from small screens up and full width on extra-small screens.
 */
using BrateVia.Attributes;


namespace BrateVia.Enums
{
    public enum ResponsiveStyles
    {
        [CSSClass("col-xs-12")]
        Wide,
        [CSSClass("col-sm-6 col-xs-12")]
        Narrow,
        [CSSClass("col-sm-8 col-xs-12")]
        Squashed,
        [CSSClass("col-sm-4 col-xs-12")]
        Even,
        [CSSClass("col-xs-6")]
        ExtraSmallSix,
        [CSSClass("col-xs-4")]
        ExtraSmallFour,
        [CSSClass("col-sm-3")]
        SmallThree,
        [CSSClass("col-xs-8")]
        ThreeQuarters
    }
}
