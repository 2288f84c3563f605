/*
 * Builds a menu with a single feedback entry and raises OnGiveYourFeedbackClick on click, passing
 * the menu itself rather than the clicked item as sender.
 */
using Melmedex.UI.Toolkit;

namespace NewGenViewerMVC.Controls
{
	public class FeedbackMenu : Menu
	{
		public delegate void GiveYourFeedback(object sender);
		public event GiveYourFeedback OnGiveYourFeedbackClick;

		public FeedbackMenu(string MenuName)
		{
			Text = MenuName;

            var giveFeedback = new MenuItem(HelpViewerControlStrings.GiveYourFeedback);
            giveFeedback.Clicked += feedback_Clicked;
            Items.Add(giveFeedback);
        }

		void feedback_Clicked(object sender, MenuItemClickEventArgs args)
		{
			if (OnGiveYourFeedbackClick != null)
			{
				OnGiveYourFeedbackClick(this);
			}
		}
	}
}
