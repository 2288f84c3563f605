// Stands in for the Melmedex UI toolkit's web browser, a renderer that can't be had: a plain,
// non-rendering view that shows a page's text with its links, and runs no script.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Melmedex.UI.Toolkit.Base;
using Melmedex.UI.Toolkit.Drawing;
using SD = System.Drawing;
using WF = System.Windows.Forms;

namespace Melmedex.UI.Toolkit.WebBrowser
{
    public enum WebAction { Reload, SelectAll, Copy, CopyImageLocation }

    public class WebBrowserLinkClickedEventArgs : EventArgs
    {
        internal WebBrowserLinkClickedEventArgs(string url) { URL = url; }
        public string URL { get; }
        public bool Handled { get; set; }
    }

    public delegate void WebBrowserLinkClickedEventDelegate(object sender, WebBrowserLinkClickedEventArgs args);

    public class ContextMenuEventArgs : EventArgs
    {
        internal ContextMenuEventArgs(Point location, Point globalLocation)
        {
            Location = location; GlobalLocation = globalLocation;
        }

        public bool Cancel { get; set; }
        public Point Location { get; }
        public Point GlobalLocation { get; }
    }

    public delegate void ContextMenuEventDelegate(object sender, ContextMenuEventArgs args);

    /// <summary>Page-script bridge object; the stand-in runs no script, so it is never invoked.</summary>
    public class DataObject
    {
        public DataObject(string name) { }
        public List<Property> Properties { get; } = new List<Property>();
        public event DataObjectInvokeEventDelegate InvokeRequested;
    }

    public class Property
    {
        public Property(string name) { Name = name; }
        public string Name { get; }
        public object Value { get; set; }
    }

    /// <summary>An element of the page; Bounds.Y is its offset in the text view, Height its length there.</summary>
    public class WebElement
    {
        internal readonly HtmlNode Node;

        internal WebElement(HtmlNode node, WebFrame frame, int offset, int length)
        {
            Node = node; WebFrame = frame; Bounds = new Rectangle(0, offset, 0, length);
        }

        public string Name => Node.Name.ToUpperInvariant();
        public WebFrame WebFrame { get; }
        public Rectangle Bounds { get; }
        public string GetAttribute(string name) => HtmlEntity.DeEntitize(Node.GetAttributeValue(name, ""));
    }

    public class HitTestResult
    {
        internal HitTestResult(WebElement element, WebElement link)
        {
            Element = element; LinkElement = link;
        }

        public WebElement Element { get; }
        public WebElement LinkElement { get; }
    }

    public class WebFrame
    {
        readonly WebBrowser browser;
        int scroll;

        internal WebFrame(WebBrowser browser) { this.browser = browser; }

        /// <summary>The text offset shown at the top of the view.</summary>
        public int VerticalScrollBarValue
        {
            get => scroll;
            set
            {
                scroll = value;
                browser.ScrollTo(value);
            }
        }

        /// <summary>Finds the first element matching a selector of the form tag[attr='value'].</summary>
        public WebElement FindFirstElement(string selector) => browser.Find(selector);
        public HitTestResult DoHitTest(Point point) => browser.HitTest(point);
        public void ExecuteJavaScript(string script) { }
    }

    public class WebPage
    {
        internal WebPage(WebFrame frame) { MainFrame = frame; }
        public WebFrame MainFrame { get; }
        public WebFrame GetFrameAtPoint(Point point) => MainFrame;
    }

    /// <summary>
    /// Keeps the HTML it is given and shows its text, each link underlined. A left click on a link
    /// raises LinkClicked with the URL as a browser resolves it; a right click raises ContextMenu.
    /// LoadFinished follows each page once the call that set it has returned.
    /// </summary>
    public class WebBrowser : Control
    {
        static readonly HashSet<string> blocks = new HashSet<string> { "br", "p", "div", "li", "tr", "table", "h1", "h2", "h3", "h4", "h5", "h6", "ul", "ol", "hr" };
        readonly WF.RichTextBox view;
        readonly List<WebElement> links = new List<WebElement>();
        readonly Dictionary<HtmlNode, int> offsets = new Dictionary<HtmlNode, int>();
        HtmlDocument document = new HtmlDocument();
        HitTestResult lastHit;
        string html = "";
        SD.Font font;
        float zoom = 1;
        bool zooming;

        public WebBrowser() : base(new WF.RichTextBox { ReadOnly = true, DetectUrls = false, BackColor = SD.Color.White })
        {
            view = (WF.RichTextBox)Native;
            font = view.Font;
            view.FontChanged += (s, e) =>
            {
                if (zooming) return;
                font = view.Font;
                Zoom();
            };
            // Made at once, as Mono drops the colours of text set before the view's handle exists.
            view.CreateControl();
            WebPage = new WebPage(new WebFrame(this));
            view.MouseUp += (s, e) =>
            {
                if (e.Button == WF.MouseButtons.Right)
                {
                    SD.Point global = view.PointToScreen(e.Location);
                    ContextMenu?.Invoke(this, new ContextMenuEventArgs(new Point(e.X, e.Y), new Point(global.X, global.Y)));
                }
                else if (e.Button == WF.MouseButtons.Left && view.SelectionLength == 0)
                {
                    WebElement link = HitTest(new Point(e.X, e.Y)).LinkElement;
                    if (link != null) LinkClicked?.Invoke(this, new WebBrowserLinkClickedEventArgs(Resolve(link.GetAttribute("href"))));
                }
            };
        }

        public event EventDelegate LoadFinished;
        public event WebBrowserLinkClickedEventDelegate LinkClicked;
        public event ContextMenuEventDelegate ContextMenu;
        public WebPage WebPage { get; }
        public WebFrame MainFrame => WebPage.MainFrame;
        /// <summary>Scales the font the page is shown in.</summary>
        public float ZoomFactor
        {
            set
            {
                zoom = value;
                UIThread.Do(Zoom);
            }
        }

        public string Html
        {
            get => html;
            set
            {
                html = value ?? "";
                UIThread.Do(Render);
                UIThread.Post(() => LoadFinished?.Invoke(this, new EventArgs()));
            }
        }

        /// <summary>Fetches nothing: shows a page that links to the address.</summary>
        public void Navigate(string url)
        {
            string link = WebUtility.HtmlEncode(url);
            Html = "<html><body><a href=\"" + link + "\">" + link + "</a></body></html>";
        }

        /// <summary>Printing goes to no device.</summary>
        public void Print() { }

        public MenuItem GenerateMenuItem(WebAction action)
        {
            var item = new MenuItem(action.ToString());
            item.Clicked += (s, e) =>
            {
                if (action == WebAction.Reload) Html = html;
                else if (action == WebAction.SelectAll) view.SelectAll();
                else if (action == WebAction.Copy) view.Copy();
                else if (lastHit?.Element?.Name == "IMG")
                {
                    var data = new Toolkit.DataObject();
                    data.SetText(lastHit.Element.GetAttribute("src"));
                    Clipboard.SetDataObject(data);
                }
            };
            return item;
        }

        /// <summary>A fragment is resolved against about:blank, and a scheme is lower-cased.</summary>
        static string Resolve(string href)
        {
            if (href.StartsWith("#")) return "about:blank" + href;
            Match scheme = Regex.Match(href, "^[A-Za-z][A-Za-z0-9+.-]*:");
            return scheme.Success ? scheme.Value.ToLowerInvariant() + href.Substring(scheme.Length) : href;
        }

        internal HitTestResult HitTest(Point point)
        {
            int index = view.GetCharIndexFromPosition(point.Native);
            // Mono gives the character boundary nearest the point, one on from a character's right half.
            if (index > 0 && view.GetPositionFromCharIndex(index).X > point.X) index--;
            WebElement link = links.FirstOrDefault(l => index >= l.Bounds.Y && index < l.Bounds.Y + l.Bounds.Height);
            HtmlNode image = link?.Node.SelectSingleNode(".//img");
            WebElement element = image == null ? link : new WebElement(image, MainFrame, link.Bounds.Y, link.Bounds.Height);
            return lastHit = new HitTestResult(element, link);
        }

        internal WebElement Find(string selector)
        {
            Match m = Regex.Match(selector, @"^(\w+)\[(\w+)='([^']*)'\]$");
            HtmlNode node = m.Success ? document.DocumentNode.SelectSingleNode("//" + m.Groups[1].Value + "[@" + m.Groups[2].Value + "='" + m.Groups[3].Value + "']")
                : document.DocumentNode.SelectSingleNode("//" + selector);
            return node == null ? null : new WebElement(node, MainFrame, offsets.TryGetValue(node, out int offset) ? offset : 0, 0);
        }

        internal void ScrollTo(int offset) => UIThread.Do(() =>
        {
            view.Select(System.Math.Min(System.Math.Max(offset, 0), view.TextLength), 0);
            view.ScrollToCaret();
        });

        void Zoom()
        {
            zooming = true;
            view.Font = new SD.Font(font.FontFamily, font.SizeInPoints * zoom, font.Style);
            zooming = false;
            Render();
        }

        void Render()
        {
            document = new HtmlDocument();
            document.LoadHtml(html);
            links.Clear();
            offsets.Clear();
            var text = new StringBuilder();
            Walk(document.DocumentNode, text);
            view.Text = text.ToString();
            foreach (WebElement link in links)
            {
                view.Select(link.Bounds.Y, link.Bounds.Height);
                view.SelectionColor = SD.Color.Blue;
                view.SelectionFont = new SD.Font(view.Font, SD.FontStyle.Underline);
            }
            view.Select(0, 0);
        }

        void Walk(HtmlNode parent, StringBuilder text)
        {
            foreach (HtmlNode node in parent.ChildNodes)
            {
                if (node.NodeType == HtmlNodeType.Text)
                {
                    Append(text, node.InnerText);
                }
                else if (node.NodeType == HtmlNodeType.Element && node.Name != "script" && node.Name != "style" && node.Name != "head"
                    && !Regex.IsMatch(node.GetAttributeValue("style", ""), @"display\s*:\s*none"))
                {
                    bool block = blocks.Contains(node.Name);
                    if (block && text.Length > 0 && text[text.Length - 1] != '\n') text.Append('\n');
                    offsets[node] = text.Length;
                    if (node.Name == "a" && node.Attributes["href"] != null)
                    {
                        if (text.Length > 0 && !char.IsWhiteSpace(text[text.Length - 1])) text.Append(' ');
                        int start = text.Length;
                        // A link without text shows its title, or the title of its image.
                        string label = Regex.Replace(HtmlEntity.DeEntitize(node.InnerText), @"\s+", " ").Trim();
                        if (label == "") label = node.GetAttributeValue("title", "");
                        if (label == "") label = node.SelectSingleNode(".//img")?.GetAttributeValue("title", "") ?? "";
                        text.Append(label);
                        links.Add(new WebElement(node, MainFrame, start, label.Length));
                    }
                    else
                    {
                        Walk(node, text);
                    }
                    if (block && text.Length > 0 && text[text.Length - 1] != '\n') text.Append('\n');
                }
            }
        }

        static void Append(StringBuilder text, string raw)
        {
            string s = Regex.Replace(HtmlEntity.DeEntitize(raw), @"\s+", " ");
            if (text.Length == 0 || text[text.Length - 1] == '\n' || text[text.Length - 1] == ' ') s = s.TrimStart();
            text.Append(s);
        }
    }
}
