/*
 * Builds, entirely in code, a full-screen video preview page: a VideoView fills a RelativeLayout,
 * and controls are overlaid on top of it. The owner gets a description editor, save and publish
 * buttons, and download and more buttons. Other users get the artist image, like and comment
 * counters, the beat image and the description. Most controls bind to commands and properties of a
 * ProfileVideoPreviewPageViewModel whose Project holds the song. When the binding context changes,
 * the page resolves the streaming URL, sets the video source and reports a play event. Appearing
 * and Disappearing clear and restore the source, likes are toggled through the REST client, and a
 * MessagingCenter subscription keeps the comment count current.
 */
using System;
using Badge.Plugin;
using static IXRIREX.Converter;
using FFImageLoading.Svg.Forms;
using Plugin.Media.Abstractions;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.EventArguments;
using Plugin.MediaManager.Forms;
using Plugin.Messaging;
using Rg.Plugins.Popup.Extensions;
using TwinTechs.Example;
using TwinTechs.Extensions;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;

namespace IXRIREX
{
	public partial class ProfileVideoPreviewPage : BaseView, IAnimationPage
	{
		/// <summary>
		/// Empty handler passed as the video view's TapAction, so tapping the video itself triggers
		/// nothing on this page.
		/// </summary>
		void HandleAction(){}

		Label AddMusicLabel1 { get; set; }
		Label AddMusicLabel2 { get; set; }
		StackLayout SaveVideoView { get; set; }
		FrameButton DownloadFrame { get; set; }
		FrameButton MoreImageFrame { get; set; }
		FrameButton OtherUserMoreImageFrame { get; set; }
		FrameButton LikesFrame { get; set; }
		FrameButton CommentsFrame { get; set; }
		IxrirexEditor VideoDescriptionEditor { get; set; }
		IxrirexCircleImage BeatsImage { get; set; }
		IxrirexCircleImage UserImage { get; set; }
		SvgCachedImageButton LikesImage { get; set; }
		Label LikesLabel { get; set; }
		Label CommentsLabel { get; set; }
		Label DescriptionLabel { get; set; }
		Grid OtherUserView { get; set; }
		/// <summary>
		/// Resolved once per page instance; LikeClicked uses it for like lookups, saves and
		/// deletes, and OnBindingContextChanged uses it for the streaming URL and the play event.
		/// </summary>
		public IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient> ();
		VideoView videoView { get; set; }
		/// <summary>
		/// Holds the video source while the page is hidden; Disappearing fills it and Appearing
		/// puts it back only when the view's own source is empty.
		/// </summary>
		string savedVideoSource;

		/// <summary>
		/// Filled in OnBindingContextChanged by converting the project's song; only its poster URL
		/// is used here.
		/// </summary>
		FeedItem Beat { get; set; }

		IxrirexActivityIndicator LoadingIndicator = new IxrirexActivityIndicator (50) {
			IsVisible = false
		};

		/// <summary>
		/// Slide-from-right transition with short duration, exposed through IAnimationPage.
		/// </summary>
		public IPageAnimation PageAnimation { get; } = new SlidePageAnimation
		{
			Duration = AnimationDuration.Short,
			Subtype = AnimationSubtype.FromRight,
		};

		/// <summary>
		/// All bindings set here are resolved later against whatever BindingContext the page
		/// receives, so the view model must expose the named paths and commands.
		/// </summary>
		public ProfileVideoPreviewPage()
		{
			BackgroundColor = IxrirexConstants.appBackgroundColor;
			// Black with half its alpha, shared by every round button frame so the icons stay
			// readable over the video.
			var BackFrameBackgroundColor = Color.Black.MultiplyAlpha(0.5);

			NavigationPage.SetHasNavigationBar(this, false);

			// Sized to the screen and AutoPlay is set, so assigning Source in
			// OnBindingContextChanged or Appearing starts playback.
			this.videoView = new VideoView {
				HeightRequest = AppHelper.ScreenSize.Height,
				WidthRequest = AppHelper.ScreenSize.Width,
				AutoPlay = true,
				TapAction = HandleAction
			};
			this.AddMusicLabel1 = new Label
			{
				FontSize = 14,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD
			};
			AddMusicLabel1.SetBinding (Label.TextProperty, "AlbumTitle");

			AddMusicLabel2 = new Label
			{
				FontSize = 14,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontFamily=IxrirexConstants.HELVETICA_NEUI_MEDIUM
			};
			// The string format prefixes the subtitle with "@"; a subtitle of "name" is shown as
			// "@name".
			AddMusicLabel2.SetBinding(Label.TextProperty, new Binding("AlbumSubtitle",stringFormat:"@{0}"));

			#region Back Button
			var BackImage = new SvgCachedImageButton()
			{
				Source = IxrirexConstants.WHITEBACK,
				HeightRequest = 22,
				WidthRequest = 22,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
			};
			// The icon and its surrounding frame are both bound to BackCommand, so a tap on either
			// the glyph or the circle navigates back.
			BackImage.SetBinding (SvgCachedImageButton.ClickedCommandProperty, "BackCommand");

			// 32 by 32 with a corner radius of 16 draws a circle.
			var BackFrame = new FrameButton
			{
				Content=BackImage,
				BackgroundColor = BackFrameBackgroundColor,
				HeightRequest = 32,
				WidthRequest = 32,
				MinimumHeightRequest = 32,
				MinimumWidthRequest = 32,
				CornerRadius = 32 / 2,
				HasShadow = false,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Padding=0
			};
			BackFrame.SetBinding (FrameButton.ClickedCommandProperty, "BackCommand");
			#endregion
			VideoDescriptionEditor = new IxrirexEditor
			{
				TextColor = Color.White,
				HeightRequest = 30,
				FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
				FontSize = 11,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			VideoDescriptionEditor.SetBinding(Editor.TextProperty, "Project.Description");
			// The description can be edited only while Project.IsOwner is true; for other users
			// the editor is disabled.
			VideoDescriptionEditor.SetBinding (Editor.IsEnabledProperty, "Project.IsOwner");

			// When the editor loses focus with empty or whitespace text, the placeholder hint is
			// shown again in white.
			VideoDescriptionEditor.Unfocused += (sender, e) => {
				if ((String.IsNullOrWhiteSpace (VideoDescriptionEditor.Text))) {
					VideoDescriptionEditor.TextColor = Color.White;
					VideoDescriptionEditor.Placeholder = "Description with #hashtag";
				}
			};

			// On focus, text that exactly equals the placeholder string is cleared, so the hint is
			// never saved as the description.
			VideoDescriptionEditor.Focused += (sender, e) => {
				VideoDescriptionEditor.TextColor = Color.White;
				if (("Description with #hashtag".Equals(VideoDescriptionEditor.Text))) {
					VideoDescriptionEditor.Text = "";
				}
			};

			var SaveVideoImage = new SvgCachedImageButton {
				Source = IxrirexConstants.LockWhiteIcon,
				HeightRequest = IxrirexConstants.ToPixelsFloat(30),
				WidthRequest = IxrirexConstants.ToPixelsFloat(30),
				HorizontalOptions = LayoutOptions.Center
			};
			// The icon and the "Save Private" button share SaveVideoCommand, so either one
			// triggers the save.
			SaveVideoImage.SetBinding(SvgCachedImageButton.ClickedCommandProperty, "SaveVideoCommand");

			var SaveVideoButton = new CustomButton {
				Text = "Save Private",
				TextColor = Color.White,
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				BorderRadius = 0,
				HorizontalContentAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center,
				AndroidWrapText = true
			};
			SaveVideoButton.SetBinding (Button.CommandProperty, "SaveVideoCommand");

			var PublishVideoImage = new SvgCachedImageButton {
				Source = IxrirexConstants.UploadWhiteIcon,
				HeightRequest = IxrirexConstants.ToPixelsFloat(80),
				WidthRequest = IxrirexConstants.ToPixelsFloat(30),
				HorizontalOptions = LayoutOptions.Center
			};
			// The icon and the "Publish" button share PublishVideoCommand.
			PublishVideoImage.SetBinding(SvgCachedImageButton.ClickedCommandProperty, "PublishVideoCommand");

			var PublishVideoButton = new CustomButton {
				Text = "Publish",
				TextColor = Color.White,
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				BorderRadius = 0,
				HorizontalContentAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center,
				AndroidWrapText = true
			};
			PublishVideoButton.SetBinding (Button.CommandProperty, "PublishVideoCommand");

			// Each of the two frames requests half the screen width, and FillAndExpand lets them
			// split the row that they share.
			var ActionButtonMainFrame = new CustomFrame {
				Padding = 0,
				HasShadow = false,
				HasBorder = true,
				BorderWidth = 1,
				Radius = 5,
				BorderColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = AppHelper.ScreenSize.Width / 2,
				Content = new StackLayout {
					Spacing = 10,
					Orientation = StackOrientation.Horizontal,
					Children = { SaveVideoImage, SaveVideoButton },
					HorizontalOptions = LayoutOptions.Center
				}
			};

			var PublishButtonMainFrame = new CustomFrame {
				Padding = 0,
				HasShadow = false,
				HasBorder = false,
				Radius = 5,
				BackgroundColor = IxrirexConstants.IXRIREX_RED,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = AppHelper.ScreenSize.Width / 2,
				Content = new StackLayout {
					Spacing = 10,
					Orientation = StackOrientation.Horizontal,
					Children = { PublishVideoImage, PublishVideoButton },
					HorizontalOptions = LayoutOptions.Center
				}
			};

			// Vertical panel with the description editor, a 1-unit white divider, and then the
			// save and publish frames side by side.
			var ActionButtonView = new StackLayout { 
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(15, 10, 15, 10),
				Children = { 
					VideoDescriptionEditor, 
					new BoxView {
						HeightRequest=1,
						BackgroundColor=Color.White,
						HorizontalOptions=LayoutOptions.FillAndExpand
					},
					new StackLayout { 
						Margin=new Thickness(0,10,0,0),
						Orientation = StackOrientation.Horizontal,
						Spacing = 15, 
						Children = { 
							ActionButtonMainFrame, 
							PublishButtonMainFrame
						} 
					} 
				} 
			};

			this.SaveVideoView = ActionButtonView;
			// The whole save/publish panel is shown only when the current user owns the project.
			SaveVideoView.SetBinding(StackLayout.IsVisibleProperty, "Project.IsOwner");

			var DownloadImage = new SvgCachedImageButton {
				Source = IxrirexConstants.DOWNLOAD,
				HeightRequest = 25,
				WidthRequest = 25,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			DownloadImage.SetBinding(SvgCachedImageButton.ClickedCommandProperty, "DownloadCommand");

			// 45 by 45 with a corner radius of 23 (about half the side) makes a round button.
			DownloadFrame = new FrameButton {
				Content=DownloadImage,
				BackgroundColor = BackFrameBackgroundColor,
				HeightRequest = 45,
				WidthRequest = 45,
				MinimumHeightRequest = 45,
				MinimumWidthRequest = 45,
				CornerRadius = 23,
				HasShadow = false,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Padding=0
			};
			// The download button is visible only to the owner, like the save panel.
			DownloadFrame.SetBinding(StackLayout.IsVisibleProperty, "Project.IsOwner");

			var MoreImage = new SvgCachedImageButton {
				Source = IxrirexConstants.MOREFILLEDWHITEIMG,
				HeightRequest = 25,
				WidthRequest = 25,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			MoreImage.SetBinding(SvgCachedImageButton.ClickedCommandProperty, "MoreCommand");

			MoreImageFrame = new FrameButton {
				Content = MoreImage,
				BackgroundColor = BackFrameBackgroundColor,
				HeightRequest = 45,
				WidthRequest = 45,
				MinimumHeightRequest = 45,
				MinimumWidthRequest = 45,
				CornerRadius = 23,
				HasShadow = false,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Padding=0
			};
			MoreImageFrame.SetBinding(StackLayout.IsVisibleProperty, "Project.IsOwner");

			// The frame's tap member also gets the command, so a tap outside the small icon still
			// runs DownloadCommand; the next line does the same for MoreCommand.
			DownloadFrame.tap.SetBinding (FrameButton.ClickedCommandProperty, "DownloadCommand");
			MoreImageFrame.tap.SetBinding (FrameButton.ClickedCommandProperty, "MoreCommand");

			// The video fills the parent, and the save panel is laid over it across the full
			// screen width with a height of 120.
			var MainView = new RelativeLayout () { 
				Padding = new Thickness (0,0,0,0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions=LayoutOptions.FillAndExpand,
				Children = { 
					{ this.videoView, 
						Constraint.Constant (0), 
						Constraint.Constant (0), 
						Constraint.RelativeToParent (parent => parent.Width), 
						Constraint.RelativeToParent (parent => parent.Height) 
					},
					{ SaveVideoView,
						Constraint.RelativeToView (this.videoView, (parent, sibling) => {
							return 0;
						}),
						Constraint.RelativeToView (this.videoView, (parent, sibling) => {
							// The panel's top sits 140 above the bottom; for a parent height of
							// 800 it spans 660 to 780, leaving 20 below it.
							return parent.Height - 140;
						}),
						Constraint.Constant(AppHelper.ScreenSize.Width),
						Constraint.Constant (120)
					},
				}
			};

			// Spacing values for the right-hand column of round buttons: each is 45 high with a 10
			// gap.
			int ViewSpacerXAxis = 10;
			int ViewWidht = 45, ViewHeight = 45;
			int StartSideXaxis = 40;

			int DownloadFrameSideXaxis = ViewHeight + ViewSpacerXAxis;
			// Works out to 55 + 45 + 10 = 110, the download button's offset below the reference
			// point.
			int SideXaxisForReverseCameraFrame = DownloadFrameSideXaxis + ViewHeight + ViewSpacerXAxis;

			MainView.Children.Add (DownloadFrame,
				Constraint.RelativeToView (this.videoView, (parent, sibling) => {
					// The 45-wide buttons sit 50 from the right edge, which leaves a 5-unit
					// margin.
					return parent.Width - 50;
				}),
				Constraint.RelativeToView (this.videoView, (parent, sibling) => {
					// The result is Height/2 − 40 + 110; for a parent height of 800 the download
					// button's top is at 470.
					return (parent.Height / 2) - StartSideXaxis + SideXaxisForReverseCameraFrame;
				}),
				Constraint.Constant (ViewWidht),
				Constraint.Constant (ViewHeight)
			);
			// Works out to 110 + 55 = 165, so the more button sits one button plus one gap below
			// download; at height 800 its top is at 525.
			int SideXaxisForMoreImage = SideXaxisForReverseCameraFrame + ViewHeight + ViewSpacerXAxis;
			MainView.Children.Add (MoreImageFrame,
				Constraint.RelativeToView (this.videoView, (parent, sibling) => {
					return parent.Width - 50;
				}),
				Constraint.RelativeToView (this.videoView, (parent, sibling) => {
					return (parent.Height / 2) - StartSideXaxis + SideXaxisForMoreImage;
				}),
				Constraint.Constant (ViewWidht),
				Constraint.Constant (ViewHeight)
			);
			// The back button is pinned to the top-left corner at (10, 20), inside a 45 by 45 box
			// that holds the 32-unit circle.
			MainView.Children.Add (BackFrame,
				Constraint.RelativeToView (this.videoView, (parent, sibling) => {
					return 10;
				}),
				Constraint.RelativeToView (this.videoView, (parent, sibling) => {
					return 20;
				}),
				Constraint.Constant (ViewWidht),
				Constraint.Constant (ViewHeight)
			);
			UserImage = new IxrirexCircleImage {
				HeightRequest = 45,
				WidthRequest = 45,
			};
			// Shows the artist's picture, and tapping it runs UserProfileCommand.
			UserImage.SetBinding(Image.SourceProperty, "Project.Artist.Picture");

			UserImage.SetBinding (IxrirexCircleImage.ClickedCommandProperty, "UserProfileCommand");


			// Has no source binding; OnBindingContextChanged sets its source from the beat poster
			// URL.
			BeatsImage = new IxrirexCircleImage {
				HeightRequest = 45,
				WidthRequest = 45,
			};
			BeatsImage.SetBinding(IxrirexCircleImage.ClickedCommandProperty, "BeatsCommand");

			DescriptionLabel = new Label {
				FontSize = 18,
				FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
				TextColor = Color.White,
				VerticalOptions= LayoutOptions.FillAndExpand,
				VerticalTextAlignment=TextAlignment.Center,
			};
			DescriptionLabel.SetBinding (Label.TextProperty, "Project.Description");

			#region Like Button

			// ClassId stores the liked state as the text "true" or "false"; LikeClicked parses it
			// and flips it, and OnBindingContextChanged sets it from the project.
			LikesImage = new SvgCachedImageButton {
				Source = IxrirexConstants.HeartIcon.WithSvgColor(IxrirexConstants.GetHexString (Color.White)),
				HeightRequest = 25,
				WidthRequest = 25,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				ClassId = "false"
			};
			// Both the heart icon and its frame call LikeClicked directly instead of going through
			// a bound command.
			LikesImage.Clicked += (sender, e) => {
				LikeClicked();
			};

			LikesFrame = new FrameButton {
				Content = LikesImage,
				BackgroundColor = BackFrameBackgroundColor,
				HeightRequest = 45,
				WidthRequest = 45,
				MinimumHeightRequest = 45,
				MinimumWidthRequest = 45,
				CornerRadius = 23,
				HasShadow = false,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Padding = 0
			};
			LikesFrame.Clicked += (sender, e) => {
				LikeClicked();
			};

			LikesLabel = new Label {
				FontSize = 14,
				FontFamily=IxrirexConstants.HELVETICA_NEUI_MEDIUM,
				TextColor = Color.White,
				HorizontalOptions=LayoutOptions.FillAndExpand,
				HorizontalTextAlignment=TextAlignment.Center
			};
			// The count passes through ToSimpleKConverter, and OnBindingContextChanged also writes
			// its text directly.
			LikesLabel.SetBinding(Label.TextProperty, "Project.Likes",
				BindingMode.TwoWay, new ToSimpleKConverter ());

			#endregion

			#region Comment
			var CommentsImage = new SvgCachedImageButton {
				Source = IxrirexConstants.CommentFilledIcon.WithSvgColor(IxrirexConstants.GetHexString (Color.White)),
				HeightRequest = 25,
				WidthRequest = 25,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			CommentsImage.SetBinding (SvgCachedImageButton.ClickedCommandProperty, "CommentsCommand");

			CommentsFrame = new FrameButton {
				Content = CommentsImage,
				BackgroundColor = BackFrameBackgroundColor,
				HeightRequest = 45,
				WidthRequest = 45,
				MinimumHeightRequest = 45,
				MinimumWidthRequest = 45,
				CornerRadius = 23,
				HasShadow = false,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Padding=0
			};
			CommentsFrame.SetBinding (FrameButton.ClickedCommandProperty, "CommentsCommand");
			CommentsLabel = new Label {
				FontSize = 14,
				FontFamily=IxrirexConstants.HELVETICA_NEUI_MEDIUM,
				TextColor = Color.White,
				HorizontalOptions=LayoutOptions.FillAndExpand,
				HorizontalTextAlignment=TextAlignment.Center
			};
			// The comment count is bound the same way; the MessagingCenter subscription below
			// updates Project.Comments.
			CommentsLabel.SetBinding(Label.TextProperty, "Project.Comments",
				BindingMode.TwoWay, new ToSimpleKConverter ());
			#endregion

			#region MoreImage
			var OtherUserMoreImage = new SvgCachedImageButton {
				Source = IxrirexConstants.MOREFILLEDWHITEIMG,
				HeightRequest = 25,
				WidthRequest = 25,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			OtherUserMoreImage.SetBinding (SvgCachedImageButton.ClickedCommandProperty, "MoreCommand");

			OtherUserMoreImageFrame = new FrameButton {
				Content = OtherUserMoreImage,
				BackgroundColor = BackFrameBackgroundColor,
				HeightRequest = 45,
				WidthRequest = 45,
				MinimumHeightRequest = 45,
				MinimumWidthRequest = 45,
				CornerRadius = 23,
				HasShadow = false,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Padding=0
			};
			#endregion

			// Right-hand column for viewers: like button and count, comment button and count, then
			// the more button.
			var LikesAndCommentsView = new StackLayout{
				HorizontalOptions=LayoutOptions.End,
				VerticalOptions=LayoutOptions.FillAndExpand,
				Children={
					LikesFrame,
					LikesLabel,
					CommentsFrame,
					CommentsLabel,
					OtherUserMoreImageFrame
				}
			};

			// The star-width first column takes the description, and the auto-width second column
			// takes the stacked icons.
			OtherUserView = new Grid {
				RowSpacing = 30,
				ColumnSpacing= 30,
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(10, 10, 10, 50),
				ColumnDefinitions = {
					new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength (1, GridUnitType.Auto) }
				},
				RowDefinitions = {
					new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) },
					new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) }
				}
			};
			// The artist image goes in column 1, row 0, and the like/comment column goes in column
			// 1, row 1.
			OtherUserView.Children.Add (UserImage, 1, 0);
			OtherUserView.Children.Add (LikesAndCommentsView, 1, 1);
			// The beat image and the description share row index 2, with the description on the
			// left.
			OtherUserView.Children.Add (BeatsImage, 1, 2);
			OtherUserView.Children.Add (DescriptionLabel, 0, 2);

			// The viewer overlay covers the whole page; OnBindingContextChanged hides it for
			// owners.
			MainView.Children.Add (OtherUserView,
				Constraint.Constant (0),
				Constraint.Constant (0),
				Constraint.RelativeToParent (parent => parent.Width),
				Constraint.RelativeToParent (parent => parent.Height)
			);
			this.Content = MainView;

			// The saved source is restored only if the view's source is empty; on the first
			// appearance the source set by OnBindingContextChanged is kept. The parent navigation
			// bar text is also made transparent.
			Appearing+= (object sender, EventArgs e) => {
				base.OnAppearing();
				if (String.IsNullOrEmpty(videoView.Source) && !String.IsNullOrEmpty(savedVideoSource)) {
					videoView.Source = savedVideoSource;
				}
				var parent =this.GetNavigationParentPage();
				if(parent!=null){
					parent.BarTextColor=Color.Transparent;
				} 
			};
			// The source is copied before it is cleared; reversing these steps would save an empty
			// string and the video would not resume. Clearing the source stops playback while the
			// page is hidden, and the bar text is set back to black.
			Disappearing += (object sender, EventArgs e) => {
				base.OnDisappearing();
				GC.Collect();
				var parent =this.GetNavigationParentPage();
				if(parent!=null){
					parent.BarTextColor=Color.Black;
				}
				savedVideoSource = videoView.Source;
				videoView.Source=String.Empty;
			};

			// When a comment is added on MessagingPage, the feed item's id is compared with the
			// project's media id; on a match, the comment count is copied so the bound label
			// refreshes.
			MessagingCenter.Subscribe<MessagingPage, FeedItem> (IxrirexConstants.MESSAGE_PAGE,
				IxrirexConstants.SONG_COMMENT_ADDED,
				(MessagingPage sender, FeedItem feedItem) => {
					var vm = BindingContext as ProfileVideoPreviewPageViewModel;
					if (vm.Project != null) {
						if (feedItem.FeedItemId == vm.Project.Media?.Id) {
							vm.Project.Comments = feedItem.CommentsCount;
						}
					}
				}
			);
		}
		/// <summary>
		/// Toggles the like on the current project, updates the heart colour and the local count,
		/// and syncs with the server.
		/// </summary>
		async void LikeClicked()
		{
			var vm = BindingContext as ProfileVideoPreviewPageViewModel;
			var song = vm.Project;

			var like = new Like () {
			    ProjectId = song.Id,
				MediaId = song.Media?.Id,
                MediaByUserId = song.Media?.CreatedBy,
				UserId = IxrirexConstants.USER_ID
			};
			// The existing like is fetched first, so the code below can skip saving a like that
			// already exists and can delete by its id.
			song.SongLiked= await RestClient.GetLike (like);
		    // The new state is the opposite of the stored ClassId: "false" becomes liked and
		    // "true" becomes unliked.
		    var IsLiked = !Convert.ToBoolean (LikesImage.ClassId);
			if (IsLiked) {
				LikesImage.Source = IxrirexConstants.HeartIcon.WithSvgColor(IxrirexConstants.GetHexString (IxrirexConstants.IXRIREX_HEART_RED));
                
				// A like is saved only when no existing like id came back, which keeps duplicate
				// like records from being created.
				if (String.IsNullOrWhiteSpace (song.SongLiked?.Id))
					song.SongLiked = await RestClient.SaveLike (like);
				// The local count and flag change whether or not a save was needed, and the bound
				// label follows.
				vm.Project.Likes += 1;
				vm.Project.Liked = true;
			} else {
				LikesImage.Source = IxrirexConstants.HeartIcon.WithSvgColor(IxrirexConstants.GetHexString (Color.White));
				// A delete is sent only when the server returned a like with an id.
				if (!String.IsNullOrWhiteSpace (song.SongLiked?.Id))
					await RestClient.DeleteLike (song.SongLiked);
				vm.Project.Likes -= 1;
				vm.Project.Liked = false;
			}
			// The new state is stored back in ClassId, so the next click flips it again.
			LikesImage.ClassId = IsLiked.ToString();
			// Sets the static changed flag on NewHomePageVideosPageViewModel after every toggle.
			NewHomePageVideosPageViewModel.changed = true;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// A MediaFinished handler is added on each binding context change; when the finished
			// file's URL equals the current video source, the shared media queue is cleared.
			CrossMediaManager.Current.MediaFinished += (sender, e) => {
				if(e.File.Url==videoView.Source){
					CrossMediaManager.Current.MediaQueue.Clear();
				}
			};

		    // The setup runs on the main thread because it updates controls and awaits network
		    // calls for the stream URL and the play event.
		    Device.BeginInvokeOnMainThread(async () => {
		        var vm = BindingContext as ProfileVideoPreviewPageViewModel;
		        Song song = vm?.Project;

		        Beat = song.ToFeedItemFromSong();
		        BeatsImage.Source = Beat?.TrackPosterUrl;

		        // Owners see the save/publish controls, and every other user sees this overlay
		        // instead.
		        OtherUserView.IsVisible = !song.IsOwner;

		        // The counts are written directly as well as through the bindings, so the labels
		        // are right right after the context changes.
		        LikesLabel.Text = song?.Likes.ToSimpleK();
		        CommentsLabel.Text = song?.Comments.ToSimpleK();
		        // The heart starts red when the project is already liked and white otherwise.
		        if (song.Liked) {
		            LikesImage.Source =
		                IxrirexConstants.HeartIcon.WithSvgColor(
		                    IxrirexConstants.GetHexString(IxrirexConstants.IXRIREX_HEART_RED));
		        } else {
		            LikesImage.Source =
		                IxrirexConstants.HeartIcon.WithSvgColor(IxrirexConstants.GetHexString(Color.White));
		        }

		        // ClassId is synced with Project.Liked, so the first LikeClicked toggles from the
		        // server's state.
		        LikesImage.ClassId = vm.Project.Liked.ToString();
		        // Playback starts only when the song has a filename. The filename becomes a
		        // streaming URL, is made absolute through the REST client and is assigned
		        // (AutoPlay starts it), and then a play event is reported for the project and
		        // user.
		        if (song?.Song != null && song?.Song?.Filename != null) {
		            videoView.Source =
		                await song?.Song?.Filename.ToStreamingUrl()
		                    .ToAbsoluteStreamingUrl(this.RestClient);
		            await this.RestClient.Played(new PlayEvent {ProjectId = song.Id, UserId = IxrirexConstants.USER_ID});

		        } else {
		            // Without a filename the video is left empty and an error toast is shown.
		            IxrirexConstants.Toast(ToastType.ERROR, "Video not available", 2);
		        }
		    });
		}

		/// <summary>
		/// IAnimationPage callback; no action is taken when the transition starts.
		/// </summary>
		public void OnAnimationStarted(bool isPopAnimation)
		{
		}

		/// <summary>
		/// IAnimationPage callback; no action is taken when the transition finishes.
		/// </summary>
		public void OnAnimationFinished(bool isPopAnimation)
		{
		}

	}
}
