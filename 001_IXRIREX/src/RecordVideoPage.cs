/*
 * Builds a full-screen video recording page in code. A camera view fills a RelativeLayout, and a
 * header, a round record button, a countdown label, a column of round side buttons and a
 * save/publish panel are stacked on top of it. Almost all behavior comes through bindings to the
 * BindingContext's commands (BackCommand, AddMusicCommand, RecordCommand, SaveVideoCommand,
 * PublishVideoCommand, ReverseCameraCommand, MoreCommand) and state (IsRecording, ShowSaveView,
 * Disabled, ShowCountDown, CountDownText, file paths); none of these are set in this class.
 * IsRecording is bound two-way on the camera view, so the record button's icon and color follow
 * whichever side changes it. ShowSaveView switches between the recording controls and the save
 * panel.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using TwinTechs.Controls;
using TwinTechs.Example;
using TwinTechs.Extensions;
using XLabs;
using XLabs.Ioc;
using XLabs.Platform.Device;
using XLabs.Platform.Services.Media;
using XLabs.Forms.Mvvm;
using XLabs.Forms.Controls;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;

namespace IXRIREX
{
	/// <summary>
	/// Page with a bottom-slide transition; apart from the overridden OnSizeAllocated, all setup
	/// happens in the constructor, and the two IAnimationPage callbacks at the end are empty.
	/// </summary>
	public class RecordVideoPage : BaseView, IAnimationPage
	{
		/// <summary>
		/// Kept as a field so OnSizeAllocated can resize the camera view after the constructor has
		/// placed it.
		/// </summary>
		IxrirexCameraView Camera;
		public FastImage TrackPosterBlurImage { get; set; }
		/// <summary>
		/// True only when the device reports both an available camera and video capture support;
		/// computed once in the constructor.
		/// </summary>
		public bool HasCamera { get; set; }

		Label AddMusicLabel1 { get; set; }
		Label AddMusicLabel2 { get; set; }
		StackLayout SaveVideoView { get; set; }
		CustomFrame RecordVideoFrame { get; set; }
		StackLayoutButton RecordVideoInnerLayout { get; set; }
		FrameButton TimerFrame { get; set; }
		FrameButton BoltFrame { get; set; }
		FrameButton ReverseCameraFrame { get; set; }
		FrameButton MoreImageFrame { get; set; }
		IxrirexEditor VideoDescriptionEditor { get; set; }
		IxrirexActivityIndicator LoadingIndicator = new IxrirexActivityIndicator(50) { IsVisible = false };

		/// <summary>
		/// Slides the page in from the bottom with the short duration whenever the page animation
		/// system uses this page.
		/// </summary>
		public IPageAnimation PageAnimation { get; } = new SlidePageAnimation() { Duration = AnimationDuration.Short, Subtype = AnimationSubtype.FromBottom };

		public RecordVideoPage()
		{
			BackgroundColor = IxrirexConstants.appBackgroundColor;
			// Half-transparent black, shared as the background of the header and of all four side
			// buttons.
			var color = Color.Black.MultiplyAlpha(0.5);
			NavigationPage.SetHasNavigationBar(this, false);
			HasCamera = CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakeVideoSupported;
			AddMusicLabel1 = new Xamarin.Forms.Label { FontSize = 14, TextColor = Color.White, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD };
			AddMusicLabel1.SetBinding(Label.TextProperty, "AlbumTitle");

			AddMusicLabel2 = new Xamarin.Forms.Label { FontSize = 14, TextColor = Color.White, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM };
			// The "@{0}" string format prefixes the bound AlbumSubtitle, so a subtitle "abc" is
			// shown as "@abc".
			AddMusicLabel2.SetBinding(Label.TextProperty, new Binding("AlbumSubtitle", BindingMode.Default, null, null, "@{0}"));
			SvgCachedImageButton WhiteBackImage = new SvgCachedImageButton { Source = IxrirexConstants.WHITEBACK, HeightRequest = 20, WidthRequest = 20 };
			// The padding on the wrapper, not the 20x20 image, sets the size of the area that
			// receives the back tap.
			ContentViewButton BackArrowResult = new ContentViewButton
			{
				Padding = new Thickness(0, 10, 10, 10),
				Content = WhiteBackImage
			};
			// The tap recognizer exposed by the ContentViewButton carries BackCommand, so the
			// whole padded wrapper reacts.
			BackArrowResult.tap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");

			var ShowAddMusic = new StackLayoutButton
			{
				Padding = new Thickness(0, 10, 0, 10),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = Color.Transparent,
				Spacing = 5,
				Children = {
					AddMusicLabel1,
					new Label{Text="-",TextColor=Color.White},
					AddMusicLabel2
				}
			};
			// Empty 30x40 view placed at the header's right end, opposite the back arrow column.
			var AddMusicGrid = new ContentView { HeightRequest = 40, WidthRequest = 30 };

			// Tapping anywhere in the title/subtitle row runs AddMusicCommand.
			ShowAddMusic.tap.SetBinding(TapGestureRecognizer.CommandProperty, "AddMusicCommand");

			// Header row: back arrow at the start, the music title row expanding in the middle,
			// and the empty view at the end. It is added to the layout with a fixed height of 60.
			var HeaderView = new StackLayout
			{
				Spacing = 0,
				Padding = new Thickness(0, 10, 0, 0),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = color,
				Children = {
					new StackLayout {
						VerticalOptions=LayoutOptions.CenterAndExpand,
						HorizontalOptions=LayoutOptions.Start,
						Padding=new Thickness(IxrirexConstants.ToPixels(15),0,0,0),
						Children={BackArrowResult}
					},
					ShowAddMusic,
					new StackLayout
					{
						VerticalOptions=LayoutOptions.CenterAndExpand,
						HorizontalOptions=LayoutOptions.End,
						Padding=new Thickness(IxrirexConstants.ToPixels(15),0,0,0),
						Children={AddMusicGrid},
					}

				}
			};

			VideoDescriptionEditor = new IxrirexEditor
			{
				TextColor = Color.White,
				HeightRequest = 30,
				FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
				FontSize = 11,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			// Editor.Text binds two-way by default, so text written by the focus handlers below
			// also reaches VideoDescription.
			VideoDescriptionEditor.SetBinding(Editor.TextProperty, "VideoDescription");

			// Emulates a placeholder: when focus leaves an empty or whitespace-only editor, the
			// hint text is written into Text. Because of the two-way binding, VideoDescription
			// then holds the hint string.
			VideoDescriptionEditor.Unfocused += (sender, e) => {
				if (string.IsNullOrWhiteSpace(VideoDescriptionEditor.Text))
				{
					VideoDescriptionEditor.TextColor = Color.White;
					VideoDescriptionEditor.Text = "Description with #hashtag";
				}
			};
			// On focus, the hint text is cleared only if Text still equals it exactly; any user
			// text is kept.
			VideoDescriptionEditor.Focused += (sender, e) => {
				VideoDescriptionEditor.TextColor = Color.White;
				if (VideoDescriptionEditor.Text.Equals("Description with #hashtag"))
				{
					VideoDescriptionEditor.Text = "";
				}
			};

			var LockIcon = new SvgCachedImageButton { Source = IxrirexConstants.LockWhiteIcon, HeightRequest = IxrirexConstants.ToPixelsFloat(30), WidthRequest = IxrirexConstants.ToPixelsFloat(30), HorizontalOptions = LayoutOptions.Center };
			// Save Private is reachable from three targets, this icon, the text button and the
			// frame tap, all bound to SaveVideoCommand.
			LockIcon.SetBinding(SvgCachedImageButton.ClickedCommandProperty, "SaveVideoCommand");

			var LockText = new CustomButton
			{
				Text = "Save Private",
				TextColor = Color.White,
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				BorderRadius = 0,
				HorizontalContentAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center,
				AndroidWrapText = true
			};
			LockText.SetBinding(Button.CommandProperty, "SaveVideoCommand");

			var UploadIcon = new SvgCachedImageButton { Source = IxrirexConstants.UploadWhiteIcon, HeightRequest = IxrirexConstants.ToPixelsFloat(80), WidthRequest = IxrirexConstants.ToPixelsFloat(30), HorizontalOptions = LayoutOptions.Center };
			// Publish is wired the same way as save: icon, text button and frame tap all carry
			// PublishVideoCommand.
			UploadIcon.SetBinding(SvgCachedImageButton.ClickedCommandProperty, "PublishVideoCommand");

			var UploadText = new CustomButton
			{
				Text = "Publish",
				TextColor = Color.White,
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				BorderRadius = 0,
				HorizontalContentAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center,
				AndroidWrapText = true
			};
			UploadText.SetBinding(Button.CommandProperty, "PublishVideoCommand");


			// Each of the two action buttons asks for half the screen width and sits in a
			// 15-spaced horizontal row, so the fill-and-expand options share out the remaining
			// width.
			var SaveVideoButton = new CustomFrame
			{
				Padding = 0,
				HasShadow = false,
				HasBorder = true,
				BorderWidth = 1,
				Radius = 5,
				BorderColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = AppHelper.ScreenSize.Width / 2,
				Content = new StackLayout
				{
					Spacing = 10,
					HorizontalOptions = LayoutOptions.Center,
					Orientation = StackOrientation.Horizontal,
					Children = { LockIcon, LockText,

					}
				}
			};

			SaveVideoButton.tap.SetBinding(TapGestureRecognizer.CommandProperty, "SaveVideoCommand");
			var PublishVideoButton = new CustomFrame
			{
				Padding = 0,
				HasShadow = false,
				HasBorder = false,
				Radius = 5,
				BackgroundColor = IxrirexConstants.IXRIREX_RED,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = AppHelper.ScreenSize.Width / 2,
				Content = new StackLayout
				{
					Spacing = 10,
					HorizontalOptions = LayoutOptions.Center,
					Orientation = StackOrientation.Horizontal,
					Children = { UploadIcon, UploadText }
				},
			};
			PublishVideoButton.tap.SetBinding(TapGestureRecognizer.CommandProperty, "PublishVideoCommand");

			// Color.FromRgba with ints takes 0-255 components, so alpha 200 gives black at about
			// 78% opacity. The panel starts hidden until ShowSaveView becomes true.
			SaveVideoView = new StackLayout
			{
				IsVisible = false,
				BackgroundColor = Color.FromRgba(0, 0, 0, 200),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(15, 10, 15, 10),
				Children = {
					VideoDescriptionEditor,
					new BoxView {HeightRequest=1,BackgroundColor=Color.White,HorizontalOptions=LayoutOptions.FillAndExpand },
					new StackLayout {
						Margin=new Thickness(0,10,0,0),
						Orientation=StackOrientation.Horizontal,
						Spacing=15,
						Children={SaveVideoButton,PublishVideoButton}
					}

				}
			};

			// The panel's visibility follows ShowSaveView directly, while the record frame and
			// reverse-camera button bind its negation. The bindings therefore show either this
			// panel or those controls.
			SaveVideoView.SetBinding(XLabs.Forms.Controls.ExtendedStackLayout.IsVisibleProperty, new Binding("ShowSaveView"));
			// While IsOn is true the stop icon (OnSvg) is shown, otherwise the video icon
			// (OffSvg). Each SVG's "#fff" fill is replaced with the hex of Color.White. Source
			// starts as the off icon.
			var RecordVideoImage = new SvgCachedImageButton
			{
				HeightRequest = 35,
				WidthRequest = 35,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.Center,
				OnSvg = new SvgImageSource(IxrirexConstants.STOP_BUTTON, 0, 0, true, new Dictionary<string, string> { { "#fff", IxrirexConstants.GetHexString(Color.White) } }),
				OffSvg = new SvgImageSource(IxrirexConstants.VIDEOWHITEIMG, 0, 0, true, new Dictionary<string, string> { { "#fff", IxrirexConstants.GetHexString(Color.White) } }),
				Source = new SvgImageSource(IxrirexConstants.VIDEOWHITEIMG, 0, 0, true, new Dictionary<string, string> { { "#fff", IxrirexConstants.GetHexString(Color.White) } })
			};
			RecordVideoImage.SetBinding(SvgCachedImageButton.ClickedCommandProperty, "RecordCommand");
			// IsOn follows IsRecording, which the camera view shares two-way, so the icon switches
			// to stop while recording.
			RecordVideoImage.SetBinding(SvgCachedImageButton.IsOnProperty, "IsRecording");
			// When IxrirexConstants.SELECTED_FOR_RECORDING is null, the icon is forced back to the
			// off state after a click. The same check is repeated for the frame and inner layout
			// clicks below.
			RecordVideoImage.Clicked += (sender, e) =>
			{
				if (IxrirexConstants.SELECTED_FOR_RECORDING == null)
				{
					RecordVideoImage.IsOn = false;
				}
			};



			// Radius = FrameSize / 2 turns the 80x80 frame into a circle; the same constant sizes
			// it in the layout constraints.
			var FrameSize = 80;
			{
				RecordVideoFrame = new CustomFrame
				{
					HeightRequest = FrameSize,
					WidthRequest = FrameSize,
					MinimumHeightRequest = FrameSize,
					MinimumWidthRequest = FrameSize,
					Radius = FrameSize / 2,
					HasShadow = true,
					VerticalOptions = LayoutOptions.EndAndExpand,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					Padding = 0,
					BorderWidth = 0,
					Content = RecordVideoInnerLayout =
						new StackLayoutButton
						{
							VerticalOptions = LayoutOptions.FillAndExpand,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Padding = 0,
							BackgroundColor = IxrirexConstants.IXRIREX_RED,
							Children = { RecordVideoImage }
						}
				};
			}
			// ExtendedGrid.IsVisibleProperty is the inherited VisualElement.IsVisibleProperty
			// reached through a derived class, so this binds ordinary visibility. It is hidden
			// while ShowSaveView is true.
			RecordVideoFrame.SetBinding(ExtendedGrid.IsVisibleProperty, "ShowSaveView", converter: new Converter.BooleanNegationConverter());
			// The converter receives light grey and red and chooses between them from IsRecording,
			// so the button fill changes while recording. It is one-way, so color changes never
			// flow back.
			RecordVideoInnerLayout.SetBinding(StackLayoutButton.BackgroundColorProperty, "IsRecording", converter: new Converter.BooleanToColorConverter(IxrirexConstants.IXRIREX_LIGHT_GREY, IxrirexConstants.IXRIREX_RED), mode: BindingMode.OneWay);

			// Front camera is only the starting value; the CameraPosition binding below replaces
			// it once the BindingContext provides a value.
			Camera = new IxrirexCameraView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Camera = XLabs.Platform.Services.Media.CameraDevice.Front,
			};
			// The two-way path bindings let file paths the camera view sets after recording flow
			// back into RecordingFilePath and RecordingImageFilePath.
			Camera.SetBinding(IxrirexCameraView.RecordingFilePathProperty, "RecordingFilePath", BindingMode.TwoWay);
			Camera.SetBinding(IxrirexCameraView.RecordingImageFilePathProperty, "RecordingImageFilePath", BindingMode.TwoWay);
			Camera.SetBinding(IxrirexCameraView.CameraProperty, "CameraPosition", BindingMode.Default);
			// Two-way, so a recording started or stopped by the view model or by the camera view
			// updates the other side.
			Camera.SetBinding(IxrirexCameraView.RecordingProperty, "IsRecording", BindingMode.TwoWay);

			var TimerImage = new SvgCachedImage { Source = IxrirexConstants.TIMERWHITEIMG, HeightRequest = 25, WidthRequest = 25, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
			// Side buttons are 45x45 with corner radius 23, about half the size, so they render
			// round.
			TimerFrame = new FrameButton
			{
				BackgroundColor = color,
				HeightRequest = 45,
				WidthRequest = 45,
				MinimumHeightRequest = 45,
				MinimumWidthRequest = 45,
				CornerRadius = 23,
				HasShadow = false,

				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Padding = 0,
				IsVisible = false,
				Content = TimerImage
			};

			// The timer, bolt and more buttons start hidden and show only while Disabled is true.
			TimerFrame.SetBinding(ExtendedGrid.IsVisibleProperty, "Disabled");

			var BoltImage = new SvgCachedImage { Source = IxrirexConstants.BOLTWHITEIMG, HeightRequest = 25, WidthRequest = 25, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };

			BoltFrame = new FrameButton
			{
				BackgroundColor = color,
				HeightRequest = 45,
				WidthRequest = 45,
				MinimumHeightRequest = 45,
				MinimumWidthRequest = 45,
				CornerRadius = 23,
				HasShadow = false,

				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Padding = 0,
				IsVisible = false,
				Content = BoltImage
			};

			BoltFrame.SetBinding(ExtendedGrid.IsVisibleProperty, "Disabled");
			var FlipCameraImage = new SvgCachedImageButton { Source = IxrirexConstants.FLIPCAMERAIMG, HeightRequest = 35, WidthRequest = 35, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
			FlipCameraImage.SetBinding(SvgCachedImageButton.ClickedCommandProperty, "ReverseCameraCommand");

			ReverseCameraFrame = new FrameButton
			{
				BackgroundColor = color,
				HeightRequest = 45,
				WidthRequest = 45,
				MinimumHeightRequest = 45,
				MinimumWidthRequest = 45,
				CornerRadius = 23,
				HasShadow = false,

				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Padding = 0,
				Content = FlipCameraImage
			};
			// The flip-camera button, unlike the other three side buttons, is visible by default
			// and hides only while the save panel shows.
			ReverseCameraFrame.SetBinding(ExtendedGrid.IsVisibleProperty, "ShowSaveView", converter: new Converter.BooleanNegationConverter());
			var MoreImage = new SvgCachedImageButton { Source = IxrirexConstants.MOREFILLEDWHITEIMG, HeightRequest = 25, WidthRequest = 25, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
			MoreImage.SetBinding(SvgCachedImageButton.ClickedCommandProperty, "MoreCommand");

			MoreImageFrame = new FrameButton
			{
				BackgroundColor = color,
				HeightRequest = 45,
				WidthRequest = 45,
				MinimumHeightRequest = 45,
				MinimumWidthRequest = 45,
				CornerRadius = 23,
				HasShadow = false,

				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Padding = 0,
				IsVisible = false,
				Content = MoreImage
			};

			MoreImageFrame.SetBinding(ExtendedGrid.IsVisibleProperty, "Disabled");

			// Taps on the inner layout and on the outer frame also run RecordCommand, so the whole
			// circle acts as the record button, not just the icon.
			RecordVideoInnerLayout.tap.SetBinding(TapGestureRecognizer.CommandProperty, "RecordCommand");
			RecordVideoFrame.tap.SetBinding(TapGestureRecognizer.CommandProperty, "RecordCommand");
			RecordVideoInnerLayout.Clicked += (sender, e) =>
			{
				if (IxrirexConstants.SELECTED_FOR_RECORDING == null)
				{
					RecordVideoImage.IsOn = false;
				}
			};
			RecordVideoFrame.Clicked += (sender, e) =>
			{
				if (IxrirexConstants.SELECTED_FOR_RECORDING == null)
				{
					RecordVideoImage.IsOn = false;
				}
			};
			// Timer and bolt have no bound command; a click only shows a "Coming Soon!" alert.
			TimerFrame.Clicked += async (sender, e) =>
			{
				await DisplayAlert("", "Coming Soon!", "OK");
			};
			BoltFrame.Clicked += async (sender, e) =>
			{
				await DisplayAlert("", "Coming Soon!", "OK");
			};
			ReverseCameraFrame.tap.SetBinding(TapGestureRecognizer.CommandProperty, "ReverseCameraCommand");
			MoreImageFrame.tap.SetBinding(TapGestureRecognizer.CommandProperty, "MoreCommand");

			var RecordVideoContainer = new RelativeLayout
			{
				Padding = new Thickness(0, 0, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			var HeaderHeight = 60;
			// The camera view is added first and sized to the parent, so every later child is
			// drawn on top of the preview.
			RecordVideoContainer.Children.Add(Camera, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) =>
			{
				return parent.Width;
			}), Constraint.RelativeToParent((parent) =>
			{
				return parent.Height;
			}));
			RecordVideoContainer.Children.Add(HeaderView, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) =>
			{
				return parent.Width;
			}), Constraint.Constant(HeaderHeight));
			var Space = 10;
			// x = width / 2 - 40 centers the 80-wide circle; y = height - 100 leaves 20 below it.
			// On a 375x667 page: x = 147.5, y = 567.
			RecordVideoContainer.Children.Add(RecordVideoFrame, Constraint.RelativeToView(Camera, (parent, sibling) =>
		   {
			   return (parent.Width / 2) - 40;
		   }), Constraint.RelativeToView(Camera, (parent, sibling) =>
		   {
			   return parent.Height - 100;
		   }), Constraint.Constant(FrameSize), Constraint.Constant(FrameSize));

			// The panel is 120 high at height - 140, leaving a 20 gap at the bottom. Its width
			// uses the screen width constant, not the parent width.
			RecordVideoContainer.Children.Add(SaveVideoView, Constraint.RelativeToView(Camera, (parent, sibling) =>
			   {
				   return 0;
			   }), Constraint.RelativeToView(Camera, (parent, sibling) =>
			   {
				   return parent.Height - 140;
			   }), Constraint.Constant(AppHelper.ScreenSize.Width), Constraint.Constant(120));

			var CountDownLabel = new XLabs.Forms.Controls.ExtendedLabel
			{
				Text = "3",
				TextColor = Color.White,
				FontSize = 140,
				FontAttributes = FontAttributes.Bold,
				Margin = 0
			};
			CountDownLabel.SetBinding(Label.TextProperty, "CountDownText");
			CountDownLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowCountDown");
			// A 140x140 label at width / 2 - 35 and height / 2 - 140; on a 375x667 page it starts
			// at (152.5, 193.5).
			RecordVideoContainer.Children.Add(CountDownLabel, Constraint.RelativeToView(Camera, (parent, sibling) =>
		   {
			   return (parent.Width / 2) - 35;
		   }), Constraint.RelativeToView(Camera, (parent, sibling) =>
		   {
			   return (parent.Height / 2) - 140;
		   }), Constraint.Constant(140), Constraint.Constant(140));
			var WidthXAxis = 45;
			var HeightYAxis = 45;
			// Vertical offset above the page middle for the first side button; each following
			// button moves down by 45 + 10 = 55.
			var StartSideXaxis = 40;
			// x = width - 50 puts a 45-wide button 5 from the right edge. Timer sits at height / 2
			// - 40; with height 667 that is 293.5.
			RecordVideoContainer.Children.Add(TimerFrame, Constraint.RelativeToView(Camera, (parent, sibling) =>
		   {
			   return parent.Width - 50;
		   }), Constraint.RelativeToView(Camera, (parent, sibling) =>
		   {
			   return (parent.Height / 2) - StartSideXaxis;
		   }), Constraint.Constant(WidthXAxis), Constraint.Constant(HeightYAxis));

			// 45 + 10 = 55, so the bolt button sits one button height plus spacing below the timer
			// (348.5 at height 667).
			var SideXaxisForBoltFrame = HeightYAxis + Space;
			RecordVideoContainer.Children.Add(BoltFrame, Constraint.RelativeToView(Camera, (parent, sibling) =>
			{
				return parent.Width - 50;
			}), Constraint.RelativeToView(Camera, (parent, sibling) =>
		 {
			 return (parent.Height / 2) - StartSideXaxis + SideXaxisForBoltFrame;
		 }), Constraint.Constant(WidthXAxis), Constraint.Constant(HeightYAxis));


			// 55 + 45 + 10 = 110; the reverse-camera button lands at 403.5 on a 667-high page.
			var SideXaxisForReverseCameraFrame = SideXaxisForBoltFrame + HeightYAxis + Space;

			RecordVideoContainer.Children.Add(ReverseCameraFrame, Constraint.RelativeToView(Camera, (parent, sibling) =>
				{
					return parent.Width - 50;
				}), Constraint.RelativeToView(Camera, (parent, sibling) =>
			{
				return (parent.Height / 2) - StartSideXaxis + SideXaxisForReverseCameraFrame;
			}), Constraint.Constant(WidthXAxis), Constraint.Constant(HeightYAxis));


			// 110 + 55 = 165; the more button lands at 458.5 on a 667-high page.
			var SideXaxisForMoreImage = SideXaxisForReverseCameraFrame + HeightYAxis + Space;

			RecordVideoContainer.Children.Add(MoreImageFrame, Constraint.RelativeToView(Camera, (parent, sibling) =>
			{
				return parent.Width - 50;
			}), Constraint.RelativeToView(Camera, (parent, sibling) =>
		 {
			 return (parent.Height / 2) - StartSideXaxis + SideXaxisForMoreImage;
		 }), Constraint.Constant(WidthXAxis), Constraint.Constant(HeightYAxis));

			Content = RecordVideoContainer;
			// On appearing, the handler also calls OnAppearing and makes the parent navigation
			// page's bar text transparent; the null check covers pages with no such parent.
			Appearing += (sender, e) =>
			{
				OnAppearing();
				var HomePage = this.GetNavigationParentPage();
				if (HomePage != null)
				{
					HomePage.BarTextColor = Color.Transparent;
				}
			};
			// On disappearing, the handler calls OnDisappearing, forces a full garbage collection
			// and sets the parent's bar text back to black.
			Disappearing += (sender, e) =>
			{
				OnDisappearing();
				GC.Collect();
				var HomePage = this.GetNavigationParentPage();
				if (HomePage != null)
				{
					HomePage.BarTextColor = Color.Black;
				}
			};
		}
		/// <summary>
		/// Each new page size is copied into the camera view's size requests, matching the
		/// parent-size constraints used when it was added.
		/// </summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			Camera.HeightRequest = height;
			Camera.WidthRequest = width;

		}

		/// <summary>
		/// Required by IAnimationPage; nothing happens when the transition starts or finishes.
		/// </summary>
		public void OnAnimationStarted(bool isPopAnimation)
		{
		}

		public void OnAnimationFinished(bool isPopAnimation)
		{
		}
	}
}
