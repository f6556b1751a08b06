/*
 * Renders one row of the notifications list. Each row shows the actor's round picture and
 * nickname, a line of text chosen by notification type, and, in the right column, either a follow
 * toggle or a song thumbnail. InitializeCell builds the controls and grid once per cell. SetupCell
 * rebinds them to the current Notification, first resetting the toggle and hiding both right-hand
 * views. For follow notifications the toggle's state is loaded through the REST client; tapping it
 * flips the toggle at once, then reads and saves the Follow record and reloads the cached current
 * user.
 */
using System;

using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using FFImageLoading.Forms;
using Acr.UserDialogs;
using TwinTechs.Controls;

namespace IXRIREX
{
	public class NotificationCellView : FastCell
	{
		/// <summary>
		/// Resolved through the Xamarin.Forms DependencyService when the cell is constructed, and
		/// used both by the follow lookup in SetupCell and by the save in the click handler.
		/// </summary>
		public IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient> ();

		CustomButton FollowButton {
			get;
			set;
		}

		ContentView thumbnailView {
			get;
			set;
		}

		Notification Item {
			get;
			set;
		}

		IxrirexCircleImage UserImage {
			get;
			set;
		}

		Label UserName {
			get;
			set;
		}

		Label NotificationText {
			get;
			set;
		}

		CachedImage ThumbnailImage {
			get;
			set;
		}

		public NotificationCellView ()
		{
		}

		protected override void InitializeCell ()
		{
			UserImage = new IxrirexCircleImage () { 
				HeightRequest = 56,
				WidthRequest = 56,
				Margin = new Thickness (15,5,0,5),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};

			UserName = new Label () { 
				Margin = new Thickness (2,0,0,0),
				TextColor = Xamarin.Forms.Color.Black,
				FontSize = 14,
				FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			};

			NotificationText = new Label () { 
				TextColor = IxrirexConstants.IXRIREX_MID_GREY,
				FontSize = 14,
				FontFamily = IxrirexConstants.HELVETICA_NEUI,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			};

			StackLayout LabelStackLayout = new StackLayout ()
			{ 
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 0,
				Children = {
					UserName,
					NotificationText
				}
			};
			// Two-state toggle: TurnOn and TurnOff switch between the On* and Off* text and
			// colours, and the click handler reads IsOn to decide what to save. It starts hidden,
			// and SetupCell shows it only for follow notifications.
			FollowButton = new CustomButton () {
				AlloToggle = true,
				BorderColor = IxrirexConstants.IXRIREX_GREEN,
				BorderWidth = 1.5,
				BorderRadius = 5,
				FontAttributes = FontAttributes.Bold,
				Text = "+follow",
				TextColor = IxrirexConstants.IXRIREX_GREEN,
				BackgroundColor = Xamarin.Forms.Color.Transparent,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				IsVisible = false,
				HeightRequest = 30,
				WidthRequest = 100,
				Margin = new Thickness (10, 0, 10, 0),

				OnText = "following",  
				OnTextColor = Xamarin.Forms.Color.White,
				OnBackgroundColor = IxrirexConstants.IXRIREX_GREEN,
				OffText = "+follow",
				OffTextColor = IxrirexConstants.IXRIREX_GREEN,
				OffBackgroundColor = Xamarin.Forms.Color.White
			};

			FollowButton.Clicked += FollowUnFollowViewTGR_Clicked;

			ThumbnailImage = new CachedImage () {
				Margin = 0,
				LoadingPlaceholder = "loading.jpg",
				ErrorPlaceholder = "not_found.jpg",
				Aspect = Aspect.AspectFill,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			// Sits in grid column 2 with FollowButton, but SetupCell makes at most one of them
			// visible, so they never show together.
			thumbnailView = new ContentView () {
				HeightRequest = 56,
				WidthRequest = 56,
				Content = ThumbnailImage,
				Padding = 0,
				Margin = new Thickness (0,5,10,5),
				IsVisible = false,
				BackgroundColor = Xamarin.Forms.Color.White
			};

			var LowerBoxView = new BoxView () {
				HeightRequest = 1,
				BackgroundColor = IxrirexConstants.IXRIREX_LIGHTER_GREY,
				Margin = new Thickness (15,0,0,0)
			};

			var grid = new Grid () {
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				ColumnSpacing = 7,
				RowSpacing = 0,
				Padding = 0,
				ColumnDefinitions = {
					new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength (1, GridUnitType.Auto) },
					new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
				},
				RowDefinitions = {
					new RowDefinition { Height = new GridLength (1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }
				},
				Children = {
					{ UserImage, 0, 0 },
					{ LabelStackLayout, 1, 0 },
					{ FollowButton, 2, 0 },
					{ thumbnailView, 2, 0 },
					{ LowerBoxView, 0, 2}
				}
			};

			// Makes the one-pixel divider run under all three columns, from the picture to the
			// right edge.
			Grid.SetColumnSpan (LowerBoxView, 3);

			View = grid;

		}

		protected override void SetupCell (bool isRecycled) {

			// The same cell object can be set up again for a different notification, so the toggle
			// is turned off and both right-hand views hidden before anything else. Otherwise a
			// follow button or thumbnail left over from the previous item would stay on screen.
			FollowButton.TurnOff ();
			FollowButton.IsVisible = false;
			thumbnailView.IsVisible = false;

			Item = this.BindingContext as Notification;

			if (Item != null) {
				UserImage.Source = Item.Actor.Picture;
				UserName.Text = Item.Actor.NickName;

				if (Item.NotificationType == Notification.NOTIFICATION_TYPE_FOLLOW) {
					NotificationText.Text = " is now following you";
					FollowButton.IsVisible = true;
					// The lookup runs asynchronously after SetupCell returns. The button first
					// shows its off state and switches to "following" only once the server returns
					// a Follow with a non-blank Id for the current user and this actor.
					Device.BeginInvokeOnMainThread (async () => {
						Follow RemoteFollow = await RestClient.GetFollow (new Follow () {
							CreatedBy = IxrirexConstants.USER_ID,
							Following = this.Item.ActorId,
							Status = true
						});
						if (RemoteFollow != null && !string.IsNullOrWhiteSpace (RemoteFollow.Id)) {
							this.FollowButton.TurnOn ();
						} else {
							this.FollowButton.TurnOff ();
						}
					});
				} else {
					NotificationText.Text = " liked your beat";
					// The text is overwritten in steps. With no Song it stays " liked your beat";
					// with a Song it becomes " liked your song", or " liked your video" when
					// Song.IsVideo is true. A Song without a ProjectImage gives the thumbnail a
					// null Source.
					if (Item.Song != null) {
						thumbnailView.IsVisible = true;
						string filename = Item.Song.ProjectImage?.Filename;
						ThumbnailImage.Source = filename == null ? null : IxrirexConstants.ToImageUrl (filename, 320);
						NotificationText.Text = " liked your song";
						if (Item.Song.IsVideo) {
							NotificationText.Text = " liked your video";
						}
					}
				}
			}
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			GC.Collect ();
		}

		/// <summary>
		/// The toggle flips before any network call, so the UI shows the new state immediately and
		/// that state is what gets saved. If a Follow record already exists, its Status is set from
		/// IsOn and saved; otherwise a new record with Status true is saved. In both branches
		/// CURRENT_USER is then reloaded from the server.
		/// </summary>
		async void FollowUnFollowViewTGR_Clicked (object sender, EventArgs e)
		{
			if (!this.FollowButton.IsOn) {
				this.FollowButton.TurnOn ();
			} else {
				this.FollowButton.TurnOff ();
			}

			UserDialogs.Instance.ShowLoading ("...");
			try {

			Follow RemoteFollow = await RestClient.GetFollow (new Follow () {
				CreatedBy = IxrirexConstants.USER_ID,
				Following = this.Item.ActorId,
				Status = true
			});

			if (RemoteFollow != null && !string.IsNullOrWhiteSpace (RemoteFollow.Id)) {

				RemoteFollow.Status = this.FollowButton.IsOn;

				RemoteFollow = await RestClient.SaveFollow (RemoteFollow);
				//Update the user in the settings
				IxrirexConstants.CURRENT_USER = await RestClient.GetUser (IxrirexConstants.USER_ID);

			} else {
				RemoteFollow = await RestClient.SaveFollow (new Follow () {
					Following = this.Item.ActorId,
					Status = true
				});
				//Update the user in the settings
				IxrirexConstants.CURRENT_USER = await RestClient.GetUser (IxrirexConstants.USER_ID);
			}
			} catch (Exception) {
			} finally {
				// Placed in finally so the loading dialog is hidden after both success and an
				// exception.
				UserDialogs.Instance.HideLoading ();
			}
		}
	}

}
