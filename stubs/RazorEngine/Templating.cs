// Stand-in for the RazorEngine template package's keys, sources and view bag, which no registry
// here serves: only the members the control's rendering code calls.
using System.Collections.Generic;
using System.Dynamic;

namespace RazorEngine.Templating
{
    public enum ResolveType
    {
        Global
    }

    public interface ITemplateKey
    {
        string Name { get; }
    }

    public class NameOnlyTemplateKey : ITemplateKey
    {
        public NameOnlyTemplateKey(string Name, ResolveType ResolveType, ITemplateKey Context)
        {
            this.Name = Name;
        }

        public string Name { get; private set; }
    }

    public interface ITemplateSource
    {
        string Template { get; }
    }

    public class LoadedTemplateSource : ITemplateSource
    {
        public LoadedTemplateSource(string Template, string TemplateFile)
        {
            this.Template = Template;
        }

        public string Template { get; private set; }
    }

    /// <summary>
    /// Values added by name and read back as dynamic members; a name never added reads as null.
    /// </summary>
    public class DynamicViewBag : DynamicObject
    {
        private readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void AddValue(string Name, object Value)
        {
            Values[Name] = Value;
        }

        public override bool TryGetMember(GetMemberBinder Binder, out object Result)
        {
            Values.TryGetValue(Binder.Name, out Result);
            return true;
        }
    }
}
