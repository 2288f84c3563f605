/*
 * Enumerates two display kinds, fixed at values zero and one.
 */
namespace NewGenViewerMVC.Data
{
   public enum DisplayType
   {
       SearchResults = 0,
       HtmlPage = 1
   }
}
