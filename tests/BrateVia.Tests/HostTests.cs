/*
 * Runs the example Host executable under mono as a separate process and types pipe-separated
 * commands into its standard input. It then checks both the console output and the HTML page the
 * host writes. RunHost always sends quit after the given commands and reads all output before
 * waiting for exit. The single test builds a private copy of the views folder, so a replaced view
 * shows up in the rendered page.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BrateVia.Tests
{
    public class HostTests
    {
        /// <summary>
        /// Starts the example host as a user does and types commands into it.
        /// </summary>
        static string RunHost(string Settings, params string[] Commands)
        {
            // The executable path and the settings path are each wrapped in quotes so paths with
            // spaces stay single arguments. The working directory is the repository root, so
            // relative paths such as examples/layout.json in the commands resolve.
            var Start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestHost.Root, "examples/Host/bin/Debug/net48/Host.exe") + "\" \"" + Settings + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = TestHost.Root
            };
            using (var Host = Process.Start(Start))
            {
                foreach (string Command in Commands)
                    Host.StandardInput.WriteLine(Command);
                // ReadToEnd returns only once the process closes its output, so quit is sent after
                // every given command.
                Host.StandardInput.WriteLine("quit");
                // All output is read before WaitForExit so a full output pipe cannot stall the
                // host while the test waits on it.
                string Output = Host.StandardOutput.ReadToEnd();
                Host.WaitForExit(60000);
                return Output;
            }
        }

        [Fact]
        public void ExampleHostStartsOpensTheLayoutAndBindsData()
        {
            string Page = Path.Combine(Path.GetTempPath(), "host-test.html");
            string Views = Path.Combine(Path.GetTempPath(), "host-views");
            Directory.CreateDirectory(Views);
            foreach (string View in Directory.GetFiles(Path.Combine(TestHost.Root, "src/Views")))
                File.Copy(View, Path.Combine(Views, Path.GetFileName(View)), true);
            // Overwrites the copied StaticElement view with one marked from-folder, so the page
            // check below shows that views were taken from this folder and not from src/Views.
            File.WriteAllText(Path.Combine(Views, "StaticElement.cshtml"), "<div class=\"from-folder\">@Model.WidgetName</div>");

            // Each command is a method name and its arguments joined by |. SetFieldValue gets a
            // path with no parent and NoSuchMethod names no method, so both are expected as error
            // lines rather than stopping the run.
            string Output = RunHost(TestHost.Example("settings.xml"),
                "SetFolderPathForViews|" + Views,
                "InitializeTemplates|" + Page + "|",
                "OpenQueryLayoutFull|examples/layout.json|" + Page,
                "BindDataInFullXml|examples/data.xml|",
                "SetFieldValue|OrderNo|1",
                "NoSuchMethod|x");

            Assert.Contains("ready", Output);
            Assert.Contains("InitializeTemplates => done", Output);
            Assert.Contains("OpenQueryLayoutFull => done", Output);
            Assert.Contains("BindDataInFullXml => ", Output);
            Assert.Contains("SetFieldValue error: The Field Path given must contain at least the parent and the field name.", Output);
            Assert.Contains("NoSuchMethod error: ", Output);
            string Html = File.ReadAllText(Page);
            Assert.Contains("<div class=\"from-folder\">Totals</div>", Html);
            Assert.Contains("data-fieldpath=\"SOPop.OrderNo\"", Html);
        }
    }
}
