/*
 * Renders HTML fragments for layout, widget, toolbar and menu models. Most of it runs Razor
 * templates through RazorEngine's static Engine.Razor service. InitializeTemplates must run once
 * before any render: it clears old RazorEngine temp folders, then registers and compiles every
 * view under a name-only key, taken either from a folder or from this assembly's embedded
 * resources. Each Render method then looks up its key by name, collects its flags in a
 * DynamicViewBag, and writes the output into a StringBuilder it returns. The External methods skip
 * Razor: they fetch raw HTML through UXProcessor or SYSPROCommunication, translate it, and fill
 * brace placeholders from the model. GenerateModelWithHtml picks a handler by action name and
 * wraps the result in a model.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BrateVia.Serialization;
using System.Linq;
using BrateVia.Models;
using BrateVia.Enums;
using RazorEngine;
using RazorEngine.Templating;
using System.IO;
using BrateVia.Models.Other;
using System.Web;
using BrateVia.Models.Interop;
using BrateVia.Interop;
using BrateVia.Interfaces;
using System.Xml.Linq;
using System.Reflection;

using BrateVia.Models.CardDesign;

namespace BrateVia.Helpers
{
    /// <summary>
    /// Holds all its state in static members, so template registration and the chosen UX processor
    /// are shared by every caller in the process.
    /// </summary>
    public static class HtmlGenerationHelpers
    {
        /// <summary>
        /// Set to true only at the end of a full InitializeTemplates pass. While it is true, later
        /// calls skip the cleanup and loading steps and only replace UXProcessor.
        /// </summary>
        public static Boolean TemplatesLoaded = false;
        /// <summary>
        /// Picks the template source for InitializeTemplates: true reads .cshtml files from
        /// LoadFromFolderPath, false reads embedded resources. It must be set before the first
        /// initialization to have any effect.
        /// </summary>
        public static Boolean LoadFromFolder = false;
        /// <summary>
        /// Read only when LoadFromFolder is true. Only the top level of this folder is scanned, so
        /// it must be set to an existing folder before InitializeTemplates runs.
        /// </summary>
        public static string LoadFromFolderPath { get; set; }
        /// <summary>
        /// Supplies sample HTML files and designer field metadata to the External renderers. It
        /// stays null until InitializeTemplates assigns it, and RenderCardExternal or
        /// RenderTileExternal would then fail on a null reference.
        /// </summary>
        public static IUXHtmlProcessor UXProcessor { get; set; }

        public static void InitializeTemplates()
        {
            // The parameterless overload passes a new MockingScriptingInterface as the processor
            // and otherwise behaves exactly like the overload below.
            InitializeTemplates(new MockingScriptingInterface());
        }

        public static void InitializeTemplates(IUXHtmlProcessor _UXProcessor)
        {
            // The processor is replaced on every call, even when the templates are already loaded.
            // A second call therefore swaps the processor without recompiling anything.
            UXProcessor = _UXProcessor;

            // Guards the expensive loading below so it runs at most once per successful pass. If
            // the folder branch throws, the flag stays false and the next call tries again from
            // the start.
            if (TemplatesLoaded == false)
            {
                System.Diagnostics.Trace.TraceInformation("InitializeTemplates...");                

                // Scans only the immediate subfolders of the system temp path before compiling.
                // Folders whose names begin with "RazorEngine_" are deleted together with
                // everything inside them.
                foreach (var directory in Directory.GetDirectories(Path.GetTempPath()))
                {
                    try
                    {                   
                        if (Path.GetFileName(directory).StartsWith("RazorEngine_"))
                        {
                            Directory.Delete(directory, true);
                        }
                    }
                    catch (Exception aEx)
                    {
                        // A folder that can't be removed is reported on the console and skipped,
                        // so cleanup failures never stop template loading.
                        Console.WriteLine("Error  deleting temp folder '{0}': {1}", directory, aEx.Message);
                    }
                }


                if (LoadFromFolder == true)
                {                    
                    // Directory.GetFiles is not recursive, so templates in subfolders of
                    // LoadFromFolderPath are ignored. This branch has no try/catch, so one
                    // unreadable or uncompilable file aborts the whole initialization.
                    foreach (var cshtmlFile in Directory.GetFiles(LoadFromFolderPath))
                    {
                        // EndsWith here is case-sensitive, so a file named "Widget.CSHTML" is not
                        // loaded.
                        if (cshtmlFile.EndsWith(".cshtml"))
                        {
                            var source = File.ReadAllText(cshtmlFile);
                            // The key name is the file name without its extension. For example,
                            // "Widget.cshtml" becomes "Widget", which is the name RenderWidget
                            // later passes to Engine.Razor.GetKey. A file's name must therefore
                            // match its renderer's key exactly.
                            var aTemplateKey = new NameOnlyTemplateKey(Path.GetFileNameWithoutExtension(cshtmlFile), ResolveType.Global, null);
                            var aTemplateSource = new LoadedTemplateSource(source, null);
                            // The template is added before it is compiled because Compile looks it
                            // up by key. Compiling here, without a model type, moves the first
                            // compile cost to startup.
                            Engine.Razor.AddTemplate(aTemplateKey, aTemplateSource);
                            Engine.Razor.Compile(aTemplateKey);
                        }
                    }
                }
                else
                {
                    // Enumerates the manifest resources of the assembly that contains this class,
                    // which is where the views are embedded when folder loading is off.
                    foreach (var resourceName in Assembly.GetExecutingAssembly().GetManifestResourceNames())
                    {
                        try
                        {
                            // Only resources under the "BrateVia.Views." prefix are treated as
                            // templates. Every other embedded resource is skipped.
                            if (resourceName.StartsWith("BrateVia.Views."))
                            {
                                using (var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName)))
                                {
                                    // Strips the 15-character prefix "BrateVia.Views." and
                                    // everything from the last dot onward. For
                                    // "BrateVia.Views.Widget.cshtml", the last dot is at index 21,
                                    // so Substring(15, 6) gives "Widget". A nested name such as
                                    // "BrateVia.Views.Sub.Widget.cshtml" keeps its inner dot and
                                    // gives "Sub.Widget".
                                    var aTemplateKey = new NameOnlyTemplateKey(resourceName.Substring("BrateVia.Views.".Length, resourceName.LastIndexOf(".") - "BrateVia.Views.".Length), ResolveType.Global, null);
                                    // The whole resource stream is read into memory as the
                                    // template source. The reader is disposed by the using block
                                    // once the template has been added and compiled.
                                    var aTemplateSource = new LoadedTemplateSource(reader.ReadToEnd(), null);
                                    Engine.Razor.AddTemplate(aTemplateKey, aTemplateSource);
                                    Engine.Razor.Compile(aTemplateKey);
                                }
                            }
                        }
                        catch (Exception aEx)
                        {
                            // Unlike the folder branch, a failure here is logged per resource and
                            // the loop continues, so one faulty view does not stop the rest from
                            // loading.
                            Console.WriteLine("Error compiling '{0}': {1}", resourceName, aEx.Message);
                        }
                    }
                }


                System.Diagnostics.Trace.TraceInformation("InitializeTemplates Complete");
                // Set only after both the cleanup and loading steps complete, so a partial pass
                // that threw never marks the templates as loaded.
                TemplatesLoaded = true;
            }
        }

        /// <summary>
        /// Renders the "Widget" template for a generic widget, passing the parent display style,
        /// border, column position and Harmony component list through the view bag. ColumnIndex
        /// defaults to 1 and HarmonyComponents defaults to an empty string.
        /// </summary>
        public static string RenderWidget(Widget modelIn, string SubType, DisplayStyles ParentDisplayStyle = DisplayStyles.Inline, Borders ParentBorderClass = Borders.None, Boolean IsInAppBuilder = false, int ColumnIndex = 1, string HarmonyComponents = "", Boolean IsPreview = false)
        {
            // GetKey builds a key from the name alone. It matches only if InitializeTemplates
            // registered a template under exactly "Widget".
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("Widget");

            StringBuilder aStringBuilder = new StringBuilder();
            // The writer appends straight into aStringBuilder, so the rendered HTML is read back
            // from the builder after the run.
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            // Each value is added under a fixed string key that the template reads from ViewBag.
            // Renaming a key here requires the same change in the view.
            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("SubType", SubType);
            aViewBag.AddValue("ParentDisplayStyle", ParentDisplayStyle);
            aViewBag.AddValue("ParentBorderClass", ParentBorderClass);
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);
            aViewBag.AddValue("ColumnIndex", ColumnIndex);
            aViewBag.AddValue("HarmonyComponents", HarmonyComponents);
            aViewBag.AddValue("IsPreview", IsPreview);

            // The cache lookup includes the model type. On the first render for Widget, RunCompile
            // compiles and caches the template; later renders call Run on the cached version.
            // Every renderer below repeats this pattern with its own key and model type.
            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(Widget)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(Widget), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(Widget), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the full "QueryLayout" page for a MainLayout. Regional number and date formats,
        /// the charset and host settings come from SharedHelpers at call time, not from the model.
        /// </summary>
        public static string RenderQueryLayout(MainLayout modelIn)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("QueryLayout");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            // These values are read from SharedHelpers on every render, so changing them takes
            // effect on the next call without recompiling the template.
            aViewBag.AddValue("DecimalCharacter", SharedHelpers.DecimalCharacter);
            aViewBag.AddValue("ThousandSeperator", SharedHelpers.ThousandSeperator);
            aViewBag.AddValue("DateFormat", SharedHelpers.DateFormat);
            aViewBag.AddValue("Charset", SharedHelpers.Charset);

            // The Harmony address and host flags let the template switch its output depending on
            // whether Harmony is enabled and whether it is hosted in SYSPRO.
            aViewBag.AddValue("HarmonyEnabled", SharedHelpers.HarmonyEnabled);
            aViewBag.AddValue("HarmonyAddress", SharedHelpers.HarmonyAddress);
            aViewBag.AddValue("DebugMode", SharedHelpers.DebugMode);
            aViewBag.AddValue("HostedInSYSPRO", SharedHelpers.HostedInSYSPRO);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(MainLayout)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(MainLayout), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(MainLayout), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Same inputs as RenderQueryLayout but uses the "QueryLayoutBody" template. It also passes
        /// InputMaskEscapeChar, which the full layout does not. GenerateModelWithHtml uses it to
        /// build modal window content.
        /// </summary>
        public static string RenderQueryLayoutBody(MainLayout modelIn)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("QueryLayoutBody");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag(); 
            aViewBag.AddValue("DecimalCharacter", SharedHelpers.DecimalCharacter);
            aViewBag.AddValue("ThousandSeperator", SharedHelpers.ThousandSeperator);
            aViewBag.AddValue("DateFormat", SharedHelpers.DateFormat);
            aViewBag.AddValue("Charset", SharedHelpers.Charset);

            aViewBag.AddValue("HarmonyEnabled", SharedHelpers.HarmonyEnabled);
            aViewBag.AddValue("HarmonyAddress", SharedHelpers.HarmonyAddress);
            aViewBag.AddValue("DebugMode", SharedHelpers.DebugMode);
            aViewBag.AddValue("HostedInSYSPRO", SharedHelpers.HostedInSYSPRO);
            aViewBag.AddValue("InputMaskEscapeChar", SharedHelpers.InputMaskEscapeChar);


            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(MainLayout)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(MainLayout), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(MainLayout), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "VisualBuilder" page. Its view bag is the query layout set plus SilentMode
        /// and InputMaskEscapeChar.
        /// </summary>
        public static string RenderVisualBuilder(MainLayout modelIn)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("VisualBuilder");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("DecimalCharacter", SharedHelpers.DecimalCharacter);
            aViewBag.AddValue("ThousandSeperator", SharedHelpers.ThousandSeperator);
            aViewBag.AddValue("DateFormat", SharedHelpers.DateFormat);
            aViewBag.AddValue("Charset", SharedHelpers.Charset);

            aViewBag.AddValue("HarmonyEnabled", SharedHelpers.HarmonyEnabled);
            aViewBag.AddValue("HarmonyAddress", SharedHelpers.HarmonyAddress);
            aViewBag.AddValue("DebugMode", SharedHelpers.DebugMode);
            aViewBag.AddValue("SilentMode", SharedHelpers.SilentMode);
            aViewBag.AddValue("HostedInSYSPRO", SharedHelpers.HostedInSYSPRO);
            aViewBag.AddValue("InputMaskEscapeChar", SharedHelpers.InputMaskEscapeChar);


            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(MainLayout)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(MainLayout), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(MainLayout), modelIn, aViewBag);
            }

            // Unlike the query layout renderers, this output goes through
            // TranslationHelper.ParseAndTranslate before it is returned, so the caller receives
            // translated HTML.
            return TranslationHelper.ParseAndTranslate(aStringBuilder.ToString());
        }

        /// <summary>
        /// The body counterpart of RenderVisualBuilder. It passes SilentMode but not
        /// InputMaskEscapeChar, and it also translates its output before returning.
        /// </summary>
        public static string RenderVisualBuilderBody(MainLayout modelIn)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("VisualBuilderBody");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("DecimalCharacter", SharedHelpers.DecimalCharacter);
            aViewBag.AddValue("ThousandSeperator", SharedHelpers.ThousandSeperator);
            aViewBag.AddValue("DateFormat", SharedHelpers.DateFormat);
            aViewBag.AddValue("Charset", SharedHelpers.Charset);

            aViewBag.AddValue("HarmonyEnabled", SharedHelpers.HarmonyEnabled);
            aViewBag.AddValue("HarmonyAddress", SharedHelpers.HarmonyAddress);
            aViewBag.AddValue("DebugMode", SharedHelpers.DebugMode);
            aViewBag.AddValue("SilentMode", SharedHelpers.SilentMode);
            aViewBag.AddValue("HostedInSYSPRO", SharedHelpers.HostedInSYSPRO);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(MainLayout)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(MainLayout), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(MainLayout), modelIn, aViewBag);
            }

            return TranslationHelper.ParseAndTranslate(aStringBuilder.ToString());
        }

        /// <summary>
        /// Renders the "IconSelect" template with only the formatting values in the view bag. The
        /// model type is registered as MainLayout but the model passed is null, so the template
        /// must not read from Model.
        /// </summary>
        public static string RenderIconSelection()
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("IconSelect");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("DecimalCharacter", SharedHelpers.DecimalCharacter);
            aViewBag.AddValue("ThousandSeperator", SharedHelpers.ThousandSeperator);
            aViewBag.AddValue("DateFormat", SharedHelpers.DateFormat);
            aViewBag.AddValue("Charset", SharedHelpers.Charset);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(MainLayout)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(MainLayout), null, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(MainLayout), null, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "DataWidget" template. The parameters match RenderWidget, minus the Harmony
        /// and preview flags.
        /// </summary>
        public static string RenderDataWidget(DataWidget modelIn, string SubType, DisplayStyles ParentDisplayStyle = DisplayStyles.Inline, Borders ParentBorderClass = Borders.None, Boolean IsInAppBuilder = false, int ColumnIndex = 1)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("DataWidget");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("SubType", SubType);
            aViewBag.AddValue("ParentDisplayStyle", ParentDisplayStyle);
            aViewBag.AddValue("ParentBorderClass", ParentBorderClass);
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);
            aViewBag.AddValue("ColumnIndex", ColumnIndex);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(DataWidget)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(DataWidget), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(DataWidget), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "EntryDataWidget" template. It differs from RenderDataWidget by also passing
        /// InputMaskEscapeChar first, and by using EntryDataWidget as the type for both the cache
        /// lookup and the run.
        /// </summary>
        public static string RenderEntryDataWidget(DataWidget modelIn, string SubType, DisplayStyles ParentDisplayStyle = DisplayStyles.Inline, Borders ParentBorderClass = Borders.None, Boolean IsInAppBuilder = false, int ColumnIndex = 1)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("EntryDataWidget");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("InputMaskEscapeChar", SharedHelpers.InputMaskEscapeChar);
            aViewBag.AddValue("SubType", SubType);
            aViewBag.AddValue("ParentDisplayStyle", ParentDisplayStyle);
            aViewBag.AddValue("ParentBorderClass", ParentBorderClass);
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);
            aViewBag.AddValue("ColumnIndex", ColumnIndex);



            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(EntryDataWidget)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(EntryDataWidget), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(EntryDataWidget), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "LinkWidget" template. There is no ColumnIndex here, so the template gets
        /// only the subtype, parent style, border and builder flag.
        /// </summary>
        public static string RenderLinkWidget(LinkWidget modelIn, string SubType, DisplayStyles ParentDisplayStyle = DisplayStyles.Inline, Borders ParentBorderClass = Borders.None, Boolean IsInAppBuilder = false)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("LinkWidget");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("SubType", SubType);
            aViewBag.AddValue("ParentDisplayStyle", ParentDisplayStyle);
            aViewBag.AddValue("ParentBorderClass", ParentBorderClass);
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(LinkWidget)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(LinkWidget), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(LinkWidget), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "LayoutWidget" template. Only the builder and preview flags reach the view
        /// bag; all other data comes from the model.
        /// </summary>
        public static string RenderLayoutWidget(LayoutWidget modelIn, Boolean IsInAppBuilder = false, Boolean IsPreview = false)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("LayoutWidget");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);
            aViewBag.AddValue("IsPreview", IsPreview);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(LayoutWidget)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(LayoutWidget), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(LayoutWidget), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "Sparkline" template, whose only view bag value is the builder flag.
        /// </summary>
        public static string RenderSparkLineWidget(Sparkline modelIn, Boolean IsInAppBuilder = false)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("Sparkline");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(Sparkline)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(Sparkline), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(Sparkline), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "Listview" template, whose only view bag value is the builder flag.
        /// </summary>
        public static string RenderListviewWidget(Listview modelIn, bool IsInAppBuilder = false)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("Listview");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(Listview)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(Listview), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(Listview), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the card through the "Card" Razor template. RenderCardExternal instead builds a
        /// card from a sample HTML file.
        /// </summary>
        public static string RenderCardWidget(Card modelIn, Boolean IsInAppBuilder = false)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("Card");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(Card)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(Card), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(Card), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Lets SYSPROCommunication fill in the Harmony widget model before rendering it through
        /// the "HarmonyWidget" template.
        /// </summary>
        public static string RenderHarmonyWidget(HarmonyWidget modelIn, Boolean IsInAppBuilder = false, string HarmonyComponents = "")
        {
            SYSPROCommunication aHelper = new SYSPROCommunication();

            ITemplateKey aTemplateKey = Engine.Razor.GetKey("HarmonyWidget");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);
            aViewBag.AddValue("HarmonyComponents", HarmonyComponents);

            // The returned HTML string is discarded here. The call matters only because modelIn is
            // passed by ref, so any change it makes to the model, or any model it puts in its
            // place, is what the template renders.
            aHelper.GetHarmonyWidgetHtml(modelIn.ComponentId, ref modelIn, HarmonyComponents);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(HarmonyWidget)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(HarmonyWidget), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(HarmonyWidget), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "Row" template. The optional parent layout widget reaches the view under
        /// "ParentWidget" and may be null.
        /// </summary>
        public static string RenderRow(Row modelIn, LayoutWidget ParentWidget = null, Boolean IsInAppBuilder = false, Boolean IsPreview = false)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("Row");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("ParentWidget", ParentWidget);
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);
            aViewBag.AddValue("IsPreview", IsPreview);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(Row)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(Row), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(Row), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "Column" template. HarmonyComponents defaults to null here, not to an empty
        /// string as in RenderWidget, so the view must handle both. ColumnIdPrefix defaults to
        /// empty.
        /// </summary>
        public static string RenderColumn(Column modelIn, Boolean IsInAppBuilder = false, Boolean IsEmpty = false, Boolean IsHidden = false, string HarmonyComponents = null, string ColumnIdPrefix = "")
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("Column");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);
            aViewBag.AddValue("IsEmpty", IsEmpty);
            aViewBag.AddValue("IsHidden", IsHidden);
            aViewBag.AddValue("HarmonyComponents", HarmonyComponents);
            aViewBag.AddValue("ColumnIdPrefix", ColumnIdPrefix);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(Column)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(Column), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(Column), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Builds card HTML without Razor. It loads a sample file named from CardTypeDetail,
        /// translates it, and replaces brace placeholders with values from the model.
        /// </summary>
        public static string RenderCardExternal(Card modelIn)
        {
            System.Diagnostics.Trace.TraceInformation("Loading Card " + modelIn.CardTypeDetail);

            string aCardFile, aFinalHtml = "";
            // The file name is built from the card's detail type. For example, CardTypeDetail
            // "Sales" asks the processor for "UX_CARD_Sales.html" from the SYSPRO instance held in
            // SharedHelpers.
            aCardFile = UXProcessor.RetrieveSamplesFile(SharedHelpers.SYSPROInstance, "UX_CARD_" + modelIn.CardTypeDetail + ".html");

            System.Diagnostics.Trace.TraceInformation("Card loaded " + modelIn.CardTypeDetail);

            // Translation runs before the placeholders are filled, so it sees the raw "{...}"
            // markers rather than model values.
            string aTranslatedCardFile = TranslationHelper.ParseAndTranslate(aCardFile);

            System.Diagnostics.Trace.TraceInformation("Card translated " + modelIn.CardTypeDetail);

            // Each Replace swaps every case-sensitive occurrence. "{backgroundcolor}" ends with
            // its brace, so it can't match inside "{backgroundcoloralternate}", and the
            // replacement order between them doesn't matter. The bind function name swaps hyphens
            // for underscores so it can be used as a script identifier. For example, an Id of
            // "1a2b-3c4d" gives "BindCard1a2b_3c4d".
            aFinalHtml = aTranslatedCardFile.Replace("{modelid}", modelIn.Id.ToString())
                                        .Replace("{cardtype}", modelIn.CardType)
                                        .Replace("{backgroundcolor}", modelIn.BackgroundColor.ToCSSClass())
                                        .Replace("{backgroundcoloralternate}", modelIn.BackgroundColor.ToAlternateCSSClass())
                                        .Replace("{foregroundcolor}", modelIn.Details.Color.ToAlternateCSSClass())
                                        .Replace("{bindfunctionname}", "BindCard" + modelIn.Id.ToString().Replace("-", "_"));




            System.Diagnostics.Trace.TraceInformation("Finished loading Card " + modelIn.CardTypeDetail);
            return aFinalHtml;

        }

        /// <summary>
        /// The external Harmony counterpart. It takes the HTML returned by GetHarmonyWidgetHtml,
        /// translates it, and fills placeholders, with no Razor template involved.
        /// </summary>
        public static string RenderHarmonyWidgetExternal(HarmonyWidget modelIn, string HarmonyComponents = "")
        {
            SYSPROCommunication aHelper = new SYSPROCommunication();            
            // modelIn is passed by ref, so the placeholder values read below come from the model
            // as it stands after this call.
            string aHarmonyComponentHtml = aHelper.GetHarmonyWidgetHtml(modelIn.ComponentId, ref modelIn, HarmonyComponents);
                        
            string aTranslatedComponentHtml = TranslationHelper.ParseAndTranslate(aHarmonyComponentHtml);

            // Both the name and the description placeholders are filled from ComponentName. The
            // bind function name is used exactly as the model holds it, with no hyphen handling.
            return aTranslatedComponentHtml.Replace("{modelid}", modelIn.Id.ToString())
                                        .Replace("{harmonywidgetname}", modelIn.ComponentName)
                                        .Replace("{harmonywidgetdescription}", modelIn.ComponentName)                                       
                                        .Replace("{backgroundcolor}", modelIn.BackgroundColor.ToCSSClass())
                                        .Replace("{backgroundcoloralternate}", modelIn.BackgroundColor.ToAlternateCSSClass())
                                        .Replace("{foregroundcolor}", modelIn.Details.Color.ToAlternateCSSClass())
                                        .Replace("{bindfunctionname}", modelIn.BindFunctionName);
            
        }

        /// <summary>
        /// Builds tile HTML from a sample file named "UX_TILE_" + TileType + ".html". In the app
        /// builder, it also looks up the tile's description and category in the designer field
        /// metadata.
        /// </summary>
        public static string RenderTileExternal(Tile modelIn, Boolean IsInAppBuilder)
        {
            System.Diagnostics.Trace.TraceInformation("Loading Tile " + modelIn.TileType);

            string aTileHtml;
            aTileHtml = UXProcessor.RetrieveSamplesFile(SharedHelpers.SYSPROInstance, "UX_TILE_" + modelIn.TileType + ".html");

            System.Diagnostics.Trace.TraceInformation("Tile loaded " + modelIn.TileType);

            // Translation again runs before the placeholders are filled, so the model values
            // inserted below are never translated.
            aTileHtml = TranslationHelper.ParseAndTranslate(aTileHtml);

            System.Diagnostics.Trace.TraceInformation("Tile translated " + modelIn.TileType);

            // Outside the builder, the loading placeholder shows "Loading..." and the type name
            // placeholder shows TileTypeName.
            string aTileDescription = "Loading...";
            string aTileCategory = modelIn.TileTypeName;

            // In the builder, the defaults become the type name and "No metadata found". They are
            // replaced only when matching metadata is found.
            if (IsInAppBuilder)
            {
                aTileDescription = modelIn.TileTypeName;
                aTileCategory = "No metadata found";
                
                try
                {
                    // Parses the XML from GetVisualDesignerFields and follows
                    // Fields/TilesAvailable/Tile, keeping the tiles whose Name equals TileTypeName
                    // exactly. A missing element along that path throws and is caught below.
                    IEnumerable<XElement> aTileMetadataFields = XDocument.Parse(UXProcessor.GetVisualDesignerFields()).Element("Fields").Element("TilesAvailable").Elements("Tile").Where(item => item.Element("Name").Value == modelIn.TileTypeName);

                    // When several tiles share the name, the first one's Description and Category
                    // win. With no match, the builder defaults stay.
                    if (aTileMetadataFields.Count() > 0)
                    {
                        aTileDescription = aTileMetadataFields.First().Element("Description").Value;
                        aTileCategory = aTileMetadataFields.First().Element("Category").Value;
                    }
                }
                catch (Exception aEx)
                {
                    // Parse errors or missing elements are logged, and the tile still renders with
                    // its default description and category.
                    LogHelper.LogMessage("Error loading metadata for tile '" + modelIn.TileTypeName + "': " + aEx.Message);
                }
            }


            // "{loadingholder}" receives the description and "{tiletypename}" receives the
            // category computed above.
            aTileHtml = aTileHtml.Replace("{loadingholder}", aTileDescription);
            aTileHtml = aTileHtml.Replace("{tiletypename}", aTileCategory);

            // "{tiletypedetail}" is replaced before "{tiletype}". The closing brace also keeps
            // "{tiletype}" from matching inside "{tiletypeicon}" or "{tiletypeiconcolor}".
            aTileHtml = aTileHtml.Replace("{tiletypedetail}", modelIn.TileTypeDetail);
            aTileHtml = aTileHtml.Replace("{tiletype}", modelIn.TileType);
            aTileHtml = aTileHtml.Replace("{tiletypeicon}", modelIn.TileTypeIcon);
            aTileHtml = aTileHtml.Replace("{tiletypeiconcolor}", modelIn.TileTypeIconColor.ToAlternateCSSClass());
            aTileHtml = aTileHtml.Replace("{parentfieldpath}", modelIn.ParentFieldPath);
            aTileHtml = aTileHtml.Replace("{backgroundcolor}", modelIn.BackgroundColor.ToCSSClass());
            aTileHtml = aTileHtml.Replace("{backgroundcoloralternate}", modelIn.BackgroundColor.ToAlternateCSSClass());
            aTileHtml = aTileHtml.Replace("{foregroundcolor}", modelIn.Details.Color.ToAlternateCSSClass());
            // Unlike the card's bind name, the hyphens are removed rather than replaced. For
            // example, an Id of "1a2b-3c4d" gives "BindTile1a2b3c4d".
            aTileHtml = aTileHtml.Replace("{bindfunctionname}", "BindTile" + modelIn.Id.ToString().Replace("-", ""));

            System.Diagnostics.Trace.TraceInformation("Finished loading Tile " + modelIn.TileType);

            return aTileHtml;
        }

        /// <summary>
        /// Renders the "Tile" Razor template after giving the tile a fresh element id. This changes
        /// the caller's model.
        /// </summary>
        public static string RenderTileWidget(Tile modelIn, Boolean IsInAppBuilder = false)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("Tile");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);

            // The old TileTypeDetail is moved into TileTypeName first. Rendering the same model
            // twice therefore leaves the first render's generated "TILE_" id in TileTypeName.
            modelIn.TileTypeName = modelIn.TileTypeDetail;

            // A new GUID without hyphens gives a 32-hex-digit suffix, so the detail becomes
            // something like "TILE_3f2504e04f8941d39a0c0305e82c3301", unique to this render.
            modelIn.TileTypeDetail = "TILE_" + GetUniqueId().Replace("-", "");

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(Tile)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(Tile), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(Tile), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "DesignerTags" template from view bag values alone. ParentSection defaults
        /// to "Row" and DisplayStyle to Inline.
        /// </summary>
        public static string RenderDesignerTags(Boolean IsInAppBuilder = false, string ParentSection= "Row", DisplayStyles DisplayStyle = DisplayStyles.Inline)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("DesignerTags");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);
            aViewBag.AddValue("ParentSection", ParentSection);
            aViewBag.AddValue("DisplayStyle", DisplayStyle);


            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(Card)) == false)
            {
                // No model type and no model are passed, so the template can read only the three
                // view bag values.
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, null, null, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, null, null, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "StaticElement" template, whose only view bag value is the builder flag.
        /// </summary>
        public static string RenderStaticElement(StaticElement modelIn, Boolean IsInAppBuilder = false)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("StaticElement");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(StaticElement)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(StaticElement), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(StaticElement), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "GridList" template with the builder and preview flags.
        /// </summary>
        public static string RenderGridList(GridList modelIn, Boolean IsInAppBuilder = false, Boolean IsPreview = false)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("GridList");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);
            aViewBag.AddValue("IsPreview", IsPreview);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(GridList)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(GridList), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(GridList), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "ButtonWidget" template. Besides the two flags, it passes the parent display
        /// style, which defaults to Inline.
        /// </summary>
        public static string RenderButtonWidget(ButtonWidget modelIn, Boolean IsInAppBuilder = false, Boolean IsPreview = false, DisplayStyles ParentDisplayStyle = DisplayStyles.Inline)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("ButtonWidget");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);
            aViewBag.AddValue("IsPreview", IsPreview);
            aViewBag.AddValue("ParentDisplayStyle", ParentDisplayStyle);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(ButtonWidget)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(ButtonWidget), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(ButtonWidget), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "OffCanvas" template for a whole MainLayout. The Harmony component list
        /// defaults to null.
        /// </summary>
        public static string RenderOffCanvas(MainLayout modelIn, Boolean IsInAppBuilder = false, Boolean IsPreview = false, string HarmonyComponents = null)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("OffCanvas");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);
            aViewBag.AddValue("IsPreview", IsPreview);
            aViewBag.AddValue("HarmonyComponents", HarmonyComponents);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(MainLayout)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(MainLayout), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(MainLayout), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "PopupDialog" template with the builder and preview flags.
        /// GenerateModelWithHtml builds popup dialog models itself instead of calling this.
        /// </summary>
        public static string RenderPopupDialog(PopupDialog modelIn, Boolean IsInAppBuilder = false, Boolean IsPreview = false)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("PopupDialog");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);
            aViewBag.AddValue("IsPreview", IsPreview);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(PopupDialog)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(PopupDialog), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(PopupDialog), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "Toolbar" template after letting the toolbar add its designer button based
        /// on the builder, off-canvas and help tour flags.
        /// </summary>
        public static string RenderToolbar(Toolbar modelIn, Boolean IsInAppBuilder = false, Boolean IsOffCanvas = false, string ChildColumnPrefix = "", Boolean HasHelpTourContent = false)
        {
            // Runs before rendering and changes the caller's toolbar, so whatever it adds is
            // visible to the template. Every call on the same toolbar invokes it again.
            modelIn.AddDesignerButton(IsInAppBuilder, IsOffCanvas, HasHelpTourContent);
           
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("Toolbar");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);
            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);
            aViewBag.AddValue("IsOffCanvas", IsOffCanvas);
            aViewBag.AddValue("ChildColumnPrefix", ChildColumnPrefix);
            aViewBag.AddValue("HasHelpTourContent", HasHelpTourContent);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(Toolbar)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(Toolbar), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(Toolbar), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders one "ToolbarWidget". The optional containing dropdown may be null.
        /// </summary>
        public static string RenderToolbarWidget(ToolbarWidget modelIn, ToolbarDropdown ParentWidget = null, Boolean IsInAppBuilder = false)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("ToolbarWidget");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            // The parameter named ParentWidget is stored under the view bag key "ParentDropdown",
            // and the template must read it by that key.
            aViewBag.AddValue("ParentDropdown", ParentWidget);
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(ToolbarWidget)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(ToolbarWidget), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(ToolbarWidget), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "ToolbarDropdown" template, whose only view bag value is the builder flag.
        /// </summary>
        public static string RenderToolbarDropdown(ToolbarDropdown modelIn, Boolean IsInAppBuilder = false)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("ToolbarDropdown");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(ToolbarDropdown)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(ToolbarDropdown), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(ToolbarDropdown), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "CardLayout" template, whose only view bag value is the builder flag.
        /// </summary>
        public static string RenderCardLayout(CardLayout modelIn, Boolean IsInAppBuilder = false)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("CardLayout");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();
            aViewBag.AddValue("IsInAppBuilder", IsInAppBuilder);

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(CardLayout)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(CardLayout), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(CardLayout), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders the "WebContextMenu" template. The view bag stays empty, so all content comes
        /// from the menu model. GenerateModelWithHtml calls it for "showContextMenu".
        /// </summary>
        public static string RenderContextMenu(WebContextMenu modelIn)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("WebContextMenu");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(WebContextMenu)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(WebContextMenu), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(WebContextMenu), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Renders a single "WebContextMenuItem" with an empty view bag.
        /// </summary>
        public static string RenderContextMenuItem(WebContextMenuItem modelIn)
        {
            ITemplateKey aTemplateKey = Engine.Razor.GetKey("WebContextMenuItem");

            StringBuilder aStringBuilder = new StringBuilder();
            StringWriter aStringWriter = new StringWriter(aStringBuilder);

            DynamicViewBag aViewBag = new DynamicViewBag();

            if (Engine.Razor.IsTemplateCached(aTemplateKey, typeof(WebContextMenuItem)) == false)
            {
                Engine.Razor.RunCompile(aTemplateKey, aStringWriter, typeof(WebContextMenuItem), modelIn, aViewBag);
            }
            else
            {
                Engine.Razor.Run(aTemplateKey, aStringWriter, typeof(WebContextMenuItem), modelIn, aViewBag);
            }

            return aStringBuilder.ToString();
        }

        /// <summary>
        /// Chooses a handler by exact, case-sensitive ActionName and returns a model carrying HTML
        /// or serialized content. Which of JsonIn and Parameter2 holds the payload depends on the
        /// action. Any other name returns null.
        /// </summary>
        public static ModelWithHtmlContent GenerateModelWithHtml(string ActionName, string JsonIn, string Parameter2)
        {
            SerializationHelper aSerializer = new SerializationHelper();

            if (ActionName == "showContextMenu")
            {
                string aTopPosition = "0";
                string aLeftPosition = "0";

                // Parameter2 is read as "top,left". For example, "120,45" gives top "120" and left
                // "45"; "1,2,3" uses the first two parts; a single value or null keeps both at
                // "0".
                if (!String.IsNullOrEmpty(Parameter2) && Parameter2.Split(',').Length > 1)
                {
                    aTopPosition = Parameter2.Split(',')[0];
                    aLeftPosition = Parameter2.Split(',')[1];
                }

                ContextMenuModel aContextMenuModel = new ContextMenuModel();
                WebContextMenu theObject = aSerializer.Deserialize<WebContextMenu>(JsonIn);

                aContextMenuModel.HtmlContent = HtmlGenerationHelpers.RenderContextMenu(theObject);
                // The top value is stored in LocationX and the left value in LocationY. int.Parse
                // throws a FormatException for text such as "12.5" or an empty part like ",45".
                aContextMenuModel.LocationX = int.Parse(aTopPosition);
                aContextMenuModel.LocationY = int.Parse(aLeftPosition);

                return aContextMenuModel;
            }
            else if (ActionName == "showPopupDialog")
            {
                // For this action the dialog JSON comes from Parameter2, not JsonIn. The dialog is
                // wrapped in a PopupDialogModel without any Razor rendering here.
                PopupDialog theObject = aSerializer.Deserialize<PopupDialog>(Parameter2);

                PopupDialogModel aModel = new PopupDialogModel(theObject);
                return aModel;
            }
            else if (ActionName == "showTaskDialog")
            {
                PopupDialog theObject = aSerializer.Deserialize<PopupDialog>(Parameter2);
                TaskDialogModel aModel = new TaskDialogModel(theObject);

                ModelWithHtmlContent aResult = new ModelWithHtmlContent();
                // The task dialog is returned as serialized text in HtmlContent, not as rendered
                // HTML.
                aResult.HtmlContent = aSerializer.Serialize(aModel);

                return aResult;
            }
            else if (ActionName == "showModalWindow")
            {
                ModalWindowModel aModel = new ModalWindowModel();
                aModel.DivId = "ModalDiv";
                // Each call gives the modal a new GUID id, while the container id is always
                // "ModalDiv".
                aModel.ModalId = Guid.NewGuid().ToString();

                // For this action JsonIn is a file path, not JSON. The file's text is read and
                // deserialized into a MainLayout, whose body HTML goes into the modal model.
                string aJsonFile = System.IO.File.ReadAllText(JsonIn);
                MainLayout aLayout = aSerializer.Deserialize<MainLayout>(aJsonFile);
                aModel.HtmlContent = HtmlGenerationHelpers.RenderQueryLayoutBody(aLayout);
                return aModel;
            }

            // Reached for any ActionName not matched above, so callers must handle a null result.
            return null;
        }

        /// <summary>
        /// Returns Guid.NewGuid in its default 36-character form, with four hyphens. Callers that
        /// need an identifier-like string, such as RenderTileWidget, strip the hyphens to get 32
        /// hex digits.
        /// </summary>
        public static string GetUniqueId()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
