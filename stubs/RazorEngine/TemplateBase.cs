// Stand-in for the RazorEngine template package: the base class every compiled view derives
// from. Code output is HTML-encoded unless it comes through Raw.
using System;
using System.IO;
using System.Net;

namespace RazorEngine.Templating
{
    public class RawString
    {
        private readonly string Value;

        public RawString(string Value)
        {
            this.Value = Value;
        }

        public override string ToString()
        {
            return Value;
        }
    }

    public abstract class TemplateBase<T>
    {
        public T Model { get; set; }

        public dynamic ViewBag { get; set; }

        public TextWriter Output { get; set; }

        public abstract void Execute();

        public RawString Raw(string Html)
        {
            return new RawString(Html);
        }

        public void Write(object Value)
        {
            WriteTo(Output, Value);
        }

        public void WriteLiteral(string Literal)
        {
            Output.Write(Literal);
        }

        public void WriteTo(TextWriter Writer, object Value)
        {
            if (Value is RawString)
                Writer.Write(Value.ToString());
            else if (Value != null)
                Writer.Write(WebUtility.HtmlEncode(Value.ToString()));
        }

        public void WriteLiteralTo(TextWriter Writer, string Literal)
        {
            Writer.Write(Literal);
        }

        /// <summary>
        /// Razor passes each part of an attribute as Tuple(Tuple(prefix, position), Tuple(value,
        /// position), isLiteral). An attribute made of one code part that is null or false is left
        /// out, and one that is true is written with its own name as the value.
        /// </summary>
        public void WriteAttribute(string Name, Tuple<string, int> Prefix, Tuple<string, int> Suffix, params object[] Parts)
        {
            WriteAttributeTo(Output, Name, Prefix, Suffix, Parts);
        }

        public void WriteAttributeTo(TextWriter Writer, string Name, Tuple<string, int> Prefix, Tuple<string, int> Suffix, params object[] Parts)
        {
            if (Parts.Length == 1)
            {
                dynamic Only = Parts[0];
                object Value = Only.Item2.Item1;
                if (!Only.Item3 && (Value == null || false.Equals(Value)))
                    return;
                if (!Only.Item3 && true.Equals(Value))
                {
                    Writer.Write(Prefix.Item1 + Name + Suffix.Item1);
                    return;
                }
            }
            Writer.Write(Prefix.Item1);
            foreach (dynamic Part in Parts)
            {
                Writer.Write(Part.Item1.Item1);
                if (Part.Item3)
                    Writer.Write((string)Part.Item2.Item1);
                else
                    WriteTo(Writer, (object)Part.Item2.Item1);
            }
            Writer.Write(Suffix.Item1);
        }
    }
}
