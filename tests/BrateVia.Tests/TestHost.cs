using System;
using System.IO;
using BrateVia.Helpers;
using BrateVia.Interop;
using BrateVia.Models.Interop;
using BrateVia.Processing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrateVia.Tests
{
    /// <summary>
    /// Does the host's part for the tests: a control whose settings request is answered with a
    /// settings file, and whose other callbacks are recorded.
    /// </summary>
    public static class TestHost
    {
        public static string Root = FindRoot();

        public static string Example(string Name)
        {
            return Path.Combine(Root, "examples", Name);
        }

        public static UXBrowserRehosted Create(System.Collections.Generic.List<string> Callbacks = null, string Settings = null)
        {
            Directory.SetCurrentDirectory(Root);
            var Control = new UXBrowserRehosted();
            Control.BrowserCallback += (ref string Command, ref string Data) =>
            {
                if (Command == "GetSysproInfo")
                    Data = File.ReadAllText(Settings ?? Example("settings.xml"));
                else if (Callbacks != null)
                    lock (Callbacks) Callbacks.Add(Command + "|" + Data);
            };
            return Control;
        }

        /// <summary>
        /// Sends one page request through the code's own request handler, off the test's thread as
        /// the page's window.external.callFromScript does, while the test's thread pumps messages
        /// as the form's thread would, and returns the reply's OutputData.
        /// </summary>
        public static string Request(UXBrowserRehosted Control, InputDataModel Input)
        {
            string CallbackIndex = "", CallbackMethod = "";
            var Reply = System.Threading.Tasks.Task.Run(() => new ModelProcessor(new ScriptingInterface(Control)).callFromScriptHandler(Input, ref CallbackIndex, ref CallbackMethod));
            while (!Reply.Wait(10))
                System.Windows.Forms.Application.DoEvents();
            return Reply.Result;
        }

        /// <summary>
        /// Runs Action in the code's business-object mocking mode, with each business object's
        /// reply in the file that mode reads (one file in the working folder on Linux).
        /// </summary>
        public static void Mocking(Action Action, params string[] BusinessObjectReplies)
        {
            for (int i = 0; i < BusinessObjectReplies.Length; i += 2)
                File.WriteAllText(@"c:\temp\schemas\" + BusinessObjectReplies[i] + "out.xml", BusinessObjectReplies[i + 1]);
            SharedHelpers.IsMocking = true;
            try { Action(); }
            finally
            {
                SharedHelpers.IsMocking = false;
                for (int i = 0; i < BusinessObjectReplies.Length; i += 2)
                    File.Delete(@"c:\temp\schemas\" + BusinessObjectReplies[i] + "out.xml");
            }
        }

        static string FindRoot()
        {
            string Folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(Folder, "examples")))
                Folder = Path.GetDirectoryName(Folder.TrimEnd(Path.DirectorySeparatorChar));
            return Folder;
        }
    }
}
