/*
 * Builds a bordered card for one music track: a poster image above a small grid that holds a play
 * button beside the track title and the artist name. Every shown value comes from bindings on the
 * item set as the cell's BindingContext: TrackPosterUrl, PlayButtonSource, TrackTitle and
 * ProfileName. Taps on the poster and on the play button go to commands on the BindingContext
 * found three Parent levels up. The cell therefore relies on being placed at that depth under a
 * page bound to ProjectOnlineMusicViewModel or ProjectPhoneMusicViewModel.
 */
using FFImageLoading.Forms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Forms.Controls;

namespace IXRIREX
{
	public class ProjectSelectMusicCell : ContentView
    {
		public ProjectSelectMusicCell ()
		{
			// The border is 1 wide on Android and 2 on other platforms, and the bottom padding of
			// 15 is larger than the other sides (5, 7, 5).
			CustomFrame content = new CustomFrame () {
				HasShadow = false,
				Radius = 0,
				HasBorder = true,
				BorderWidth = Device.OS == TargetPlatform.Android ? 1 : 2,
				BorderColor = Color.Black,
				VerticalOptions = LayoutOptions.Start,
				Padding = new Thickness(5, 7, 5, 15),
				Margin = 5
			};


			// Column 0 sizes to the play button and column 1 takes the rest of the width for the
			// text. Each row sizes to its content.
			var projectDetailsGrid = new Grid{
				ColumnDefinitions = {
					new ColumnDefinition{
						Width = new GridLength (1, GridUnitType.Auto) //column
					},
					new ColumnDefinition{
						Width = new GridLength (1, GridUnitType.Star) //column
					}
				},
				RowDefinitions = {
					new RowDefinition{
						Height = new GridLength (1, GridUnitType.Auto) //row
					},
					new RowDefinition{
						Height = new GridLength (1, GridUnitType.Auto) //row
					},
					new RowDefinition{
						Height = new GridLength (1, GridUnitType.Auto) //row
					}
				},
				RowSpacing = 2,
				ColumnSpacing = 5,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};


			var profileImage = new CachedImageButton{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = 0,
				LoadingPlaceholder = "loading.jpg",
				ErrorPlaceholder = "not_found.jpg",
				WidthRequest = 100,
				HeightRequest = 130,
				Aspect = Aspect.Fill
			};
			profileImage.SetBinding (FFImageLoading.Forms.CachedImage.SourceProperty, "TrackPosterUrl");
			// The exact runtime type picks the target: a ProjectOnlineMusicViewModel gets the
			// call, and any other type is cast to ProjectPhoneMusicViewModel. The tapped image's
			// BindingContext, the track item, is passed as the command parameter.
			profileImage.Clicked += (s, e) => {

				if ((this.Parent.Parent.Parent.BindingContext).GetType () == typeof(ProjectOnlineMusicViewModel))
					(this.Parent.Parent.Parent.BindingContext as ProjectOnlineMusicViewModel).AlbumTappedCommand.Execute (((CachedImage)s).BindingContext);
				else
					(this.Parent.Parent.Parent.BindingContext as ProjectPhoneMusicViewModel).AlbumTappedCommand.Execute (((CachedImage)s).BindingContext);
			};

			var playButton = new IxrirexCircleImage {
				HeightRequest = 30,
				WidthRequest = 33,
				MinimumHeightRequest = 30,
				MinimumWidthRequest = 33
			};
			// OneWay binding: the icon follows the item's PlayButtonSource, and the button never
			// writes a value back.
			playButton.SetBinding (Image.SourceProperty, "PlayButtonSource", BindingMode.OneWay);
			// Dispatches the same way as the poster tap, but to AlbumPlayCommand, with the
			// sender's BindingContext as the parameter.
			playButton.Clicked += (s, e) => {
				if ((this.Parent.Parent.Parent.BindingContext).GetType () == typeof(ProjectOnlineMusicViewModel))
					(this.Parent.Parent.Parent.BindingContext as ProjectOnlineMusicViewModel).AlbumPlayCommand.Execute (((View)s).BindingContext);
				else
					(this.Parent.Parent.Parent.BindingContext as ProjectPhoneMusicViewModel).AlbumPlayCommand.Execute (((View)s).BindingContext);
			};


			var title = new ExtendedLabel {
				FontSize = 14,
				LineBreakMode = LineBreakMode.TailTruncation,
				FontName = IxrirexConstants.ADOBE_GOTHICS_BOLD,
				FriendlyFontName = IxrirexConstants.ADOBE_GOTHICS_BOLD,
				FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD
			};
			title.SetBinding (Label.TextProperty, "TrackTitle");



			var artist = new ExtendedLabel {
				FontSize = 14,
				LineBreakMode = LineBreakMode.TailTruncation,
				FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD
			};

			artist.SetBinding (Label.TextProperty, "ProfileName");

			// The play button sits in column 0 and spans rows 0 and 1, so it stands beside both
			// the title (row 0) and the artist (row 1) in column 1.
			projectDetailsGrid.Children.Add (playButton, 0, 0); //column, row
			Grid.SetRowSpan (playButton, 2);
			projectDetailsGrid.Children.Add (title, 1, 0);
			projectDetailsGrid.Children.Add (artist, 1, 1);



			StackLayout stack = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = 5.0,
				Spacing = 5.0,
				Children = {
					profileImage,
					projectDetailsGrid
				}
			};


			content.Content = stack;

			this.Content = content;
		}
	}
}
