/*
 * Loads a synonyms file into a map from each lowercased line to a lowercased query group, and
 * returns an empty map when the file is missing.
 */
using System.Collections.Generic;
using System.IO;

namespace NewGenViewerMVC.Models
{
    public class Synonyms
    {
        public static Dictionary<string, string> GetSynonyms(string synonymsFilePath)
        {
            Dictionary<string, string> synonyms = new Dictionary<string, string>();
            if (File.Exists(synonymsFilePath))
            {
                using (StreamReader reader = new StreamReader(synonymsFilePath))
                {
                    string text;
                    while ((text = reader.ReadLine()) != null)
                    {
                        // Example: "Car,Auto" becomes the key "car,auto" with the value "+( car or
                        // auto )"; a repeated line makes Add throw.
                        string q = "+( " + text.Replace(",", " OR ") + " )";
                        synonyms.Add(text.ToLower(), q.ToLower());
                    }
                }
            }
            return synonyms;
        }
    }
}
