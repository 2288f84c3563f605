using HelpViewer.Lib;
using System.Collections.Generic;

namespace NewGenViewerMVC.Models
{
    /// <summary>
    /// Reads a toc.xml file into tree bindings, plus lists of the physics, topic and book names
    /// found in it.
    /// </summary>
    public interface ITOCParser
    {
        /// <summary>
        /// Used to replace calls for "Command Reference Book"
        /// </summary>
        KeyValuePair<string, string> MAPDL_COMMAND_REFERENCE_BOOK { get; }

        /// <summary>
        /// Used to replace calls for "Verification Manual Troubleshooting"
        /// </summary>
        KeyValuePair<string, string> MAPDL_VM_PROBLEMS_BOOK { get; }

        /// <summary>
        /// Used to replace calls for "Introduction"
        /// </summary>
        string INTRODUCTION_BINDING_ID { get; }

        /// <summary>
        /// Parses the toc.xml file from the given path.
        /// </summary>
        /// <param name="tocPath"></param>
        void Parse(string tocPath);

        List<TreeViewBinding> BINDINGS { get; }
  
        List<TreeViewBinding> FLATTENED_BINDINGS { get; }

        /// <summary>
        /// returns list of all of the toc physics (e.g. Mechanical APDL, Workbench LS-DYNA)
        /// </summary>
        List<string> PHYSICS { get; }

        /// <summary>
        /// returns list of all of the toc topics (e.g. Advanced Analysis Techniques Guide, Command Reference Guide)
        /// </summary>
        List<string> TOPICS { get; }
        
        /// <summary>
        /// returns a list of all of the toc book names (e.g. Display Commands, Erase and Refresh Commands), but no duplicates (e.g. doesn't contain "Miscellaneous" multiple times)
        /// </summary>
        List<string> BOOKS { get; }

        Dictionary<string, List<string>> TOPICS_AND_BOOKS { get; }
    }
}
