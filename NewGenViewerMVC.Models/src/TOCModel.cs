using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using HelpViewer.Lib;

namespace NewGenViewerMVC.Models
{
    /// <summary>
    /// Holds the table of contents loaded from toc_config.xml; the groupings and book entries are
    /// static and shared by every instance, and each load overwrites them.
    /// </summary>
    public class TOCModel
    {
        public static string DEFAULT_HELP_PATH = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), ".."));
        public static string BASE_HELP_PATH = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "..") + Path.DirectorySeparatorChar + "en-us");
        public static List<string> PHYSICS = new List<string>();
        public static List<string> TOPICS = new List<string>();
        public static List<string> BOOKS = new List<string>();
        public static Dictionary<string, List<string>> TOPICS_AND_BOOKS = new Dictionary<string, List<string>>();
        public static KeyValuePair<string, string> MAPDL_COMMAND_REFERENCE_BOOK { get; private set; }
        public static KeyValuePair<string, string> MAPDL_VM_PROBLEMS_BOOK { get; private set; }

        private ITOCParser _parser;
        private string language;

        /// <summary>
        /// The data that is bound to the TreeViewModel
        /// </summary>
        public List<TreeViewBinding> BINDINGS { get; private set; }
        /// <summary>
        /// A flattened version of the BINDINGS list to make common algorithms easier to write
        /// </summary>
        public List<TreeViewBinding> FLATTENED_BINDINGS { get; private set; }

        /// <summary>
        /// The value of the binding id corresponding to the introduction page
        /// </summary>
        public string INTRODUCTION_BINDING_ID { get; private set; }

        public TOCModel(string remoteHelpPath, string language, ITOCParser tocParser = null)
        {
            this.language = language;
            _parser = tocParser ?? new TOCParser(null);
            var exePath = Path.GetDirectoryName(Application.ExecutablePath);
            if (exePath != null)
                DEFAULT_HELP_PATH = Path.GetFullPath(Path.Combine(exePath, ".."));
            // An empty or null remote path means the help folder one level above the executable is
            // used.
            UpdatePaths(string.IsNullOrEmpty(remoteHelpPath) ? DEFAULT_HELP_PATH : remoteHelpPath);
        }

        public void UpdatePaths(string newBasePath)
        {
            // Trailing backslashes are trimmed so the separator added below is not doubled, e.g.
            // "C:\help\" plus "en-us" gives "C:\help\en-us".
            if (!string.IsNullOrEmpty(newBasePath))
                newBasePath = newBasePath.TrimEnd('\\');
            BASE_HELP_PATH = newBasePath + Path.DirectorySeparatorChar + language;
            // When the chosen language folder has no toc_config.xml, this falls back to en-us and
            // then to the first language folder that has one; if none has it, BASE_HELP_PATH stays
            // on the chosen language and BindTOCData ends up with empty bindings.
            if (!File.Exists(BASE_HELP_PATH + Path.DirectorySeparatorChar + "toc_config.xml"))
                if (File.Exists(newBasePath + Path.DirectorySeparatorChar + "en-us" + Path.DirectorySeparatorChar + "toc_config.xml"))
                    BASE_HELP_PATH = newBasePath + Path.DirectorySeparatorChar + "en-us";
                else
                {
                    //if "en-us" path/toc_config.xml doesn't exist, scan language folder names to find the first one with a toc_config.xml
                    //  all language folders should share the same toc configuration
                    foreach (var subFolderName in AppSettings.Globals.getLanguageFolderNames())
                    {
                        if (File.Exists(newBasePath + Path.DirectorySeparatorChar + subFolderName + Path.DirectorySeparatorChar + "toc_config.xml"))
                        {
                            BASE_HELP_PATH = newBasePath + Path.DirectorySeparatorChar + subFolderName;
                            break;
                        }
                    }
                }
            BindTOCData(BASE_HELP_PATH);
        }

        public static bool IsUnix()
        {
            // The presence of the Mono.Runtime type is used as the test for running under Mono.
            return Type.GetType("Mono.Runtime") != null;
        }

        public void BindTOCData(string path)
        {
            string configPath = Path.Combine(path, "toc_config.xml");
            try
            {
                // The static lists are replaced only after Parse returns, so a missing config file
                // leaves the previous PHYSICS, TOPICS, BOOKS and TOPICS_AND_BOOKS in place while
                // the instance bindings are cleared.
                this._parser.Parse(configPath);
                TOCModel.PHYSICS = _parser.PHYSICS;
                TOCModel.TOPICS = _parser.TOPICS;
                TOCModel.BOOKS = _parser.BOOKS;
                TOCModel.TOPICS_AND_BOOKS = _parser.TOPICS_AND_BOOKS;
            }
            catch (FileNotFoundException)
            {
                //while bad for user experience, a file we do not have shouldn't crash the program
                BINDINGS = new List<TreeViewBinding>();
                // The lookup methods query FLATTENED_BINDINGS directly, so it has to be an empty
                // list here rather than null.
                FLATTENED_BINDINGS = new List<TreeViewBinding>();
                INTRODUCTION_BINDING_ID = string.Empty;
                return;
            }
            // These are assigned only on a successful parse; after a missing file they keep
            // whatever the last successful load set.
            MAPDL_COMMAND_REFERENCE_BOOK = _parser.MAPDL_COMMAND_REFERENCE_BOOK;
            MAPDL_VM_PROBLEMS_BOOK = _parser.MAPDL_VM_PROBLEMS_BOOK;
            this.BINDINGS = _parser.BINDINGS;
            this.FLATTENED_BINDINGS = _parser.FLATTENED_BINDINGS;
            this.INTRODUCTION_BINDING_ID = _parser.INTRODUCTION_BINDING_ID;
        }

        /// <summary>
        /// Find the binding that has the corresponding id
        /// </summary>
        /// <param name="bindingID">The id associated with the binding you seek</param>
        /// <returns>A the binding or null if it is not found</returns>
        public TreeViewBinding FindBinding(string bindingID)
        {
            //see if they an exact match
            var binding = FLATTENED_BINDINGS.FirstOrDefault(bind => bind.BindingID.Trim().Equals(bindingID.Trim()));
            // The anchor is dropped only when the full id has no match, so ids that contain "#"
            // can still match exactly, e.g. "page#sec" falls back to "page".
            if (binding == null && bindingID.Contains("#"))
            {
                //then they just want the current page
                bindingID = bindingID.Substring(0, bindingID.IndexOf("#"));
                binding = FLATTENED_BINDINGS.FirstOrDefault(bind => bind.BindingID.Trim().Equals(bindingID.Trim()));
            }
            return binding;
        }
        /// <summary>
        /// Find all bindings where their file component matches the file provided
        /// </summary>
        /// <param name="fileName">The name of the file to match to</param>
        /// <returns>A list of bindings that match the criterion or an empty list if it is not found</returns>
        /// <remarks>If there are no matches to the entire file location, it will search for the file past anchor points in case it is a topic</remarks>
        public List<TreeViewBinding> FindBindingByFileName(string fileName)
        {
            // Separators are normalized and a leading "/" is required, so "a.html" matches
            // ".../a.html" but not ".../ba.html".
            List<TreeViewBinding> ret = (from n in FLATTENED_BINDINGS where n.FileLocation.Replace("\\", "/").EndsWith("/" + fileName) select n).ToList();
            if (ret.Count == 0)
            {
                // Without "#" the second query repeats the first and also returns an empty list.
                if (fileName.Contains("#"))
                {
                    //then they just want the current page
                    fileName = fileName.Substring(0, fileName.IndexOf("#", StringComparison.Ordinal));
                }
                ret = (from n in FLATTENED_BINDINGS where n.FileLocation.Replace("\\", "/").EndsWith("/" + fileName) select n).ToList();
            }
            return ret;
        }

        public List<TreeViewBinding> FindBindingByID(string bindingID)
        {
            // Unlike FindBinding, this compares ordinally without trimming and does not strip an
            // anchor.
            var ret = (from n in FLATTENED_BINDINGS where n.BindingID == bindingID select n).ToList();
            return ret;
        }

        /// <summary>
        /// See if there is a corresponding title to a page through its binding id
        /// </summary>
        /// <param name="bindingID">The id associated with the binding you seek</param>
        /// <returns>Return the corresponding title or if none is found, the bindingID</returns>
        public string GetTitle(string bindingID)
        {
            var binding = FindBinding(bindingID);
            // The id that was asked for is returned when no binding matches, and the binding's own
            // id when its title is null.
            return binding != null ? binding.Title ?? binding.BindingID : bindingID;
        }

        /// <summary>
        /// See if there is a corresponding long title to a page through its binding id
        /// </summary>
        /// <param name="bindingID">The id associated with the binding you seek</param>
        /// <returns>Return the corresponding long title or if none is found, the bindingID</returns>
        public string GetLongTitle(string bindingID)
        {
            var binding = FindBinding(bindingID);
            return binding != null ? binding.LongTitle ?? binding.BindingID : bindingID;
        }
    }
}
