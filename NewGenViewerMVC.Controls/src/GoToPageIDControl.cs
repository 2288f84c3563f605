/*
 * Shows a small dialog that asks for a page location and offers Go and Cancel buttons. Pressing
 * Enter in the text box or clicking Go raises OnClick with the trimmed text wrapped in
 * GoToPageIDEventArgs. Go never closes the dialog, so closing it after a jump is up to the
 * subscriber. Escape or Cancel closes it without raising anything. The text box takes focus once
 * the dialog is shown.
 */
using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.Drawing;
using System.IO;

namespace NewGenViewerMVC.Controls
{
    public sealed class GoToPageIDControl : Dialog
	{
		public delegate void Click(object sender, GoToPageIDEventArgs args);
		public event Click OnClick;

		private readonly TextBox txtPageID;
		private readonly Button btnGo;

        string GraphicsPath;
        public GoToPageIDControl()
		{
            // Resolves to a Graphics folder next to the running executable, so the icon file must
            // be deployed there for construction to succeed.
            GraphicsPath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + Path.DirectorySeparatorChar + "Graphics" + Path.DirectorySeparatorChar;

            Icon = new Icon(GraphicsPath + "MELMEDEX_HELP.png");
			// The dialog opens at its minimum size of 300 by 100.
			MinimumSize = new Size(300, 100);
			Size = MinimumSize;

			Font font = new Font(Font.FamilyName, 10, FontStyle.Bold);

			Label lblPrompt = new Label(HelpViewerControlStrings.EnterPageLocationColon);
			lblPrompt.Font = font;

			txtPageID = new TextBox();
			txtPageID.Font = font;
			txtPageID.KeyUp += txtPageID_KeyUp;

			btnGo = new Button(HelpViewerControlStrings.Go);
			btnGo.Font = font;
			btnGo.Click += btnGo_Click;

			Button btnCancel = new Button(HelpViewerControlStrings.Cancel);
			btnCancel.Font = font;
			btnCancel.Click += btnCancel_Click;

			TableLayoutPanel tblOuter = new TableLayoutPanel();

			// adding row definitions
			tblOuter.Rows.Add(TableLayoutSizeType.Absolute, 10);
			tblOuter.Rows.Add(TableLayoutSizeType.Auto, 1);
			tblOuter.Rows.Add(TableLayoutSizeType.Auto, 2);
			tblOuter.Rows.Add(TableLayoutSizeType.Absolute, 5);
			tblOuter.Rows.Add(TableLayoutSizeType.Auto, 3);
			tblOuter.Rows.Add(TableLayoutSizeType.Absolute, 5);

			// adding col definitions
			tblOuter.Columns.Add(TableLayoutSizeType.Absolute, 5);
			tblOuter.Columns.Add(TableLayoutSizeType.Percent, 100);
			tblOuter.Columns.Add(TableLayoutSizeType.Auto, 1);
			tblOuter.Columns.Add(TableLayoutSizeType.Auto, 2);
			tblOuter.Columns.Add(TableLayoutSizeType.Absolute, 5);

			tblOuter.Controls.Add(lblPrompt, 1, 1, 1, 3);
			tblOuter.Controls.Add(txtPageID, 2, 1, 1, 3);

			tblOuter.Controls.Add(btnGo, 4, 2, 1, 1);
			tblOuter.Controls.Add(btnCancel, 4, 3, 1, 1);

			Controls.Add(tblOuter);
		}

		void txtPageID_KeyUp(object sender, KeyEventArgs args)
		{
			if (args.KeyCode == Keys.Enter)
				Go(sender);
			else if (args.KeyCode == Keys.Escape)
				Close();
		}

		void btnCancel_Click(object sender, EventArgs args)
		{
			Close();
		}

		void btnGo_Click(object sender, EventArgs args)
		{
			Go(sender);
		}

		void Go(object sender)
		{
			if (OnClick != null)
			{
				// The sender is the text box or the Go button, depending on which path triggered
				// the call. Whitespace is trimmed, so an entry of only spaces yields an empty
				// PageID.
				OnClick(sender, new GoToPageIDEventArgs(txtPageID.Text.Trim()));
			}
		}

		protected override void OnShown(EventArgs args)
		{
			// Focus is set after the base handler runs, so the dialog is already showing when the
			// text box takes it.
			base.OnShown(args);
			txtPageID.Focus();
		}
	}
}
