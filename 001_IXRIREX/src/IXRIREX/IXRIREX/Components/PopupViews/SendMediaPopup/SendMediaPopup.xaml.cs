/*
 * Builds a bottom-anchored popup that lists users from a SendMediaPopupViewModel and lets the
 * viewer pick recipients. OnAppearing turns each model user into a SelectUserViewCell and
 * subscribes UserSelected to it. UserSelected rereads every user's IsSelected flag to fill the
 * recipient summary and to switch the bottom button between a white Cancel and a green Send. The
 * header row switches between two states through ToggleSearchBar and the search icon handler: a
 * Send to label with the summary, or a search entry with a cancel icon. UsersSelected is state set
 * by UserSelected and cleared in OnDisappearing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace IXRIREX
{
	public class SendMediaPopup : PopupPage
	{
		/// <summary>
		/// Vertical stack that receives one SelectUserViewCell per model user; it sits inside
		/// UsersListScrollView so long lists scroll.
		/// </summary>
		public StackLayout UsersListLayout { get; set; }

		ScrollView UsersListScrollView { get; set; }

		ContentViewButton SendButton { get; set; }

		CustomEntry SearchBar { get; set; }

		Label SendToLabel { get; set; }

		/// <summary>
		/// Comma-joined names of the selected users, shown under the Send to label; cleared and
		/// hidden when UserSelected finds nothing selected.
		/// </summary>
		Label UsersToSend { get; set; }

		SvgCachedImage CancelIcon { get; set; }

		IxrirexIconLabel searchIcon { get; set; }

		/// <summary>
		/// True while at least one model user had IsSelected set when UserSelected last ran.
		/// </summary>
		bool UsersSelected { get; set; }

		public SendMediaPopup ()
		{
			UsersSelected = false;

			BackgroundColor = Color.Black.MultiplyAlpha(0.5);

			// Slides the popup in from the right and back out to the right, 200 ms each way, at
			// constant speed.
			MoveAnimation movePopupAnimations = new MoveAnimation
			{
				PositionIn = MoveAnimationOptions.Right,
				DurationIn = 200U,
				PositionOut = MoveAnimationOptions.Right,
				DurationOut = 200U,
				EasingIn = Easing.Linear,
				EasingOut = Easing.Linear
			};
			Animation = movePopupAnimations;

			NavigationPage.SetHasNavigationBar(this, false);

			searchIcon = new IxrirexIconLabel()
			{
				IconFontName = IxrirexConstants.FONT_IONICONS,
				Icon = IxrirexConstants.FA_ISEARCH,
				IconSize = 25,
				IconColor = Color.Black,
				VerticalOptions = LayoutOptions.Center
			};

			var SearchIconHolder = new ContentViewButton
			{
				Padding = new Thickness(10, 10),
				Content = searchIcon
			};
			// Always opens search mode, whereas a tap on the header toggles; it hides both labels
			// and shows the cancel icon.
			SearchIconHolder.Clicked += async (sender, e) =>
				{
					SearchBar.IsVisible = true;
					SendToLabel.IsVisible = false;
					UsersToSend.IsVisible = false;
					CancelIcon.IsVisible = true;

					// Focus is requested 250 ms after the entry is made visible rather than in the
					// same step that shows it.
					await Task.Delay(250);
					SearchBar.Focus();
				};

			SearchBar = new CustomEntry
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontSize = 15,
				Placeholder = "Search",
				PlaceholderColor = IxrirexConstants.IXRIREX_MID_GREY,
				TextColor = Color.Black,
				IsVisible = false,
				HasBorder = false
			};

			SendToLabel = new Label
			{
				FontAttributes = FontAttributes.Bold,
				FontSize = 15,
				TextColor = Color.Black,
				Text = "Send to",
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			UsersToSend = new Label
			{
				FontSize = 9,
				TextColor = IxrirexConstants.IXRIREX_MID_GREY,
				IsVisible = false,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			var SearchEntryHolder = new StackLayoutButton()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Spacing = 0,
				Children =
				{
					SendToLabel,
					UsersToSend,
					SearchBar
				}
			};
			SearchEntryHolder.Clicked += (sender, e) => 
				{
				ToggleSearchBar();
			};

			CancelIcon = new SvgCachedImage
			{
				HeightRequest = 20,
				WidthRequest = 20,
				IsVisible = false,
				Source = IxrirexConstants.CircleXGrey,
				VerticalOptions = LayoutOptions.Center
			};

			var CancelIconHolder = new ContentViewButton
			{
				Padding = new Thickness(10, 10),
				Content = CancelIcon
			};
			// The cancel icon is visible only in search mode, so this guard means the tap can only
			// close the search entry.
			CancelIconHolder.Clicked += (sender, e) => 
				{
				if (CancelIcon.IsVisible)
				{
					ToggleSearchBar();
				}
			};

			var SearchRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(0),
				MinimumHeightRequest = 45,
				Children =
				{
					SearchIconHolder,
					SearchEntryHolder,
					CancelIconHolder
				}
			};

			UsersListLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 0
			};

			UsersListScrollView = new ScrollView
			{
				Orientation = ScrollOrientation.Vertical,
				Content = UsersListLayout
			};

			SendButton = new ContentViewButton()
			{
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(15, 15),
				Content = new Label
				{
					FontFamily = IxrirexConstants.HELVETICA_NEUI,
					TextColor = Color.Black,
					Text = "Cancel",
					FontSize = 20,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				}
			};
			// Dims the button label to half opacity for 100 ms as tap feedback, then closes the
			// popup through PopupNavigation whether the button shows Cancel or Send.
			SendButton.Clicked += async (sender, e) =>
				{
					(SendButton.Content as Label).Opacity = 0.5;
					await Task.Delay(100);
					(SendButton.Content as Label).Opacity = 1;

					if (UsersSelected)
					{
						await PopupNavigation.PopAsync();
					}
					else
					{
						await PopupNavigation.PopAsync();
					}
				};

			var MainLayout = new StackLayoutButton()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				BackgroundColor = Color.White,
				Spacing = 0,
				Children =
				{
					SearchRow,
					new BoxView
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HeightRequest = 1,
						BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY
					},
					UsersListScrollView,
					new BoxView
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HeightRequest = 1,
						BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY
					},
					SendButton
				}
			};
			MainLayout.Clicked += (sender, e) => 
				{
				return;
			};

			Content = MainLayout;
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing();

			try
			{
				// If BindingContext is not a SendMediaPopupViewModel, MODEL is null and the Count
				// access throws; the empty catch then leaves the list unfilled.
				SendMediaPopupViewModel MODEL = BindingContext as SendMediaPopupViewModel;

				if (MODEL.UsersList.Count > 0)
				{
					for (int i = 0; i < MODEL.UsersList.Count; i++)
					{
						// Each cell wraps one model user, and its UserSelected event routes back
						// to this page so the header and button are refreshed.
						SelectUserViewCell selectCell = new SelectUserViewCell(MODEL.UsersList[i]);
						UsersListLayout.Children.Add(selectCell);
						selectCell.UserSelected += UserSelected;
					}
				}
			}
			catch (Exception)
			{
			}
		}

		void UserSelected (object sender, EventArgs e)
		{
			try
			{
				SendMediaPopupViewModel MODEL = BindingContext as SendMediaPopupViewModel;

				if (MODEL != null && MODEL.UsersList != null)
				{
					// Recomputes from the whole list rather than from the sender cell, so names
					// stay in list order; with A selected, B not and C selected the summary reads
					// A, C.
					var usernames = from user in MODEL.UsersList where user.IsSelected select user.Name;
					if (usernames.Count() > 0)
					{
						// With any selection the bottom button becomes a green Send; with none it
						// returns to a white Cancel and the summary text is cleared.
						UsersToSend.Text = string.Join(", ", usernames);
						UsersToSend.IsVisible = true;
						(SendButton.Content as Label).Text = "Send";
						(SendButton.Content as Label).TextColor = Color.White;
						SendButton.BackgroundColor = IxrirexConstants.IXRIREX_GREEN;
					
						UsersSelected = true;
					}
					else
					{
						UsersToSend.IsVisible = false;
						(SendButton.Content as Label).Text = "Cancel";
						(SendButton.Content as Label).TextColor = Color.Black;
						SendButton.BackgroundColor = Color.White;
						UsersSelected = false;
						UsersToSend.Text = "";
					}
				}

				// Picking a user while searching closes the search entry, clears its text and
				// restores the label state, matching the closing branch of ToggleSearchBar.
				if (SearchBar.IsVisible)
				{
					SearchBar.Unfocus();
					SearchBar.IsVisible = false;
					SendToLabel.IsVisible = true;
					UsersToSend.IsVisible = true;
					CancelIcon.IsVisible = false;
					SearchBar.Text = null;
				}
			}
			catch (Exception)
			{
			
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			UsersSelected = false;

			// Forces a garbage collection each time the popup leaves the screen.
			GC.Collect();
		}

		/// <summary>
		/// Flips the header between search mode and label mode; closing unfocuses the entry and
		/// clears its text, opening shows the entry and focuses it after a 250 ms pause.
		/// </summary>
		async void ToggleSearchBar()
		{
			if (SearchBar.IsVisible)
			{
				SearchBar.Unfocus();
				SearchBar.IsVisible = false;
				SendToLabel.IsVisible = true;
				UsersToSend.IsVisible = true;
				CancelIcon.IsVisible = false;
				SearchBar.Text = null;
			}
			else
			{
				SearchBar.IsVisible = true;
				SendToLabel.IsVisible = false;
				UsersToSend.IsVisible = false;
				CancelIcon.IsVisible = true;

				await Task.Delay(250);
				SearchBar.Focus();
			}
		}
	}
}
