/*
 * Exercises the help library's page handling on files written into a temp folder. HtmlGenerator
 * loads a help page, rewrites its links and adds the viewer's script and find-in-page parts. It
 * also stores annotation data on the page, reads it back, and falls back to a not-found page.
 * HelpFileParser pulls plain text, one section's text and video links out of a page. The
 * constructor creates root/help/book1 for the pages, and Dispose removes the whole root.
 */
using System;
using System.IO;
using HelpViewer.Lib;
using Xunit;

namespace NewGenViewer.Tests
{
    public class HelpViewerLibTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "hvlib_" + Guid.NewGuid().ToString("N"));

        public HelpViewerLibTests() { Directory.CreateDirectory(Path.Combine(root, "help", "book1")); }
        public void Dispose() { Directory.Delete(root, true); }

        string Write(string relativePath, string text)
        {
            string path = Path.Combine(root, relativePath);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void CreateHtmlDocumentFromFile_RewritesLinksAndAddsAnnotationParts()
        {
            Write("help/book1/ch1.html", "<html><head></head><body><img src=\"img/a.png\"><a href=\"ch2.html\">n</a>" +
                "<a href=\"http://example.org/x\">w</a><div title=\"t\">text</div></body></html>");
            Write("404.html", "<html><body>missing</body></html>");

            Assert.True(HtmlGenerator.IsHelpInstalled(root, "help/book1/ch1.html"));
            Assert.False(HtmlGenerator.IsHelpInstalled(root, "help/book9/ch1.html"));

            var doc = HtmlGenerator.CreateHtmlDocumentFromFile(root, "help/book1/ch1.html", "404.html", "/opt/js");
            // Relative links are expected to become paths under the page's folder as SetFilePath
            // returns it, for example "img/a.png" joined to root/help/book1; the absolute http
            // link stays as written.
            string dir = HelpViewerPath.SetFilePath(Path.Combine(root, "help", "book1"));
            Assert.Equal(Path.Combine(dir, "img/a.png"), doc.DocumentNode.SelectSingleNode("//img").GetAttributeValue("src", ""));
            Assert.Equal(Path.Combine(dir, "ch2.html"), doc.DocumentNode.SelectSingleNode("//a[1]").GetAttributeValue("href", ""));
            Assert.Equal("http://example.org/x", doc.DocumentNode.SelectSingleNode("//a[2]").GetAttributeValue("href", ""));
            Assert.NotNull(doc.DocumentNode.SelectSingleNode("//head/script[contains(@src,'annotator-full.min.js')]"));
            Assert.NotNull(doc.DocumentNode.SelectSingleNode("//body/div[@id='viewerFindInPage']"));
            // After loading, no div keeps a title attribute.
            Assert.Null(doc.DocumentNode.SelectSingleNode("//div[@title]"));

            string json = "{\"0\":{\"id\":0,\"text\":\"note\",\"ranges\":[],\"quote\":\"text\"}}";
            // With annotation JSON and no page notes, the page-level part offers the add link and
            // the JSON reads back unchanged; with page notes and null JSON it offers the manage
            // link and reads back as "{}".
            HtmlGenerator.SetAnnotationsOnPage(doc, json, "Add", "Manage", "/opt/img", null);
            Assert.Contains("href=\"addPageLevelAnno\"", doc.DocumentNode.SelectSingleNode("//div[@id='pageLevelAnnotations']").InnerHtml);
            Assert.Equal(json, HtmlGenerator.GetAnnotationsFromHtml(doc.DocumentNode.OuterHtml));
            HtmlGenerator.SetAnnotationsOnPage(doc, null, "Add", "Manage", "/opt/img", new[] { "page note" });
            Assert.Contains("href=\"managePageLevelAnno\"", doc.DocumentNode.SelectSingleNode("//div[@id='pageLevelAnnotations']").InnerHtml);
            Assert.Equal("{}", HtmlGenerator.GetAnnotationsFromHtml(doc.DocumentNode.OuterHtml));

            // A missing page shows the not-found page, without the annotation scripts.
            var missing = HtmlGenerator.CreateHtmlDocumentFromFile(root, "help/book1/gone.html", "404.html", "/opt/js");
            Assert.Contains("missing", missing.DocumentNode.InnerText);
            // The not-found page gets no script element of any kind.
            Assert.Null(missing.DocumentNode.SelectSingleNode("//script"));
            // A page with no annotation data reads back as null, not "{}".
            Assert.Null(HtmlGenerator.GetAnnotationsFromHtml("<html><body></body></html>"));
        }

        [Fact]
        public void HelpFileParser_ReadsTextSectionAndVideos()
        {
            string page = Write("help/book1/ch1.html", "<html><head><title>T</title></head><body>" +
                "<div><p>Intro text</p><ul><li>one</li><li>two</li></ul></div>" +
                "<div id=\"s2\"><div><div><div><p><a name=\"sec2\"></a>Section two</p></div></div></div></div>" +
                "<p><a class=\"xref\" href=\"clip.MP4\" keywords=\"mesh video\" title=\"Meshing\">v</a></p>" +
                "<p class=\"legalfooter\">Legal stuff</p></body></html>");

            // The list items follow the intro text as "one, two," and the paragraph with class
            // legalfooter is left out.
            string text = HelpFileParser.ParseHtmlContent(page, null);
            Assert.Contains("Intro text one, two, Section two", text);
            Assert.DoesNotContain("Legal", text);
            // Given an anchor name, the text starts at that anchor, so the intro before it is
            // dropped.
            Assert.DoesNotContain("Intro", HelpFileParser.ParseHtmlContent(page, "sec2"));
            Assert.Contains("Section two", HelpFileParser.ParseHtmlContent(page, "sec2"));

            // The xref link to the .MP4 file is the only video; its keywords attribute becomes
            // Content and its title attribute Title.
            var video = Assert.Single(HelpFileParser.GetVideos(page, null));
            Assert.Equal("clip.MP4", video.RelativePath);
            Assert.Equal("mesh video", video.Content);
            Assert.Equal("Meshing", video.Title);
        }
    }
}
