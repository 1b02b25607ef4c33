using System;
using System.IO;
using BrateVia.Helpers;
using Xunit;

namespace BrateVia.Tests
{
    public class ControlTests
    {
        [Fact]
        public void OpenQueryLayoutFullWritesThePage()
        {
            var Control = TestHost.Create();
            string Output = Path.Combine(Path.GetTempPath(), "layout-test.html");
            Control.OpenQueryLayoutFull(TestHost.Example("layout.json"), Output);
            string Html = File.ReadAllText(Output);
            File.WriteAllText("/tmp/layout-test.html", Html);
            Assert.Contains("Order number", Html);
        }
    }
}
