/*
 * Carries the page location text entered in the go-to dialog.
 */
using Melmedex.UI.Toolkit;

namespace NewGenViewerMVC.Controls
{
	public class GoToPageIDEventArgs : EventArgs
	{
		public string PageID { get; set; }

		public GoToPageIDEventArgs(string pageID)
		{
			PageID = pageID;			
		}
	}
}
