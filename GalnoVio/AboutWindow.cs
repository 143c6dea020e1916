/*
 * Builds a fixed information window in Xwt: a logo beside a stack of contact labels, then a
 * prompt, then a profile picture beside a second label stack, then a Close button. Both closing
 * the window and clicking the button dispose it, so each instance is shown once.
 */
using Xwt;
using Xwt.Drawing;

namespace GalnoVio
{
	class AboutWindow : Window
	{
		public AboutWindow()
		{
			Title = "Information";
			Width = 550;

			// Disposing on close means a closed window cannot be shown again; callers must
			// construct a new instance.
			Closed += (sender, e) =>
			{
				Dispose();
			};

			// Reuses the icon kept on MainWindow instead of loading one here.
			Icon = MainWindow.AboutIcon;

			// FromResource looks images up by embedded resource name, so these namespace-prefixed
			// names must match resources built into the assembly.
			var logoImageView = new ImageView {Image = Image.FromResource("GalnoVio.logo.png")};
			var ProfileKzImageView = new ImageView {Image = Image.FromResource("GalnoVio.profile.jpg")};

			// The body stacks two horizontal rows vertically; in each row the picture sits left
			// and its labels right, and PackStart(child, true, true) lets each child expand and
			// fill.
			var bodyvBox = new VBox { ExpandVertical = true, ExpandHorizontal = true };

			var header1hBox = new HBox{ ExpandVertical = true, ExpandHorizontal = true };
			header1hBox.PackStart(logoImageView, true, true);

			var renlaTorAddressvBox = new VBox{ ExpandVertical = true, ExpandHorizontal = true };

			renlaTorAddressvBox.PackStart (new Label ("Imaging Research Lab"), true, true);
			renlaTorAddressvBox.PackStart (new Label ("Department of Electrical and Computer Engineering"), true, true);
			renlaTorAddressvBox.PackStart (new Label ("Northfield Institute of Technology"), true, true);
			renlaTorAddressvBox.PackStart (new Label ("Building 4, Main Campus, Riverside,"), true, true);
			renlaTorAddressvBox.PackStart (new Label ("00000 Sampletown, Exampleland."), true, true);
			renlaTorAddressvBox.PackStart (new Label ("+00-00000-00000, +00-00000-00001 (fax)"), true, true);
			renlaTorAddressvBox.PackStart (new Label ("http://lab.institute.example"), true, true);
			renlaTorAddressvBox.PackStart (new Label ("00000 Sampletown, Exampleland."), true, true);
			header1hBox.PackStart(renlaTorAddressvBox, true, true);

			bodyvBox.PackStart(header1hBox);

			bodyvBox.PackStart (new Label ("For questions or clarifications:") { Margin = 40 });

			var header2hBox = new HBox{ ExpandVertical = true, ExpandHorizontal = true};
			header2hBox.PackStart(ProfileKzImageView, true, true);

			var profileKzvBox = new VBox{ ExpandVertical = true, ExpandHorizontal = true};

			profileKzvBox.PackStart (new Label ("Jane Doe, Ph.D."), true, true);
			profileKzvBox.PackStart (new Label ("Dept. of Electrical and Computer Engineering"), true, true);
			profileKzvBox.PackStart (new Label ("Northfield Institute of Technology"), true, true);
			profileKzvBox.PackStart (new Label ("http://www.janedoe.example"), true, true);
			profileKzvBox.PackStart (new Label ("jane.doe@institute.example"), true, true);
			header2hBox.PackStart(profileKzvBox, true, true);

			bodyvBox.PackStart(header2hBox);

			var closeButton = new Button ("Close") { ExpandHorizontal = true, HorizontalPlacement = WidgetPlacement.Center, Margin = 50, MinWidth = 100};
			closeButton.Clicked += (sender, e) => 
			{
				Dispose();
			};
			// Expand true with fill false gives the button extra space while it keeps its own
			// size, centred and at least 100 wide.
			bodyvBox.PackStart (closeButton, true, false);
			Content = bodyvBox;
		}
	}
}
