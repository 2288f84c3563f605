/*
 * Checks two parts of the data layer on their own: Highlighter marking search terms in a parsed
 * page, and PortList keeping ports per session in a file under the HOME folder. The port test uses
 * a unique version so its folder can be deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HtmlAgilityPack;
using NewGenViewerMVC.Data;
using Xunit;

namespace NewGenViewer.Tests
{
    public class DataTests
    {
        [Fact]
        public void Highlighter_MarksWholeWordsAndPhrasesOutsideHiddenParts()
        {
            const string page = "<html><body><p>Mesh the mesh; meshing. Fluid\n  flow here.</p>" +
                "<div id=\"annotations\" style=\"display:none\">mesh</div></body></html>";
            var doc = new HtmlDocument();
            doc.LoadHtml(page);

            // Three matches: "Mesh" and "mesh" as whole words but not "meshing", and the quoted
            // phrase "fluid flow" across a newline and spaces; the "mesh" in the hidden
            // annotations div is not marked.
            Assert.Equal(3, Highlighter.HighlightText(doc, new List<string> { "mesh", "\"fluid flow\"" }));

            var shown = new HtmlDocument();
            // Parses the written-out HTML again so the XPath checks see the markup as it is
            // serialized.
            shown.LoadHtml(doc.DocumentNode.OuterHtml);
            var spans = shown.DocumentNode.SelectNodes("//p/span[starts-with(@id,'Highlight')]");
            Assert.Equal(new[] { "Mesh", "mesh", "Fluid\n  flow" }, spans.Select(s => s.InnerText));
            Assert.Equal(new[] { "Highlight1", "Highlight2", "Highlight3" }, spans.Select(s => s.Id));
            Assert.Equal("mesh", shown.DocumentNode.SelectSingleNode("//div[@id='annotations']").InnerHtml);

            // Reloading gives the second call an unmarked page, so the spans added above do not
            // affect its count.
            doc.LoadHtml(page);
            Assert.Equal(3, Highlighter.HighlightText(doc, new List<string> { "mesh" }, null, false));
        }

        [Fact]
        public void PortList_AddsFindsAndRemovesServersUnderTheHomeFolder()
        {
            string version = "test" + Guid.NewGuid().ToString("N");
            string folder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".melmedex", "v" + version);
            var ports = new PortList(version);
            try
            {
                Assert.Empty(ports.FindPort("261_me_s1"));
                ports.AddPort(50000, "261_me_s1");
                ports.AddPort(50001, "261_me_s2");
                ports.AddPort(500010, "261_me_s1");
                Assert.True(File.Exists(Path.Combine(folder, "anshelp", "port.list")));
                // Only the two ports added under "261_me_s1" come back, not the one under
                // "261_me_s2".
                Assert.Equal(new[] { 50000, 500010 }, ports.FindPort("261_me_s1"));

                ports.RemovePort(50000);
                Assert.Equal(new[] { 500010 }, ports.FindPort("261_me_s1"));
                // After 50000 is removed, the full list, keyed by port, holds the two remaining
                // entries.
                Assert.Equal(new[] { 50001, 500010 }, ports.ListPorts().Select(p => p.Key));
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
