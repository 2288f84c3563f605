/*
 * Builds connector objects named HelpViewerConnector, each with a fixed set of properties that
 * start as empty strings and with the given delegate attached to InvokeRequested. It also reads
 * such objects back as a name-to-value dictionary.
 */
using System.Collections.Generic;
using Melmedex.UI.Toolkit.WebBrowser;
using DataObjectInvokeEventDelegate = Melmedex.UI.Toolkit.DataObjectInvokeEventDelegate;

namespace NewGenViewerMVC.Controls
{
    public class QtWebChannelHelper
    {
        public static DataObject CreateHelpPageDataObject(DataObjectInvokeEventDelegate theDelegate)
        {
            DataObject obj = new DataObject("HelpViewerConnector");
            Property p = new Property("Details");
            p.Value = "";
            obj.Properties.Add(p);

            Property p2 = new Property("AnnotationDetails");
            p2.Value = "";
            obj.Properties.Add(p2);

            obj.InvokeRequested += theDelegate;
            return obj;
        }

        public static DataObject CreateSearchDataObject(DataObjectInvokeEventDelegate theDelegate)
        {
            // The search object shares the Details property with the help-page object and adds
            // three list properties instead of AnnotationDetails.
            DataObject obj = new DataObject("HelpViewerConnector");
            Property p = new Property("Details");
            p.Value = "";
            obj.Properties.Add(p);

            Property p2 = new Property("PhysicsList");
            p2.Value = "";
            obj.Properties.Add(p2);

            Property p3 = new Property("TopicsList");
            p3.Value = "";
            obj.Properties.Add(p3);

            Property p4 = new Property("BooksList");
            p4.Value = "";
            obj.Properties.Add(p4);

            obj.InvokeRequested += theDelegate;

            return obj;
        }

        public static Dictionary<string, object> GetDataObjectProperties(DataObject obj)
        {
            // Properties are copied in index order; Dictionary.Add throws ArgumentException if two
            // properties share a name, which neither factory above creates.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            for (int i = 0; i < obj.Properties.Count; i++)
            {
                dict.Add(obj.Properties[i].Name, obj.Properties[i].Value);
            }
            return dict;
        }
    }
}
