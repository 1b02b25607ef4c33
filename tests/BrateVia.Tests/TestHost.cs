using System;
using System.IO;
using BrateVia.Helpers;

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

        public static UXBrowserRehosted Create(System.Collections.Generic.List<string> Callbacks = null)
        {
            Directory.SetCurrentDirectory(Root);
            var Control = new UXBrowserRehosted();
            Control.BrowserCallback += (ref string Command, ref string Data) =>
            {
                if (Command == "GetSysproInfo")
                    Data = File.ReadAllText(Example("settings.xml"));
                else if (Callbacks != null)
                    lock (Callbacks) Callbacks.Add(Command + "|" + Data);
            };
            return Control;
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
