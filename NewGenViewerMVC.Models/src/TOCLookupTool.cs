using HelpViewer.Lib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using HtmlAgilityPack;

namespace NewGenViewerMVC.Models
{
    public class TOCLookupTool : ITOCLookupObject
    {
        //This needs to be able to match a local file to a binding (and if multiple bindings exist, then it should give all bindings that match)
        private TOCModel tocModel;
        public delegate string OnBreadcrumbRequested(string pageLocation);
        public event OnBreadcrumbRequested BreadcrumbRequested;

        public TOCLookupTool(TOCModel tocModel)
        {
            this.tocModel = tocModel;
        }

        public IEnumerable<PageBinding> FindBindingByFileName(string filename)
        {
            return tocModel.FindBindingByFileName(filename);
        }

        //This takes in a binding (which can be valid or invalid with the current version of NGV, but was valid at the time that it was made.
        //and checks to make sure that the binding is still valid (the annotated text must still be found between its start and end nodes).
        public bool IsContextValid(PageBinding binding, Annotation annotation)
        {
            if (binding == null)
            {
                return false;
            }
            // A binding to a page that no longer exists is treated as not valid.
            string file = Path.Combine(TOCModel.BASE_HELP_PATH, binding.PageLocation);
            if (!File.Exists(file))
            {
                return false;
            }

            HtmlDocument doc = HtmlGenerator.CreateHtmlDocumentFromFile(TOCModel.BASE_HELP_PATH, binding.PageLocation, "", "");

            HtmlNodeCollection startNodes = doc.DocumentNode.SelectNodes("//body" + annotation.ranges[0].start);
            HtmlNodeCollection endNodes = doc.DocumentNode.SelectNodes("//body" + annotation.ranges[0].end);
            if (startNodes != null && startNodes.Any() && endNodes != null && endNodes.Any())
            {
                // Whitespace is stripped from both sides, so differences in line breaks or
                // indentation do not invalidate the annotation.
                string foundText = Regex.Replace(HtmlGenerator.DecodeHtml(ReadData(startNodes.First(), endNodes.First())), @"\s", "");
                string annotatedText = Regex.Replace(HtmlGenerator.DecodeHtml(annotation.quote), @"\s", "");
                return foundText.Contains(annotatedText);
            }
            return false;
        }

        /// <summary>
        /// Collects text from startNode forward in document order up to and including the subtree
        /// that holds endNode. If endNode is never reached, the text gathered up to the root is
        /// returned.
        /// </summary>
        private string ReadData(HtmlNode startNode, HtmlNode endNode)
        {
            if (startNode == endNode)
            {
                return startNode.InnerText;
            }

            //Use the ContainsChildNode function to recursively go through the startNode tree until we find endNode sorted by sibling.
            //Once it's known that the tree under startNode contains the node we are looking for, then we can recursivelly perform
            //the sibling logic to get all of the data that lies between startNode and endNode. At the end, we should add the innerTExt 
            //of endNode to the returning string builder.
            StringBuilder sb = new StringBuilder();
            HtmlNode currentNode = startNode;

            while (!ContainsChildNode(currentNode, endNode))
            {
                sb.AppendLine(currentNode.InnerText);
                //while there are no siblings, move up on level (again, continue for loop)
                while (currentNode != null && currentNode.NextSibling == null)
                {
                    currentNode = currentNode.ParentNode;
                }
                //If we are back at the root and we never found the endNode, then just return.
                if (currentNode == null)
                {
                    return sb.ToString();
                }

                //Move to the right sibling.
                currentNode = currentNode.NextSibling;
            }

            //currentNode contains endNode, so let's add the currentNode text and exit
            sb.AppendLine(currentNode.InnerText);
            return sb.ToString();
        }

        /// <summary>
        /// Depth-first search of all descendants; a node does not count as containing itself.
        /// </summary>
        private bool ContainsChildNode(HtmlNode parentNode, HtmlNode findNode)
        {
            foreach(HtmlNode child in parentNode.ChildNodes)
            {
                if(child == findNode)
                {
                    return true;
                }
                if(ContainsChildNode(child, findNode))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns an empty string when no handler is attached.
        /// </summary>
        public string GenerateBreadcrumb(string pageLocation)
        {
            if (BreadcrumbRequested != null)
            {
                return BreadcrumbRequested(pageLocation);
            }
            return string.Empty;
        }
    }
}
