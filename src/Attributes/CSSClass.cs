/*
 * Attributes that tag enum members with up to four CSS strings, or with one HTML input type
 * string. Each class keeps its constructor arguments and hands them back unchanged through
 * getters.
 */
namespace BrateVia.Attributes
{
    public class CSSClass : System.Attribute 
    {
        string _ClassName;
        string _SecondaryClassName;
        string _TertiaryAttribute;
        string _QuaternaryAttribute;

        /// <summary>
        /// Only ClassName is required. The other three default to empty strings, so a getter for an
        /// unset slot returns "" rather than null.
        /// </summary>
        public CSSClass(string ClassName, string SecondaryClassName = "", string TertiaryAttribute = "", string QuaternaryAttribute = "")
        {
            _ClassName = ClassName;
            _SecondaryClassName = SecondaryClassName;
            _TertiaryAttribute = TertiaryAttribute;
            _QuaternaryAttribute = QuaternaryAttribute;
        }

        public string GetClass()
        {
            return _ClassName;
        }

        public string GetSecondClass()
        {
            return _SecondaryClassName;
        }

        public string GetThirdClass()
        {
            return _TertiaryAttribute;
        }

        public string GetFourthClass()
        {
            return _QuaternaryAttribute;
        }


        /// <summary>
        /// Joins all four slots with single spaces, even the empty ones. For example,
        /// CSSClass("text-left", "pull-left") gives "text-left pull-left  ", with two trailing
        /// spaces.
        /// </summary>
        public string GetAllClasses()
        {
            return _ClassName + " " + _SecondaryClassName +  " " + _TertiaryAttribute +  " " + _QuaternaryAttribute;
        }
    }

    public class HtmlInputType : System.Attribute
    {
        string _InputType;
        public HtmlInputType(string InputType)
        {
            _InputType = InputType;
        }

        public string GetInputType()
        {
            return _InputType;
        }
    }
    
}
