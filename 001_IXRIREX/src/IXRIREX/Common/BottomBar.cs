/*
 * Builds the app's bottom navigation strip: a now-playing banner, a one-unit divider line and a
 * grid of five icon buttons. The home, search, notification and profile buttons each call
 * OnPageChange with their target page and the page held in CurrentPageIndex, then store the new
 * page there. OnPageChange, on the main thread, swaps every non-prominent button to its off look,
 * turns the chosen one on and raises PageChange. The record button instead opens a popup, and
 * PageChangeEventArgs carries the target and previous page plus optional selection strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Forms;
using Plugin.Media;
using Plugin.Share;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace IXRIREX
{
	public class BottomBar : ContentView
	{
		/// <summary>
		/// Filled in the constructor in display order (home, search, record, notification,
		/// profile); OnPageChange finds the button to highlight here by its Order.
		/// </summary>
		public List<BarButton> Buttons;
		public Pages CurrentPageIndex { get; set; }
		public NowPlayingBanner BottomBanner { get; set; }

		/// <summary>
		/// Kept as a field because both the OnProfileUpdated handler and the click handler reach it
		/// after the constructor has returned.
		/// </summary>
		SvgCachedImageButton profileButton;
		public event PageChangeEventHandler PageChange;
		/// <summary>
		/// Does nothing unless PageChange has a subscriber and Buttons is non-empty, and nothing if
		/// no button's Order equals e.CurrentPageIndex, so the event is not raised for a page
		/// without a button. Prominent buttons are never restyled: for a RECORDING target every
		/// other button is turned off, none is turned on, and the event still fires. The work is
		/// queued to the main thread, so a caller that sets CurrentPageIndex right after this call
		/// does so before the body runs.
		/// </summary>
		public virtual void OnPageChange(PageChangeEventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				if (PageChange != default(PageChangeEventHandler) && Buttons != default(List<BarButton>)
				    && Buttons.Count > 0)
				{
					var selectedButton = Buttons.FirstOrDefault(b => b.Order.Equals(e.CurrentPageIndex));
					if (selectedButton != default(BarButton))
					{
						foreach (BarButton b in Buttons)
						{
							if (!b.IsProminent)
							{
								// The profile button shows a user picture rather than an on/off
								// SVG pair, so its selection state is shown by swapping its
								// transformation instead of its source.
								if (b.BarIxrirexIconButton.ClassId != "ProfileImage")
								{
									b.BarIxrirexIconButton.Source = b.BarIxrirexIconButton.OffSvg;
								}
								else
								{

									b.BarIxrirexIconButton.Transformations = new List<FFImageLoading.Work.ITransformation>()
										{
											IxrirexConstants.profileImageUnselectedTransformation
										};
								}
							}
						}
						if (!selectedButton.IsProminent)
						{
							if(selectedButton.BarIxrirexIconButton.ClassId != "ProfileImage")
							{
								selectedButton.BarIxrirexIconButton.Source = selectedButton.BarIxrirexIconButton.OnSvg;
							}
							else
							{
								selectedButton.BarIxrirexIconButton.Transformations = new List<FFImageLoading.Work.ITransformation>()
								{
									IxrirexConstants.profileImageSelectedTransformation
								};
							}
						}
						// Raised only after the icons are updated, so handlers see the bar already
						// showing the new page.
						PageChange(this, e);
					}
				}
			});

		}
		public BottomBar()
		{
			var selectedColor = Color.White.AddLuminosity(-0.2);
			BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY;
			CurrentPageIndex = Pages.HOME;
			Buttons = new List<BarButton>();
			// Refreshes the picture only when REMOTE_USER_ID is null or empty; the profile button
			// click clears it to empty, which lets later updates pass this check.
			IxrirexConstants.OnProfileUpdated += (sender, e) =>
			{
				//Update image depending if profile update was for currently logged in user
				if (string.IsNullOrEmpty(IxrirexConstants.REMOTE_USER_ID))
				{
					profileButton.Source = IxrirexConstants.CURRENT_USER.Picture;
				}
			};

			// Android gets a fixed 40; other platforms convert 64 through ToPixelsFloat.
			var buttonSize = Device.OS == TargetPlatform.Android ? 40f : IxrirexConstants.ToPixelsFloat(64);

			//Bottom Bar
			var actionBar = new Grid
			{
				Padding = new Thickness(0),
				Margin = new Thickness(0),
				HeightRequest = IxrirexConstants.BOTTOM_BAR_HEIGHT,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowSpacing = 0,
				ColumnSpacing = 0,
				RowDefinitions =
				{
					new RowDefinition
					{
						Height = new GridLength(IxrirexConstants.BOTTOM_BAR_HEIGHT)
					},
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)  },
				},
			};

			var homeButton = new SvgCachedImageButton
			{
				Margin = 11,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				HeightRequest = buttonSize,
				Source = IxrirexConstants.HOME_FILLED,
				OnSvg = IxrirexConstants.HOME_FILLED,
				OffSvg = IxrirexConstants.HOME_OUTLINED
			};
			homeButton.Clicked += (sender, e) =>
			{
				var selectedButton =
					(((sender as SvgCachedImageButton).Parent) as BarButton);
				// CurrentPageIndex still holds the old page at this point, so it goes in as the
				// previous page; it becomes HOME only after the call. The target page is read from
				// the Order of the BarButton that wraps the clicked control.
				OnPageChange(new PageChangeEventArgs(selectedButton.Order, CurrentPageIndex));
				CurrentPageIndex = Pages.HOME;
			};

			var SearchButton = new SvgCachedImageButton
			{
				Margin = 11,
				HeightRequest = buttonSize,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				Source = IxrirexConstants.SEARCH_OUTLINED,
				OnSvg = IxrirexConstants.SEARCH_OUTLINED_THICK,
				OffSvg = IxrirexConstants.SEARCH_OUTLINED
			};

			SearchButton.Clicked += (sender, e) =>
			{
				OnPageChange(new PageChangeEventArgs(Pages.SEARCH, CurrentPageIndex));
				CurrentPageIndex = Pages.SEARCH;
			};

			var notifButton = new SvgCachedImageButton
			{
				Margin = 11,
				HeightRequest = buttonSize,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				Source = IxrirexConstants.NOTIFICATION_OUTLINED,
				OnSvg = IxrirexConstants.NOTIFICATION_FILLED,
				OffSvg = IxrirexConstants.NOTIFICATION_OUTLINED
			};

			notifButton.Clicked += (sender, e) =>
			{
				OnPageChange(new PageChangeEventArgs(Pages.NOTIFICATION, CurrentPageIndex));
				CurrentPageIndex = Pages.NOTIFICATION;
			};

			var recButton = new SvgCachedImageButton
			{
				Margin = 5,
				Source = IxrirexConstants.PlusRedIcon,
				HeightRequest = buttonSize,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent
			};
			// Media is initialized before the popup opens; this button never calls OnPageChange,
			// so CurrentPageIndex and the other icons stay as they were.
			recButton.Clicked += async (sender, e) =>
			{
				await CrossMedia.Current.Initialize();
				await PopupNavigation.PushAsync(new RecordOptionsPopup() { BindingContext = new RecordOptionsPopupViewModel(null) }, true);
			};

			profileButton = new SvgCachedImageButton
			{
				Source = IxrirexConstants.CURRENT_USER?.Picture,
				Margin = 9,
				HeightRequest = buttonSize,
				WidthRequest = buttonSize,
				ClassId = "ProfileImage",
				ErrorPlaceholder = "ProfileDefaultImage.jpg",
				LoadingPlaceholder = "ProfileDefaultImage.jpg"
			};
			// Starts in the unselected look because CurrentPageIndex starts at HOME.
			profileButton.Transformations.Add(IxrirexConstants.profileImageUnselectedTransformation);
			profileButton.Clicked += (sender, e) =>
			{
				OnPageChange(new PageChangeEventArgs(Pages.PROFILE, CurrentPageIndex));
				CurrentPageIndex = Pages.PROFILE;
				// Set to empty after the event is raised; an empty value is what allows the
				// OnProfileUpdated handler to refresh this button.
				IxrirexConstants.REMOTE_USER_ID = "";
			};
			new IxrirexIconButton
			{
				IconFontName = IxrirexConstants.FONT_IONICONS,
				Icon = IxrirexConstants.FA_ISEARCH,
				IconColor = selectedColor,
				IconSize = IxrirexConstants.ToPixelsFloat(64),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BorderColor = Color.Transparent,
				BackgroundColor = Color.Transparent
			}.Clicked += (sender, e) =>
				{
					OnPageChange(new PageChangeEventArgs(Pages.SEARCH, CurrentPageIndex));
					CurrentPageIndex = Pages.SEARCH;
				};

			// One fifth of the display width, one share for each of the five buttons added below.
			var divider = IxrirexConstants.DEVICE.Display.Width / 5;
			Buttons.Add(new BarButton(true, divider) { Order = Pages.HOME, BarIxrirexIconButton = homeButton });
			Buttons.Add(new BarButton(true, divider) { Order = Pages.SEARCH, BarIxrirexIconButton = SearchButton });
			Buttons.Add(new BarButton(true, divider) { Order = Pages.RECORDING, BarIxrirexIconButton = recButton, IsProminent = true });
			Buttons.Add(new BarButton(true, divider) { Order = Pages.NOTIFICATION, BarIxrirexIconButton = notifButton });
			Buttons.Add(new BarButton(true, divider) { Order = Pages.PROFILE, BarIxrirexIconButton = profileButton });
			// Visible buttons take consecutive columns from 0, and a hidden button is skipped
			// without leaving a gap, so with all five visible they fill columns 0 to 4.
			var counter = -1;
			for (int i = 0; i < Buttons.Count; i++)
			{
				if (Buttons[i].IsVisible)
				{
					actionBar.Children.Add(Buttons[i], ++counter, 0);
				}
			}
			BottomBanner = new NowPlayingBanner();


			// Stacked top to bottom with no spacing: the banner, a one-unit light grey line, then
			// the button row.
			Content = new StackLayout
			{
				Padding = new Thickness(0),
				Margin = new Thickness(0),
				Spacing = 0,
				Children =
	            {
		            BottomBanner,
					new BoxView {Margin=new Thickness(0),
		                HorizontalOptions=LayoutOptions.FillAndExpand,
		                HeightRequest = 1,
		                Color = IxrirexConstants.IXRIREX_LIGHT_GREY
		            },
		            actionBar
	            }
			};
		}
	}

	/// <summary>
	/// Read-only after construction; the constructor is the only place any value is set.
	/// </summary>
	public class PageChangeEventArgs : EventArgs
	{
		private Pages currentPageIndex;
		public Pages CurrentPageIndex
		{
			get
			{
				return currentPageIndex;
			}
		}

		private Pages previousPageIndex;
		public Pages PreviousPageIndex
		{
			get
			{
				return previousPageIndex;
			}
		}

		private string selectedPlaylist;
		public string SelectedPlaylist
		{
			get
			{
				return selectedPlaylist;
			}
		}

		private string selectedGenre;
		public string SelectedGenre
		{
			get
			{
				return selectedGenre;
			}
		}

		private string selectedTag;
		public string SelectedTag
		{
			get
			{
				return selectedTag;
			}
		}

		private string selectedChannel;
		public string SelectedChannel
		{
			get
			{
				return selectedChannel;
			}
		}

		private string selectedSearchTerm;
		public string SelectedSearchTerm
		{
			get
			{
				return selectedSearchTerm;
			}
		}

		/// <summary>
		/// Every argument is optional: with none given, both pages are HOME and all selection
		/// strings are null.
		/// </summary>
		public PageChangeEventArgs(Pages currentPageIndex = Pages.HOME, Pages previousPageIndex = Pages.HOME,
			string playlist = null, string genre = null, string tag = null, string channel = null, string searchTerm = null)
		{
			this.currentPageIndex = currentPageIndex;
			this.previousPageIndex = previousPageIndex;
			selectedGenre = genre;
			selectedPlaylist = playlist;
			selectedTag = tag;
			selectedChannel = channel;
			selectedSearchTerm = searchTerm;
		}
	}
}
