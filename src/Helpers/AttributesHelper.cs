/*
 * Maps enum values to CSS class strings read from a CSSClass attribute on the enum member, falling
 * back to the member's name when the attribute is absent, and builds numbered style class names
 * from integers. All five enum extensions use the same reflection lookup and differ only in which
 * CSSClass getter they return.
 */
using System;
using System.Reflection;
using System.Web;
using BrateVia.Attributes;

namespace BrateVia.Helpers
{
    public static class AttributesHelperExtension
    {
        public static string ToCSSClass(this Enum value)
        {
            // The field is looked up by the value's name, so a value with no matching named member
            // (such as an undefined number or a flags combination) makes GetField return null and
            // the call throws a NullReferenceException; only the first attribute found is used.
            CSSClass[] attributes = (CSSClass[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(CSSClass), false);
            return attributes.Length > 0 ? attributes[0].GetClass() : value.ToString();
        }

        public static string ToAlternateCSSClass(this Enum value)
        {
            CSSClass[] attributes = (CSSClass[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(CSSClass), false);
            return attributes.Length > 0 ? attributes[0].GetSecondClass() : value.ToString();
        }
            
        public static string ToRawStyle(this Enum value)
        {
            CSSClass[] attributes = (CSSClass[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(CSSClass), false);
            return attributes.Length > 0 ? attributes[0].GetThirdClass() : value.ToString();
        }
        public static string ToFourthClass(this Enum value)
        {
            CSSClass[] attributes = (CSSClass[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(CSSClass), false);
            return attributes.Length > 0 ? attributes[0].GetFourthClass() : value.ToString();
        }

        public static string ToFullCSSClass(this Enum value)
        {
            CSSClass[] attributes = (CSSClass[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(CSSClass), false);
            return attributes.Length > 0 ? attributes[0].GetAllClasses() : value.ToString();
        }
    }

    public static class CSSClassHelpers
    {
        public static string GetPrimaryStyleClass(int PrimaryStyle)
        {
            // For example, 3 gives "syspro-primarystyle-3"; negative numbers keep their minus
            // sign.
            return "syspro-primarystyle-" + PrimaryStyle.ToString();
        }
        public static string GetSecondaryStyleClass(int SecondaryStyle)
        {
            return "syspro-secondarystyle-" + SecondaryStyle.ToString();
        }
    }
}
