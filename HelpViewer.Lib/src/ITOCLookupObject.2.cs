using System.Collections.Generic;

namespace HelpViewer.Lib
{
    /// <summary>
    /// simple interface to hold the essential methods of support in the TOCLookup class
    /// </summary>
    public interface ITOCLookupObject
    {
        /// <summary>
        /// A file can map to several bindings, so the result is a sequence.
        /// </summary>
        IEnumerable<PageBinding> FindBindingByFileName(string filename);

        string GenerateBreadcrumb(string pageLocation);

        bool IsContextValid(PageBinding binding, Annotation annotation);
    }
}
