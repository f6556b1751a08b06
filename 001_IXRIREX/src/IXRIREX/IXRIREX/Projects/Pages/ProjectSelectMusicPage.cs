/*
 * Builds a music picker screen with a search header, Online Library and My Phone tabs over a
 * carousel of child pages, and a now-playing banner, plus the view model that supplies the search
 * bar's triggers and the back command. The page builds its whole layout lazily on the first
 * OnAppearing, guarded by HasRendered, and re-aligns the tab underline on every appearance. Tab
 * buttons and carousel swipes both change CurrentPage, and CurrentPageChanged drives setTicker,
 * which recolours the tab labels and slides the underline. A static MusicPlayingEventHandler lets
 * other code show or hide the banner, and focusing the search bar replaces the page content with
 * the extended search layout.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DLToolkit.Forms.Controls;
using FFImageLoading.Forms;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Forms;
using Rg.Plugins.Popup.Services;
using TwinTechs.Controls;
using Xamarin.Forms;
using XFShapeView;
using XLabs.Ioc;
using XLabs.Platform.Services.Media;
using XLabs.Forms.Mvvm;
using XLabs.Platform.Device;
using TwinTechs;
using XLabs.Forms.Controls;
using TwinTechs.Example;
using XLabs.Platform.Services;

namespace IXRIREX
{
	public class ProjectSelectMusicPage : BaseView, IAnimationPage
	{
		/// <summary>
		/// Static, so every page instance that has run DoLayout subscribes to the same event; the
		/// DummyMusicModel's IsPlaying decides whether the banner shows or hides.
		/// </summary>
		public static EventHandler<DummyMusicModel> MusicPlayingEventHandler { get; set; }

		public IxrirexSearchBar SearchBar { get; set; }
		ExtendedButton Library { get; set; }
		ExtendedButton Phone { get; set; }
		BoxView Ticker { get; set; }
		public CarouselPage InnerPages { get; set; }
		ContentPage LibraryPage { get; set; }
		ContentPage PhonePage { get; set; }
		NowPlayingBanner bottomBanner { get; set; }
		/// <summary>
		/// Set at the end of DoLayout so the layout is built only once per instance, even though
		/// OnAppearing runs on every return to the page.
		/// </summary>
		bool HasRendered { get; set; }
		ProjectSelectMusicPageExtendedVine ExtSearchPage { get; set; }

		public Grid ContentLayout { get; set; }
		public StackLayout ExtendedSearchLayout { get; set; }

		/// <summary>
		/// Only hides the navigation bar; all views are created later in DoLayout.
		/// </summary>
		public ProjectSelectMusicPage()
		{
			//Needs to be set on a per class basis so it doesn't affect the rest of the pages.
			NavigationPage.SetHasNavigationBar(this, false);
		}

		/// <summary>
		/// Creates the two child pages through ViewFactory, builds the search header, tab buttons,
		/// underline, carousel, banner and extended search view, then wires their events. It must
		/// run before setTicker, which reads InnerPages, Library, Phone and Ticker.
		/// </summary>
		private void DoLayout()
		{
			BackgroundColor = IxrirexConstants.appBackgroundColor;
			LibraryPage = ViewFactory.CreatePage<ProjectOnlineMusicViewModel, Page>() as ContentPage;
			PhonePage = ViewFactory.CreatePage<ProjectPhoneMusicViewModel, Page>() as ContentPage;

			// Any MessagingPage sending Pop on this message key pops this page's navigation stack;
			// the string argument is ignored.
			MessagingCenter.Subscribe<MessagingPage, string>(IxrirexConstants.MESSAGE_PAGE, "Pop", (sender, url) =>
			{
				Navigation.PopAsync();
			});

			// Width is the screen width less 70, leaving room beside it for the fixed 50-unit
			// cancel column.
			SearchBar = new IxrirexSearchBar()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				TextColor = IxrirexConstants.IXRIREX_MID_GREY,
				SearchTextBackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
				SearchIconColor = IxrirexConstants.IXRIREX_MID_GREY,
				Placeholder = "Search",
				SearchTextColor = IxrirexConstants.IXRIREX_MID_GREY,
				PlaceholderColor = IxrirexConstants.IXRIREX_MID_GREY,
				FontAttributes = FontAttributes.Bold,
				FontSize = 14,
				WidthRequest = TwinTechs.Example.AppHelper.ScreenSize.Width - 70
			};

			// The view model fills Triggers in OnViewAppearing.
			SearchBar.SetBinding(IxrirexSearchBar.TriggersProperty, "Triggers");

			var cancelButton = new CustomButton()
			{
				Text = "Cancel",
				TextColor = IxrirexConstants.IXRIREX_MID_GREY,
				FontAttributes = FontAttributes.Bold,
				FontSize = 14,
				AndroidWrapText = true,
				HorizontalOptions = LayoutOptions.End
			};

			// BackCommand pops the app-wide navigation page, not this page's own Navigation.
			cancelButton.SetBinding(CustomButton.CommandProperty, "BackCommand");

			var SearchPageViewContainer = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition
					{
						Width = new GridLength(1, GridUnitType.Star)
					},
					new ColumnDefinition
					{
						Width = new GridLength(50, GridUnitType.Absolute)
					}
				},
				Padding = Device.OS == TargetPlatform.Android ? new Thickness(5, 25, 5, 0) : new Thickness(10, 25, 10, 0),
				ColumnSpacing = 3,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY
			};

			#region TopHalf
			SearchPageViewContainer.Children.Add(SearchBar, 0, 0);
			SearchPageViewContainer.Children.Add(cancelButton, 1, 0);


			Library = new CustomButton
			{
				Text = "Online Library",
				TextColor = IxrirexConstants.IXRIREX_MID_GREY,
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				BorderColor = Color.Transparent,
				HorizontalContentAlignment = TextAlignment.Center,
				AndroidWrapText = true
			};

			Phone = new CustomButton
			{
				Text = "My Phone",
				TextColor = IxrirexConstants.IXRIREX_MID_GREY,
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				BorderColor = Color.Transparent,
				HorizontalContentAlignment = TextAlignment.Center,
				AndroidWrapText = true
			};

			// Starts half the screen wide at the left edge, matching one of two equal-width tabs,
			// until setTicker moves it onto a button's bounds.
			Ticker = new BoxView
			{
				BackgroundColor = IxrirexConstants.IXRIREX_BLACK,
				HeightRequest = 3,
				WidthRequest = TwinTechs.Example.AppHelper.ScreenSize.Width / 2,
			};

			var TickerContainer = new RelativeLayout
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 3
			};


			TickerContainer.Children.Add(Ticker, Constraint.Constant(0), Constraint.Constant(0));
			#endregion

			#region BottomHalf
			InnerPages = new CarouselPage();

			InnerPages.Children.Add(LibraryPage);
			// Attached after LibraryPage is added, so only later additions make the carousel jump
			// to the newest page.
			InnerPages.ChildAdded += (s, e) =>
			{
				InnerPages.CurrentPage = InnerPages.Children.LastOrDefault();
			};

			Library.Clicked += (object sender, EventArgs e) =>
			{
				InnerPages.CurrentPage = LibraryPage;
			};

			Phone.Clicked += (object sender, EventArgs e) =>
			{
				InnerPages.CurrentPage = PhonePage;
			};

			var viewContainer = new PageViewContainer()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// Fires for both button taps and swipes, so the underline and tab colours follow
			// either.
			InnerPages.CurrentPageChanged += async (object sender, EventArgs e) =>
			{
				await setTicker(InnerPages);
			};

			viewContainer.Content = InnerPages;

			#endregion

			var scrollview = new ScrollView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// Hidden until MusicPlayingEventHandler reports playback.
			bottomBanner = new NowPlayingBanner
			{
				IsVisible = false,
			};


			#region extended
			var PageContentLayout = new StackLayout()
			{
				Spacing = 0,
				Padding = new Thickness(0),
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					SearchPageViewContainer,
					new BoxView
					{
						HeightRequest = 2,
						BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
						HorizontalOptions = LayoutOptions.FillAndExpand
					},
					viewContainer,
				}
			};

			ExtSearchPage = new ProjectSelectMusicPageExtendedVine
			{
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			ExtendedSearchLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					ExtSearchPage
				}
			};

			// The first row takes the remaining height for the page content; the second,
			// auto-sized row holds the banner, so it takes no space while the banner is hidden.
			ContentLayout = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				Padding = 0,
				RowDefinitions =
				{
					new RowDefinition{ Height = new GridLength (1, GridUnitType.Star) },
					new RowDefinition{ Height = new GridLength (1, GridUnitType.Auto) }
				},
			};
			#endregion

			ContentLayout.Children.Add(PageContentLayout, 0, 0);
			ContentLayout.Children.Add(bottomBanner, 0, 1);
			Content = ContentLayout;

			MusicPlayingEventHandler += (sender, e) =>
			{
				if (e.IsPlaying)
				{
					bottomBanner.IsVisible = true;
					// Shrinks the content by the banner's current height, e.g. content 600 high
					// with an 80-high banner gets HeightRequest 520.
					PageContentLayout.HeightRequest = PageContentLayout.Height - bottomBanner.Height;
				}
				else
				{
					bottomBanner.IsVisible = false;
					PageContentLayout.VerticalOptions = LayoutOptions.FillAndExpand;
				}
			};

			SearchBar.OnTextFocus += (object sender, EventArgs e) =>
			{
				// Swaps the whole page content, so the header, carousel and banner are not shown
				// while the extended search view is up.
				this.Content = ExtendedSearchLayout;                                //Change it to the vine Grid                              
			};
			HasRendered = true;
		}

		/// <summary>
		/// Picks the tab by the current page's exact runtime type; any other type, subclasses
		/// included, leaves the colours and underline unchanged. The underline animates to the
		/// chosen button's left edge and width, using the iOS or Android delay constant as its
		/// duration and 0 on other platforms.
		/// </summary>
		public async Task setTicker(CarouselPage InnerPages)
		{
			if (InnerPages.CurrentPage.GetType().Equals(typeof(ProjectPhoneMusicPage)) == true)
			{
				Library.TextColor = IxrirexConstants.IXRIREX_MID_GREY;
				Phone.TextColor = IxrirexConstants.IXRIREX_BLACK;
				await Ticker.LayoutTo(new Rectangle(Phone.Bounds.Left, 0, Phone.Bounds.Width, Ticker.HeightRequest), Device.OnPlatform<uint>((uint)IxrirexConstants.IosTickerDelayMS, (uint)IxrirexConstants.AndroidTickerDelayMS, 0), Easing.SinIn);
			}
			else if (InnerPages.CurrentPage.GetType().Equals(typeof(ProjectsOnlineLibraryPage)) == true)
			{
				Library.TextColor = IxrirexConstants.IXRIREX_BLACK;
				Phone.TextColor = IxrirexConstants.IXRIREX_MID_GREY;
				await Ticker.LayoutTo(new Rectangle(Library.Bounds.Left, 0, Library.Bounds.Width, Ticker.HeightRequest), Device.OnPlatform<uint>((uint)IxrirexConstants.IosTickerDelayMS, (uint)IxrirexConstants.AndroidTickerDelayMS, 0), Easing.SinIn);
			}
		}

		/// <summary>
		/// On the first visit DoLayout runs before setTicker, which needs the views it creates;
		/// later visits only re-align the underline.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			if (!HasRendered)
			{
				DoLayout();
			}
			await setTicker(InnerPages);
		}

		/// <summary>
		/// Hides the banner on leaving, so it shows again only when playback is reported anew.
		/// </summary>
		protected override void OnDisappearing()
		{
			try
			{
				base.OnDisappearing();
				GC.Collect();
				bottomBanner.IsVisible = false;
			}
			catch (Exception)
			{
			}
		}

		#region IAnimatedPage implementation
		public void OnAnimationStarted(bool isPopAnimation)
		{

		}

		public void OnAnimationFinished(bool isPopAnimation)
		{

		}
		#endregion
		/// <summary>
		/// Returns a fresh short fade from the bottom on every read.
		/// </summary>
		public IPageAnimation PageAnimation
		{
			get
			{
				return new FadePageAnimation
				{
					Duration = AnimationDuration.Short,
					Subtype = AnimationSubtype.FromBottom
				};
			}
		}
	}

	/// <summary>
	/// Supplies the search bar's triggers, the back command, a search call, and a check that may
	/// pop the navigation page after a return from the trim page.
	/// </summary>
	public class ProjectSelectMusicViewModel : ViewModel
	{

		IMediaManager MediaPlayer;
		IPlaybackController PlaybackController;

		/// <summary>
		/// Resolved from DependencyService when the view model is constructed.
		/// </summary>
		IIxrirexRestClient RestClient = Xamarin.Forms.DependencyService.Get<IIxrirexRestClient>();
		NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();

		ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();
		public ProjectSelectMusicViewModel()
		{
		}

		class UnFocusedTrigger : TriggerAction<IxrirexSearchBar>
		{
			protected override void Invoke(IxrirexSearchBar sender)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
				});
			}
		}

		class TextChangedTrigger : TriggerAction<IxrirexSearchBar>
		{
			IIxrirexRestClient RestClient = Xamarin.Forms.DependencyService.Get<IIxrirexRestClient>();
			protected override void Invoke(IxrirexSearchBar sender)
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
				});
			}
		}

		class CompletedTrigger : TriggerAction<IxrirexSearchBar>
		{
			protected override void Invoke(IxrirexSearchBar sender)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
				});
			}
		}

		class SearchButtonPressedTrigger : TriggerAction<IxrirexSearchBar>
		{
			protected override void Invoke(IxrirexSearchBar sender)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
				});
			}
		}

		/// <summary>
		/// Set through SetProperty so bindings to Triggers are notified when the collection is
		/// replaced.
		/// </summary>
		public ObservableCollection<TriggerBase> Triggers
		{
			get { return _triggers; }
			set
			{
				SetProperty(ref _triggers, value, "Triggers");
			}
		}

		/// <summary>
		/// A new Command is created on each read; running it pops the app-wide navigation page.
		/// </summary>
		public Command BackCommand
		{
			get
			{
				return new Command(async () =>
				{
					await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
				});
			}
		}

		/// <summary>
		/// Passes the text and a fixed 5 to the REST client and returns its collection unchanged.
		/// </summary>
		public async Task<ObservableCollection<Media>> SearchTextChanged(string text)
		{
			return await RestClient.GetSearchResults(text, 5);
		}

		/// <summary>
		/// Each call appends four new EventTriggers to the same Triggers collection, for Unfocused,
		/// TextChanged, Completed and SearchButtonPressed, each posting its matching action to the
		/// main thread.
		/// </summary>
		public override void OnViewAppearing()
		{
			var unFocusedTrigger = new EventTrigger();
			unFocusedTrigger.Event = "Unfocused";
			unFocusedTrigger.Actions.Add(new UnFocusedTrigger());
			Triggers.Add(unFocusedTrigger);

			var TextChangedTrigger = new EventTrigger();
			TextChangedTrigger.Event = "TextChanged";
			TextChangedTrigger.Actions.Add(new TextChangedTrigger());
			Triggers.Add(TextChangedTrigger);

			var CompletedTrigger = new EventTrigger();
			CompletedTrigger.Event = "Completed";
			CompletedTrigger.Actions.Add(new CompletedTrigger());
			Triggers.Add(CompletedTrigger);

			var SearchButtonPressedTrigger = new EventTrigger();
			SearchButtonPressedTrigger.Event = "SearchButtonPressed";
			SearchButtonPressedTrigger.Actions.Add(new SearchButtonPressedTrigger());
			Triggers.Add(SearchButtonPressedTrigger);

			CheckIfSelectedForRecording();
		}

		/// <summary>
		/// Posted to the main thread; pops the app-wide navigation page only when the previous page
		/// was a ProjectTrimBeatPage and SELECTED_FOR_RECORDING is set.
		/// </summary>
		void CheckIfSelectedForRecording()
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				if (IxrirexConstants.PREVIOUS_PAGE?.GetType() == typeof(ProjectTrimBeatPage) && IxrirexConstants.SELECTED_FOR_RECORDING != null)
				{
					if (IxrirexConstants.PREVIOUS_PAGE?.GetType() == typeof(ProjectTrimBeatPage))
					{
						await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
					}
				}
			});
		}

		public override void OnViewDisappearing()
		{

		}
	}
}
