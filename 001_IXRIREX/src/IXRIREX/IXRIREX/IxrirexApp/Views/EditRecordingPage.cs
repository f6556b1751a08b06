/*
 * Builds the recording screen in code and wires it to an EditRecordingViewModel. Most controls
 * bind by property name: Items, the time labels, the progress width, and the Back, Info, Rewind,
 * Play and Save commands. The record button instead drives the view model and IRecordService
 * directly. A tapped part arrives as a RECORDING_ITEM_SELECTED message, which the page only
 * listens for between OnAppearing and OnDisappearing. The message either opens music selection for
 * a beat with no local file or binds PartControls to the part. The record handler casts
 * BindingContext, so the view model must be set before that button is pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Svg.Forms;
using Plugin.MediaManager.Abstractions;
using TwinTechsFormsExample;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
	/// <summary>
	/// Records vocal takes over the project's beat: the parts (beat, takes, "Add Vocals"), the tapped part's controls,
	/// record/stop (the beat plays under the take), play/stop of the parts, rewind (mix and play), and Back, Info and Save.
	/// </summary>
	public class EditRecordingPage : BaseView, IAnimationPage
	{
		/// <summary>
		/// Hidden until a part is selected. The message handler in OnAppearing sets its
		/// BindingContext to that part and shows it for every type but Vocals.
		/// </summary>
		EditProjectControlsViewCell PartControls { get; set; }

		public IPageAnimation PageAnimation { get; } = new SlidePageAnimation()
		{
			Duration = AnimationDuration.Short,
			Subtype = AnimationSubtype.FromRight
		};

		public EditRecordingPage()
		{
			BackgroundColor = IxrirexConstants.appBackgroundColor;
			NavigationPage.SetHasNavigationBar(this, false);

			var backButton = new ContentViewButton
			{
				Padding = new Thickness(0, 10, 10, 10),
				Content = new SvgCachedImage
				{
					HeightRequest = 20,
					WidthRequest = 20,
					Source = new SvgImageSource(IxrirexConstants.WHITEBACK, 0, 0, true, new Dictionary<string, string> { { "#fff", "#fffff" } })
				}
			};
			// Bound by name, so BackCommand resolves against whatever BindingContext the page
			// gets.
			backButton.tap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");

			var infoButton = new LabelButton
			{
				Text = "Info",
				FontSize = 16,
				TextColor = IxrirexConstants.IXRIREX_BLACK,
				FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD,
				VerticalTextAlignment = TextAlignment.Center
			};
			infoButton.SetBinding(LabelButton.ClickedCommandProperty, "InfoCommand");

			var header = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT,
				Padding = new Thickness(IxrirexConstants.ToPixels(15), 0, IxrirexConstants.ToPixels(15), 0),
				BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY,
				Children = {
					backButton,
					new Label {
						Text = "Record",
						FontSize = 20,
						TextColor = IxrirexConstants.IXRIREX_BLACK,
						FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD,
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalOptions = LayoutOptions.Center
					},
					infoButton
				}
			};

			// Shows one part per row. The grid sits inside the ScrollView below, so a long list of
			// takes scrolls while the controls under it stay in place.
			var partsGrid = new GridViewExtended
			{
				MaxItemsPerRow = 1,
				RowSpacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				ItemTemplate = new DataTemplate(typeof(RecordMusicListCell))
			};
			partsGrid.SetBinding(GridViewExtended.ItemsSourceProperty, "Items");

			PartControls = new EditProjectControlsViewCell { IsVisible = false };

			var progressBar = new BoxView { HeightRequest = 3, HorizontalOptions = LayoutOptions.Start, BackgroundColor = IxrirexConstants.IXRIREX_GREEN };
			// The view model's PlaybackProgressBarPosition is the bar's width in layout units.
			// Because of LayoutOptions.Start, the bar grows from the left edge.
			progressBar.SetBinding(VisualElement.WidthRequestProperty, "PlaybackProgressBarPosition");

			var rewindButton = new SvgCachedImageButton { Source = IxrirexConstants.REWIND_FAST_FORWARD_TRACK, HeightRequest = 40, WidthRequest = 40, VerticalOptions = LayoutOptions.Center };
			rewindButton.SetBinding(SvgCachedImageButton.ClickedCommandProperty, "RewindCommand");

			var recordButton = new SvgCachedImageButton
			{
				HeightRequest = 70,
				WidthRequest = 70,
				VerticalOptions = LayoutOptions.Center,
				Source = IxrirexConstants.MICROPHONEIMG,
				OnSvg = new SvgImageSource(IxrirexConstants.STOP_BUTTON, 0, 0, true, null),
				OffSvg = new SvgImageSource(IxrirexConstants.MICROPHONEIMG, 0, 0, true, null)
			};
			// Reads the recording state before and after vm.Record() and takes IsOn from the
			// service rather than flipping it, so the icon matches what happened. If recording is
			// now on, the parts are prepared and played so the beat sounds under the take. If it
			// was on and has stopped, playback stops and a take part is added. If recording was
			// not on and did not start, nothing else runs.
			recordButton.Clicked += async (sender, e) =>
			{
				var vm = (EditRecordingViewModel)BindingContext;
				var recordService = DependencyService.Get<IRecordService>();
				var wasRecording = recordService.IsRecording();
				await vm.Record();
				recordButton.IsOn = recordService.IsRecording();
				if (recordButton.IsOn)
				{
					await vm.PrepareForPlay();
					await vm.PlayItem();
				}
				else if (wasRecording)
				{
					await vm.StopItem();
					// Takes are numbered by counting existing VerticalTake parts: with two already
					// in Items, the new one is titled "Vocals 3".
					vm.AddItem(new ProjectPart
					{
						Title = "Vocals " + (vm.Items.Count(P => P.Type == RecordingType.VerticalTake) + 1),
						Type = RecordingType.VerticalTake,
						RecordingIcon = IxrirexConstants.MICROPHONEIMG,
						ShowWaves = true
					});
				}
			};

			// Its image and both on/off SVGs come from the view model, unlike the record button,
			// whose icons are fixed here.
			var playButton = new SvgCachedImageButton { HeightRequest = 40, WidthRequest = 40, VerticalOptions = LayoutOptions.Center }
				.WithBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "PlaySource")
				.WithBinding(SvgCachedImageButton.ClickedCommandProperty, "PlayCommand")
				.WithBinding(SvgCachedImageButton.OnSvgProperty, "PlayOnSvg")
				.WithBinding(SvgCachedImageButton.OffSvgProperty, "PlayOffSvg");

			var saveButton = new SvgCachedImageButton { Source = IxrirexConstants.CheckeBlueCircleIcon, HeightRequest = 50, WidthRequest = 50, HorizontalOptions = LayoutOptions.Center };
			saveButton.SetBinding(SvgCachedImageButton.ClickedCommandProperty, "SaveCommand");

			Content = new StackLayout
			{
				Spacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					new StackLayout { HeightRequest = IxrirexConstants.ToPixels(38), BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY },
					header,
					new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand, Content = partsGrid },
					PartControls,
					progressBar,
					new StackLayout {
						Orientation = StackOrientation.Horizontal,
						Padding = new Thickness(15, 5, 15, 5),
						Children = {
							new Label { FontSize = 14, TextColor = IxrirexConstants.IXRIREX_BLACK }.WithBinding(Label.TextProperty, "CurrentTimeLabel"),
							new Label { FontSize = 14, TextColor = IxrirexConstants.IXRIREX_BLACK, HorizontalOptions = LayoutOptions.EndAndExpand }.WithBinding(Label.TextProperty, "EndTimeLabel")
						}
					},
					new StackLayout {
						Orientation = StackOrientation.Horizontal,
						Spacing = 40,
						HorizontalOptions = LayoutOptions.Center,
						Children = { rewindButton, recordButton, playButton }
					},
					saveButton
				}
			};
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Subscribed on every appearing and removed on disappearing, so only the visible page
			// reacts to a tapped part. A beat without a LocalFile opens music selection instead of
			// the controls.
			MessagingCenter.Subscribe<MessagingPage, ProjectPart>(this, IxrirexConstants.RECORDING_ITEM_SELECTED, async (sender, part) =>
			{
				if (part.Type == RecordingType.Beat && string.IsNullOrWhiteSpace(part.LocalFile))
				{
					await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<ProjectSelectMusicViewModel, Page>() as Page);
				}
				else
				{
					PartControls.BindingContext = part;
					PartControls.IsVisible = part.Type != RecordingType.Vocals;
				}
			});
		}

		protected override void OnDisappearing()
		{
			// Must use the same sender type, argument type and message name as the Subscribe call
			// in OnAppearing, or that handler stays registered.
			MessagingCenter.Unsubscribe<MessagingPage, ProjectPart>(this, IxrirexConstants.RECORDING_ITEM_SELECTED);
			base.OnDisappearing();
			GC.Collect();
		}

		/// <summary>
		/// Empty; present to implement IAnimationPage, so nothing runs when the slide animation
		/// starts or ends.
		/// </summary>
		public void OnAnimationStarted(bool isPopAnimation)
		{
		}

		public void OnAnimationFinished(bool isPopAnimation)
		{
		}
	}
}
