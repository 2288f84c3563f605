using HtmlAgilityPack;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NewGenViewerMVC.Models.Settings
{
    public interface IAnnotationsSettingsModel
    {
        /// <summary>
        /// Saves the annotation data as a value indexed by bindingID
        /// </summary>
        /// <param name="bindingID"></param>
        void AddAnnotations(string bindingID, string annotationJSON);
        Dictionary<string, string> GetAnnotations();
        /// <summary>
        /// The annotation data for a specific bindingID
        /// </summary>
        /// <param name="bindingID"></param>
        string GetAnnotations(string bindingID);
        void AddPageAnnotations(string bindingID, string[] annotations);
        Dictionary<string, string[]> GetPageAnnotations();
        string[] GetPageAnnotations(string bindingID);
    }

    /// <summary>
    /// Keeps two Hashtables in Settings: "annotations" maps a binding ID to a JSON string, and
    /// "pageAnnotations" maps a binding ID to a string[]. Each table is created on the first
    /// non-empty add, and the readers treat a missing table as empty.
    /// </summary>
    public class AnnotationsSettingsModel : SettingsModel, IAnnotationsSettingsModel
    {
        /// <summary>
        /// fileName and version are set before LoadSettings so that loading sees them.
        /// </summary>
        public AnnotationsSettingsModel(string version)
        {
            this.fileName = "Annotations.xml";
            this.version = version;
            LoadSettings();
        }

        /// <summary>
        /// get the annotation data as a dictionary <BindingIDKey, AnnotationJSON>
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetAnnotations()
        {
            if (this.Settings.ContainsKey("annotations"))
            {
                // ToDictionary builds a new dictionary, so adding or removing entries on the
                // result does not change Settings. Any key or value that is not a string throws
                // InvalidCastException.
                return ((Hashtable)this.Settings["annotations"]).Cast<DictionaryEntry>().ToDictionary(kvp => (string)kvp.Key, kvp => (string)kvp.Value);
            }
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// the annotation data for a specific bindingID
        /// </summary>
        /// <param name="bindingID"></param>
        public string GetAnnotations(string bindingID)
        {
            string annotationJSON = "";
            // A missing table, a missing key or a stored empty value all end up as "{}" below.
            if (this.Settings.ContainsKey("annotations") && ((Hashtable)this.Settings["annotations"]).ContainsKey(bindingID))
            {
                annotationJSON = (string)((Hashtable)this.Settings["annotations"])[bindingID];
            }
            // hw requires empty annotations to be JSON formatted, even if empty
            if(string.IsNullOrEmpty(annotationJSON))
            {
                annotationJSON = "{}";
            }
            return annotationJSON;
        }

        public void ClearAnnotations()
        {
            this.Settings.Remove("annotations");
        }

        public void ClearPageAnnotations()
        {
            this.Settings.Remove("pageAnnotations");
        }

        /// <summary>
        /// Add a value to the annotations collection. Keys must be unique. May be empty string or null.
        /// </summary>
        /// <param name="bindingID"></param>
        /// <param name="annotationJSON"></param>
        public void AddAnnotations(string bindingID, string annotationJSON)
        {
            // Blank or "{}" JSON deletes the entry instead of storing it. A stored entry is
            // therefore never empty, and reads still get "{}" for it. bindingID must not be null,
            // because Hashtable throws on a null key.
            if (string.IsNullOrWhiteSpace(annotationJSON) || annotationJSON.Equals("{}"))
            {
                RemoveAnnotationKey(bindingID);
                return;
            }         
            if (!this.Settings.ContainsKey("annotations"))
            {
                // An existing entry for bindingID is replaced, not rejected.
                this.Settings["annotations"] = new Hashtable();
            }
            ((Hashtable)this.Settings["annotations"])[bindingID] = annotationJSON;
        }

        public void RemoveAnnotationKey(string key)
        {
            if (!this.Settings.ContainsKey("annotations"))
                return;
            if (((Hashtable)this.Settings["annotations"]).ContainsKey(key))
            {
                ((Hashtable)this.Settings["annotations"]).Remove(key);
            }
        }

        public override bool SaveSettings()
        {
            return base.SaveSettings();
        }

        // Page Annotation Methods

        /// <summary>
        /// The page annotation data as a dictionary <BindingIDKey, PageNums>
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string[]> GetPageAnnotations()
        {
            if (this.Settings.ContainsKey("pageAnnotations"))
            {
                // The dictionary is new, but its arrays are the stored instances, so changing an
                // element changes saved data.
                return ((Hashtable)this.Settings["pageAnnotations"]).Cast<DictionaryEntry>().ToDictionary(kvp => (string)kvp.Key, kvp => (string[])kvp.Value);
            }
            return new Dictionary<string, string[]>();
        }

        /// <summary>
        /// the annotation data for a specific bindingID
        /// </summary>
        /// <param name="bindingID"></param>
        public string[] GetPageAnnotations(string bindingID)
        {
            // Returns null, not an empty array, when nothing is stored or the stored value is not
            // a string[]. Callers must check for null.
            string[] pageAnnotations = null;
            if (this.Settings.ContainsKey("pageAnnotations") && ((Hashtable)this.Settings["pageAnnotations"]).ContainsKey(bindingID))
            {
                pageAnnotations = ((Hashtable)this.Settings["pageAnnotations"])[bindingID] as string[];
            }
            return pageAnnotations;
        }

        /// <summary>
        /// Add a value to the pageAnnotations collection. Keys must be unique. May be empty or null.
        /// </summary>
        /// <param name="bindingID"></param>
        /// <param name="pageAnnotations"></param>
        public void AddPageAnnotations(string bindingID, string[] pageAnnotations)
        {
            // Null or empty arrays delete the key, so arrays stored here always have at least one
            // element.
            if (pageAnnotations == null || pageAnnotations.Length == 0)
            {
                RemovePageAnnotationKey(bindingID);
                return;
            }
            if (!this.Settings.ContainsKey("pageAnnotations"))
            {
                this.Settings["pageAnnotations"] = new Hashtable();
            }
            ((Hashtable)this.Settings["pageAnnotations"])[bindingID] = pageAnnotations;
        }

        public void RemovePageAnnotationKey(string key)
        {
            if (!this.Settings.ContainsKey("pageAnnotations"))
                return;
            if (((Hashtable)this.Settings["pageAnnotations"]).ContainsKey(key))
            {
                ((Hashtable)this.Settings["pageAnnotations"]).Remove(key);
            }
        }
    }
}
