/*
 * Merges annotation JSON from one annotations settings model into another, page key by page key,
 * and reports how many keys were written and which ones failed. MergeAnnotations reads both
 * models' annotation maps. For keys present in both, it combines the JSON through MergeJSONData.
 * It writes each result back to the target and collects error text for keys whose merge throws.
 * HelpViewerModelStrings supplies the localized messages used in the summary and the errors.
 */
using NewGenViewerMVC.Models.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace NewGenViewerMVC.Models
{
    public class ImportSettingsModel
    {
        /// <summary>
        /// Counts successful key merges and holds one message per failed key; a failure does not
        /// stop the remaining keys.
        /// </summary>
        public class MergeResult
        {
            public int NumberOfMerges { get; set; }
            public List<string> Errors { get; private set; }
            public MergeResult()
            {
                NumberOfMerges = 0;
                Errors = new List<string>();
            }
            /// <summary>
            /// Formats the merge count with the NumberOfMerges resource. Only when errors exist
            /// does it add the parse-failure heading, followed by the errors joined with newlines.
            /// </summary>
            public string Summarize()
            {
                StringBuilder strBld = new StringBuilder();
                strBld.AppendFormat(HelpViewerModelStrings.NumberOfMerges, NumberOfMerges);
                if (Errors.Count > 0)
                {
                    strBld.AppendLine(HelpViewerModelStrings.CouldNotParseAnnotations);
                    strBld.AppendLine(String.Join("\n", Errors.ToArray()));
                }
                return strBld.ToString();
            }
        }
        public static MergeResult MergeAnnotations(IAnnotationsSettingsModel mergeFromAnnotations, IAnnotationsSettingsModel mergeToAnnotations)
        {
            MergeResult mergeResult = new MergeResult();
            var mergeFromAnnons = mergeFromAnnotations.GetAnnotations();
            var mergeToAnnons = mergeToAnnotations.GetAnnotations();
            // Each imported key is handled in its own try block, so one page's bad JSON only adds
            // an error and does not raise the count for that key.
            foreach (var mergeFromAnnon in mergeFromAnnons)
            {
                try
                {
                    string mergeToJSON = mergeFromAnnon.Value;
                    // If the target has no annotations for this page, the imported annotations are
                    // stored as they are for that key.
                    if (mergeToAnnons.ContainsKey(mergeFromAnnon.Key))
                    {
                        // The target's existing JSON goes in as the first argument and the
                        // imported JSON as the second. MergeJSONData therefore keeps the imported
                        // entries under their own keys and renumbers the target's existing entries
                        // after them.
                        mergeToJSON = MergeJSONData(mergeToAnnons[mergeFromAnnon.Key], mergeFromAnnon.Value);
                    }
                    mergeToAnnotations.AddAnnotations(mergeFromAnnon.Key, mergeToJSON);
                    mergeResult.NumberOfMerges++;
                }
                catch (InvalidCastException ex)
                {
                    mergeResult.Errors.Add(ex.Message);
                }
                catch (ArgumentException)
                {
                    //Could not parse JSON
                    mergeResult.Errors.Add(HelpViewerModelStrings.CouldNotParseAnnotations);
                }
                catch (Exception)
                {
                    mergeResult.Errors.Add(HelpViewerModelStrings.UnkownExceptionWhenMergingAnnotations);
                }
            }
            return mergeResult;
        }
#region Private Methods
        //Both data sets must have similar formats ex. {"123" : {...}, "234":{...}}
        //This function will add mergeFromJSONData into mergeToJSONData
        //This function returns mergeToJSONData
        private static string MergeJSONData(string mergeFromJSONData, string mergeToJSONData)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, object> mergeFromDict = serializer.Deserialize<Dictionary<string, object>>(mergeFromJSONData);
            Dictionary<string, object> mergeToDict = serializer.Deserialize<Dictionary<string, object>>(mergeToJSONData);
            int currentKey;
            bool isSuccessful = Int32.TryParse(mergeToDict.OrderBy(x => x.Key).LastOrDefault().Key, out currentKey);
            if (!isSuccessful)
            {
                throw new InvalidCastException(HelpViewerModelStrings.CouldNotParseAnnotations);
            }
            currentKey++; 
            foreach(var mergeFromKVP in mergeFromDict)
            {
                // Each candidate key is checked before insertion, since string order may not have
                // picked the numerically largest key.
                while (mergeToDict.ContainsKey(currentKey.ToString()))
                {
                    currentKey++;
                }
                mergeToDict.Add(currentKey.ToString(), mergeFromKVP.Value);
            }
            return serializer.Serialize(mergeToDict);
        }
#endregion
    }
}

namespace NewGenViewerMVC.Models
{
    /// <summary>
    /// Strongly typed read access to this assembly's HelpViewerModelStrings resources; each
    /// property looks its string up by name under Culture.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class HelpViewerModelStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal HelpViewerModelStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The ResourceManager is created on first access and reused afterwards.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("NewGenViewerMVC.Models.HelpViewerModelStrings", typeof(HelpViewerModelStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                // When null, as it is by default, lookups use the current thread's UI culture.
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string CouldNotParseAnnotations {
            get {
                return ResourceManager.GetString("CouldNotParseAnnotations", resourceCulture);
            }
        }
        
        internal static string NumberOfMerges {
            get {
                return ResourceManager.GetString("NumberOfMerges", resourceCulture);
            }
        }
        
        internal static string UnkownExceptionWhenMergingAnnotations {
            get {
                return ResourceManager.GetString("UnkownExceptionWhenMergingAnnotations", resourceCulture);
            }
        }
    }
}
