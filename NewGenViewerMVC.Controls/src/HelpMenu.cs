/*
 * Builds the help menu: using help (Ctrl+H), a separator, legal notice, feedback, another
 * separator and the about entry. Each entry forwards its click through its own event, with the
 * menu as sender, and raises nothing when no one is subscribed.
 */
using Melmedex.UI.Toolkit;

namespace NewGenViewerMVC.Controls
{
	public class HelpMenu : Menu
	{
		public delegate void FeedBackItemClicked(object sender);
		public event FeedBackItemClicked OnFeedBackItemClicked;

		public delegate void UseHelpItemItemClicked(object sender);
		public event UseHelpItemItemClicked OnUseHelpItemClicked;

		public delegate void LegalNoticeClicked(object sender);
		public event LegalNoticeClicked OnLegalNoticeItemClicked;

		public delegate void AboutClicked(object sender);
		public event AboutClicked OnAboutClicked;

		/// <summary>
		/// These are kept as fields so OptionsEnabled can reach them after construction.
		/// </summary>
		private MenuItem miUseHelp, miLegalNotice, miFeedback, miAbout;

		public HelpMenu(string helpMenu)
		{
			Text = helpMenu;

			miUseHelp = new MenuItem(HelpViewerControlStrings.UsingHelp);
			miLegalNotice = new MenuItem(HelpViewerControlStrings.LegalNotice);
			miFeedback = new MenuItem(HelpViewerControlStrings.Feedback);
			miAbout = new MenuItem(HelpViewerControlStrings.AboutMELMEDEXHelpViewer);

            miUseHelp.SetShortcut(Keys.Control | Keys.H);

			miUseHelp.Clicked += useHelpItem_Clicked;
			miLegalNotice.Clicked += legalNoticeHelp_Clicked;
			miFeedback.Clicked += fbItem_Clicked;
			miAbout.Clicked += miAbout_Clicked;
		
			Items.Add(miUseHelp);
			Items.Add(new MenuSeparator());
			Items.Add(miLegalNotice);
			Items.Add(miFeedback);
			Items.Add(new MenuSeparator());
			Items.Add(miAbout);
		}

		void miAbout_Clicked(object sender, MenuItemClickEventArgs args)
		{
			if (OnAboutClicked != null)
			{
				// The menu, not the clicked item, is passed, so subscribers identify the action by
				// the event alone.
				OnAboutClicked(this);
			}
		}

		void fbItem_Clicked(object sender, MenuItemClickEventArgs args)
		{
			if (OnFeedBackItemClicked != null)
			{
				OnFeedBackItemClicked(this);
			}
		}

		void legalNoticeHelp_Clicked(object sender, MenuItemClickEventArgs args)
		{
			if (OnLegalNoticeItemClicked != null)
			{
				OnLegalNoticeItemClicked(this);
			}
		}

		void useHelpItem_Clicked(object sender, MenuItemClickEventArgs args)
		{
			if (OnUseHelpItemClicked != null)
			{
				OnUseHelpItemClicked(this);
			}
		}

		/// <summary>
		/// This property is write-only and toggles using help, legal notice and feedback together,
		/// while the about entry stays enabled whatever the value.
		/// </summary>
		public bool OptionsEnabled
		{
			set
			{
				miUseHelp.Enabled = value;
				miLegalNotice.Enabled = value;
				miFeedback.Enabled = value;
			}
		}
	}
}
