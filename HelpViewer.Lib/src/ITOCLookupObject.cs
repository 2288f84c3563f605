/*
 * Contract for finding page bindings by file name, building breadcrumbs and checking annotation
 * context.
 */
using System.Collections.Generic;

namespace HelpViewer.Lib
{
    public interface ITOCLookupObject
    {
        IEnumerable<PageBinding> FindBindingByFileName(string filename);
        string GenerateBreadcrumb(string pageLocation);

        bool IsContextValid(PageBinding binding, Annotation annotation);
    }
}
