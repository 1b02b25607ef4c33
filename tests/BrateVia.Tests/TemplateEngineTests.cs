/*
 * Tests Razor rendering through one helper that registers a template under a global name-only key,
 * compiles it, and writes its output into a string. The first test covers model members, a
 * view-bag value, HTML encoding, Raw output, a loop and caching. The second covers rendering with
 * no model type, and a compile failure whose message names both the template and the missing
 * member.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BrateVia.Models;
using RazorEngine;
using RazorEngine.Templating;
using Xunit;

namespace BrateVia.Tests
{
    public class TemplateEngineTests
    {
        static string Render(string Name, string Source, Type ModelType, object Model, DynamicViewBag ViewBag)
        {
            var Key = new NameOnlyTemplateKey(Name, ResolveType.Global, null);
            Engine.Razor.AddTemplate(Key, new LoadedTemplateSource(Source, null));
            Engine.Razor.Compile(Key);
            var Output = new StringBuilder();
            // RunCompile is used when nothing is cached for this name and model type; otherwise
            // Run reuses the compiled entry.
            if (Engine.Razor.IsTemplateCached(Engine.Razor.GetKey(Name), ModelType) == false)
                Engine.Razor.RunCompile(Engine.Razor.GetKey(Name), new StringWriter(Output), ModelType, Model, ViewBag);
            else
                Engine.Razor.Run(Engine.Razor.GetKey(Name), new StringWriter(Output), ModelType, Model, ViewBag);
            return Output.ToString();
        }

        [Fact]
        public void RendersModelViewBagEncodingRawAttributesAndLoops()
        {
            var Column = new Column();
            Column.AddWidget(new DataWidget { FieldName = "A<b>" });
            Column.AddWidget(new DataWidget { FieldName = "C" });
            var ViewBag = new DynamicViewBag();
            ViewBag.AddValue("IsInAppBuilder", true);

            string Html = Render("TestColumn",
                "@using BrateVia.Models\n<div id=\"col-@Model.Index\" checked=\"@ViewBag.IsInAppBuilder\">@foreach (var w in Model.Widgets) {<span class=\"w @(((DataWidget)w).FieldName)\">@(((DataWidget)w).FieldName)</span>}@Raw(\"<i>raw</i>\")</div>",
                typeof(Column), Column, ViewBag);

            // The field name "A<b>" is encoded in both the attribute and the content, Raw output
            // passes through unencoded, and true renders as checked="checked".
            Assert.Equal("<div id=\"col-0\" checked=\"checked\"><span class=\"w A&lt;b&gt;\">A&lt;b&gt;</span><span class=\"w C\">C</span><i>raw</i></div>", Html);
            Assert.True(Engine.Razor.IsTemplateCached(Engine.Razor.GetKey("TestColumn"), typeof(Column)));
        }

        [Fact]
        public void RendersWithoutModelTypeAndReportsCompileErrors()
        {
            var ViewBag = new DynamicViewBag();
            ViewBag.AddValue("ParentSection", "Row");
            Assert.Equal("<p>Row</p>", Render("TestTags", "<p>@ViewBag.ParentSection</p>", null, null, ViewBag));

            // The compile step throws for a member that Column lacks, so Render never reaches the
            // run.
            var Error = Assert.Throws<InvalidOperationException>(() => Render("TestBroken", "<p>@Model.NoSuchMember</p>", typeof(Column), new Column(), ViewBag));
            Assert.Contains("TestBroken", Error.Message);
            Assert.Contains("NoSuchMember", Error.Message);
        }
    }
}
