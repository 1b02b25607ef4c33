// Stand-in for the RazorEngine template package, which no registry here serves. It parses each
// template with the served Razor parser (System.Web.Razor), compiles the generated class with
// CodeDom and caches it per template and model type.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Razor;
using Microsoft.CSharp;
using RazorEngine.Templating;

namespace RazorEngine
{
    public static class Engine
    {
        public static readonly RazorEngineService Razor = new RazorEngineService();
    }

    public class RazorEngineService
    {
        private readonly Dictionary<string, string> Sources = new Dictionary<string, string>();
        private readonly Dictionary<string, Type> Compiled = new Dictionary<string, Type>();

        public void AddTemplate(ITemplateKey Key, ITemplateSource Source)
        {
            lock (this)
            {
                Sources[Key.Name] = Source.Template;
            }
        }

        public ITemplateKey GetKey(string Name)
        {
            return new NameOnlyTemplateKey(Name, ResolveType.Global, null);
        }

        public bool IsTemplateCached(ITemplateKey Key, Type ModelType)
        {
            lock (this)
            {
                return Compiled.ContainsKey(CacheKey(Key, ModelType));
            }
        }

        public void Compile(ITemplateKey Key)
        {
            GetTemplateType(Key, null);
        }

        public void RunCompile(ITemplateKey Key, TextWriter Writer, Type ModelType, object Model, DynamicViewBag ViewBag)
        {
            Run(Key, Writer, ModelType, Model, ViewBag);
        }

        /// <summary>
        /// Run compiles the template on first use when it is not cached yet. RazorEngine's Run
        /// instead throws for a template that was never compiled and expects RunCompile or Compile
        /// to come first.
        /// </summary>
        public void Run(ITemplateKey Key, TextWriter Writer, Type ModelType, object Model, DynamicViewBag ViewBag)
        {
            dynamic Template = Activator.CreateInstance(GetTemplateType(Key, ModelType));
            Template.Model = (dynamic)Model;
            Template.ViewBag = ViewBag ?? new DynamicViewBag();
            Template.Output = Writer;
            Template.Execute();
        }

        private static string CacheKey(ITemplateKey Key, Type ModelType)
        {
            return Key.Name + "|" + (ModelType == null ? "dynamic" : ModelType.FullName);
        }

        private Type GetTemplateType(ITemplateKey Key, Type ModelType)
        {
            lock (this)
            {
                Type Result;
                if (!Compiled.TryGetValue(CacheKey(Key, ModelType), out Result))
                {
                    Result = CompileTemplate(Key.Name, ModelType);
                    Compiled[CacheKey(Key, ModelType)] = Result;
                }
                return Result;
            }
        }

        private Type CompileTemplate(string Name, Type ModelType)
        {
            string Source;
            if (!Sources.TryGetValue(Name, out Source))
                throw new InvalidOperationException("No template was added under the name '" + Name + "'.");

            string ClassName = "Template_" + Guid.NewGuid().ToString("N");
            RazorEngineHost Host = new RazorEngineHost(new CSharpRazorCodeLanguage());
            Host.DefaultNamespace = "RazorEngine.Compiled";
            Host.DefaultClassName = ClassName;
            Host.DefaultBaseClass = "RazorEngine.Templating.TemplateBase<" + (ModelType == null ? "dynamic" : ModelType.FullName.Replace('+', '.')) + ">";
            foreach (string Namespace in new[] { "System", "System.Collections.Generic", "System.Linq" })
                Host.NamespaceImports.Add(Namespace);

            GeneratorResults Generated = new RazorTemplateEngine(Host).GenerateCode(new StringReader(Source));
            if (!Generated.Success)
                throw new InvalidOperationException("Template '" + Name + "' could not be parsed: " + string.Join("; ", Generated.ParserErrors.Select(e => e.ToString())));

            using (CSharpCodeProvider Provider = new CSharpCodeProvider())
            {
                StringWriter Code = new StringWriter();
                Provider.GenerateCodeFromCompileUnit(Generated.GeneratedCode, Code, new CodeGeneratorOptions());

                CompilerParameters Parameters = new CompilerParameters { GenerateInMemory = true };
                Parameters.ReferencedAssemblies.AddRange(References(ModelType));
                CompilerResults Results = Provider.CompileAssemblyFromSource(Parameters, Code.ToString());
                if (Results.Errors.HasErrors)
                    throw new InvalidOperationException("Template '" + Name + "' does not compile: " + string.Join("; ", Results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => "line " + e.Line + ": " + e.ErrorText)));

                return Results.CompiledAssembly.GetType("RazorEngine.Compiled." + ClassName);
            }
        }

        /// <summary>
        /// Every assembly loaded from a file (the caller's, the model types' and their
        /// dependencies), one per simple name, with System.Core and Microsoft.CSharp for dynamic.
        /// </summary>
        private static string[] References(Type ModelType)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Concat(new[] { typeof(Enumerable).Assembly, typeof(Microsoft.CSharp.RuntimeBinder.Binder).Assembly, typeof(Engine).Assembly })
                .Concat(ModelType == null ? new Assembly[0] : new[] { ModelType.Assembly })
                .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location))
                .GroupBy(a => a.GetName().Name)
                .Select(g => g.First().Location)
                .ToArray();
        }
    }
}
