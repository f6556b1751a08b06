/*
 * Lays out the setup screen in code: a gray strip and a top bar with a back button and a centered
 * title, a divider, then a question and two tall tiles, Record Alone and Feature A Friend. The
 * back button and both tiles bind their tap commands by name to BackCommand, RecordAloneCommand
 * and FeatureFriendCommand, which ProjectsSetupViewModel exposes, so taps reach the view model and
 * not page code. Through IAnimationPage the page also supplies a short slide-in from the right and
 * leaves the animation's start and finish callbacks empty.
 */
using System.Collections.Generic;

using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.MediaManager;
using PushNotification.Plugin;
using Plugin.Media.Abstractions;
using Plugin.Media;
using XLabs;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup;
using Acr.UserDialogs;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;

namespace IXRIREX
{
	public class ProjectsSetupPage : BaseView, IAnimationPage
	{
		public ProjectsSetupPage ()
		{
			//set the main background color
			this.BackgroundColor = IxrirexConstants.appBackgroundColor;

			//set up global elements for cross-platform implementation
			NavigationPage.SetHasNavigationBar (this, false); //hides the default navigation bar and then we create our own within the content page

			// A plain gray band, ToPixels(38) high, sits above the top bar in the same color.
			StackLayout topStrip = new StackLayout{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = IxrirexConstants.ToPixels(38),
				BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY
			};

			var name = new StackLayout {
				Padding = new Thickness(20, 0, 0, 0),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Children = {
					new Label {
						Text = "Setup",
						FontSize = 20,
						TextColor = IxrirexConstants.IXRIREX_BLACK,
						HorizontalTextAlignment = TextAlignment.Center,
						FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD
					}
				}
			};

			// An empty 40x40 view takes the bar's right-hand slot, opposite the back button.
			var dummyRight = new ContentView {
				HeightRequest = 40,
				WidthRequest = 40,
			};

			// The back arrow is drawn from the WHITEBACK SVG at 20x20. The dictionary is passed to
			// the SVG source as text replacements.
			SvgCachedImage svgBack = new SvgCachedImage {
				Source = new SvgImageSource (IxrirexConstants.WHITEBACK, 0, 0, true, new Dictionary<string, string> { { "#fff", "#fffff" } }),
				HeightRequest = 20,
				WidthRequest = 20
			};

			var backButton = new ContentViewButton {
				Padding = new Thickness(0, 10, 10, 10)
			};
			backButton.Content = svgBack;
			// tap is the ContentViewButton's gesture recognizer. Binding its Command to
			// BackCommand makes a tap pop the page through the view model.
			backButton.tap.SetBinding (TapGestureRecognizer.CommandProperty, "BackCommand");

			// Holds three slots in one row: the back button at Start, the title at CenterAndExpand
			// and the empty view at End.
			StackLayout topbar = new StackLayout { 
				Padding = new Thickness(0, 0, 0, 0),
				Spacing = 0,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT,
				BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY,
				Children = {
					new StackLayout { 
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.Start,
						Padding = new Thickness(IxrirexConstants.ToPixels(15), 0, 0, 0),
						Children = {
							backButton
						}
					},
					new StackLayout { 
						Padding = new Thickness(0, 0, 0, 0),
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						Children = { 
							name
						}
					},
					new StackLayout { 
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.End,
						Padding = new Thickness(IxrirexConstants.ToPixels(15), 0, 0, 0),
						Children = {
							dummyRight
						}
					}
				}
			};


			var header = new Label {
				Text = "Would you like to record this track alone or feature a friend?",
				FontSize = 18,
				TextColor = IxrirexConstants.IXRIREX_BLACK,
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness (0, 10)
			};

			// First option tile: a 50x50 icon above a label, centered inside a light grey area
			// that fills its frame.
			ContentViewButton recordAloneView = new ContentViewButton {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
				Content = new StackLayout {
					Children = {
						new SvgCachedImage {
							Source = IxrirexConstants.USER_BLACK_ICON,
							HeightRequest = 50,
							WidthRequest = 50,
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.Center,
						},
						new Label {
							Text = "Record Alone",
							FontSize = 18,
							TextColor = IxrirexConstants.IXRIREX_BLACK,
							HorizontalTextAlignment = TextAlignment.Center,
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.Center
						}
					},
					Spacing = 5,
					Padding = 0,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center
				}
			};
			// A tap anywhere on the tile runs RecordAloneCommand, which clears the shared
			// selection and pushes the recording editor.
			recordAloneView.tap.SetBinding (TapGestureRecognizer.CommandProperty, "RecordAloneCommand");




			// Second tile, laid out like the first but with the collaborators icon and its own
			// label.
			ContentViewButton featureFriendView = new ContentViewButton {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
				Content = new StackLayout {
					Children = {
						new SvgCachedImage {
							Source = IxrirexConstants.ADD_COLLABS_ICON,
							HeightRequest = 50,
							WidthRequest = 50,
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.Center
						},
						new Label {
							Text = "Feature A Friend",
							FontSize = 18,
							TextColor = IxrirexConstants.IXRIREX_BLACK,
							HorizontalTextAlignment = TextAlignment.Center,
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.Center
						}
					},
					Spacing = 5,
					Padding = 0,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center
				}
			};
			// Runs FeatureFriendCommand, which opens the share sheet with the invite text.
			featureFriendView.tap.SetBinding (TapGestureRecognizer.CommandProperty, "FeatureFriendCommand");

			// The header comes first, then each tile wrapped in a rounded CustomFrame. Both frames
			// use FillAndExpand, so they split the height left below the header.
			var options = new StackLayout {
				Spacing = 20,
				Padding = new Thickness(15),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					header,
					new CustomFrame {
						Radius = 4,
						Padding = 0,
						HasShadow = false,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
						Content = recordAloneView
					},
					new CustomFrame {
						Radius = 4,
						Padding = 0,
						HasShadow = false,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
						Content = featureFriendView
					}
				}
			};

			// From top to bottom: the gray strip, the top bar, a 2-unit light grey divider, then
			// the options.
			StackLayout rootStack = new StackLayout {
				Spacing = 0,
				Padding = new Thickness (0,0,0,0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					topStrip,
					topbar,
                    new BoxView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 2,
                        BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY
                    },
					options
                }
			};

			this.Content = rootStack;
		}

		/// <summary>
		/// A short slide from the right. The property is initialised once, so the getter returns
		/// the same instance each time.
		/// </summary>
		public IPageAnimation PageAnimation { get; } = new SlidePageAnimation { Duration = AnimationDuration.Short, Subtype = AnimationSubtype.FromRight };
		/// <summary>
		/// The animation's start and finish callbacks do nothing on this page.
		/// </summary>
		public void OnAnimationFinished (bool isPopAnimation)
		{
		}
		public void OnAnimationStarted (bool isPopAnimation)
		{
		}

		protected override void OnAppearing ()
		{
			// Always call the base first
			base.OnAppearing ();
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
		}
	}
}
