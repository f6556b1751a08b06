/*
 * Draws one producer row: a circular picture, the nickname, a "Fans N" count and a follow toggle
 * button, all bound to a User. SetupCell runs whenever the cell is bound or recycled and sets the
 * button from the follows held in IxrirexConstants.CURRENT_USER. A button click calls the REST
 * client to find or create the Follow record, saves the new status and then reloads CURRENT_USER,
 * so that later rows read fresh follow data. SetupCell uses FollowButton, which is created in
 * InitializeCell, so InitializeCell has to run first.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Forms;
using TwinTechs.Controls;
using TwinTechs.Example;
using FFImageLoading.Forms;

namespace IXRIREX
{
	public class SignUpProducerListViewCell : FastCell
	{
		public IxrirexCircleImage ProducerImage { get; set; }

		public Image PlayImage { get; set; }
		public Image PauseImage { get; set; }

		public Label NameLabel { get; set; }
		public Label FanCountLabel { get; set; }

		public CustomButton FollowButton { get; set; }

		/// <summary>
		/// The User bound to this row, set in SetupCell; the click handler reads its Id.
		/// </summary>
		public User Item { get; set; }

		/// <summary>
		/// The REST client is looked up once for each cell instance through Xamarin's
		/// DependencyService.
		/// </summary>
		IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

		/// <summary>
		/// The button is flipped right away so the user sees the change, then the server record is
		/// looked up by current user and producer Id. An existing record with a non-blank Id gets
		/// the button's new IsOn as its Status and is saved again; otherwise a new record is saved
		/// with Status true. In both branches CURRENT_USER is reloaded.
		/// </summary>
		private async void FollowUnFollowViewTGR_Clicked(object sender, EventArgs e)
		{
			UserDialogs.Instance.ShowLoading("...");
			FollowButton.Toggle();

			Follow Following = await RestClient.GetFollow(new Follow() { CreatedBy = IxrirexConstants.USER_ID, Following = Item.Id, Status = true });

			if (Following != null && !string.IsNullOrWhiteSpace(Following.Id))
			{
				Following.Status = FollowButton.IsOn;

				Following = await RestClient.SaveFollow(Following);
				IxrirexConstants.CURRENT_USER = await RestClient.GetUser(IxrirexConstants.USER_ID);
			}
			else
			{
				Following = await RestClient.SaveFollow(new Follow() { Following = Item.Id, Status = true });
				IxrirexConstants.CURRENT_USER = await RestClient.GetUser(IxrirexConstants.USER_ID);
			}
			
			// The button ends up matching the Status returned by SaveFollow, so the saved value
			// takes precedence over the toggle made at the start.
			if (Following.Status)
			{
				FollowButton.TurnOn();
			}
			else
			{
				FollowButton.TurnOff();
			}
			
			UserDialogs.Instance.HideLoading();
		}

		protected override void InitializeCell()
		{
			Grid contentView = new Grid()
			{
				ColumnDefinitions = { new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) }, new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) }, new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) } },
				RowDefinitions = { new RowDefinition() { Height = GridLength.Auto } },
				HorizontalOptions = LayoutOptions.FillAndExpand,
				ColumnSpacing = 5,
				Padding = new Thickness(10, 10, 10, 5)
			};

			// Image width and height are both one sixth of the screen width; on a 360-wide screen
			// that is 60, which makes the follow button 30 high.
			var ImgSize = (AppHelper.ScreenSize.Width / 6);
			var HeightSize = ImgSize;

			ProducerImage = new IxrirexCircleImage()
			{
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				HeightRequest = HeightSize,
				WidthRequest = ImgSize
			};

			ProducerImage.SetBinding(CachedImage.SourceProperty, "Picture");

			AbsoluteLayout.SetLayoutBounds(ProducerImage, new Rectangle(0, 0, ImgSize, HeightSize));
			// PositionProportional makes only the (0, 0) position proportional, which pins the
			// image to the top-left corner; its width and height stay absolute.
			AbsoluteLayout.SetLayoutFlags(ProducerImage, AbsoluteLayoutFlags.PositionProportional);

			var ProducerImageLayout = new AbsoluteLayout()
			{
				Children = { ProducerImage }
			};

			NameLabel = new Label()
			{
				TextColor = IxrirexConstants.IXRIREX_BLACK,
				HorizontalTextAlignment = TextAlignment.Center,
				FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
				FontSize = 14,
				HorizontalOptions = LayoutOptions.Start,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			NameLabel.SetBinding(Label.TextProperty, "NickName");

			FanCountLabel = new Label()
			{
				TextColor = IxrirexConstants.IXRIREX_MID_GREY,
				HorizontalTextAlignment = TextAlignment.Center,
				FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD,
				FontSize = 14,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			// The binding's string format builds the label text, so Followers = 12 shows as "Fans
			// 12".
			FanCountLabel.SetBinding(Label.TextProperty, new Binding("Followers", BindingMode.Default, null, null, "Fans {0}"));

			StackLayout InfoStackLayout = new StackLayout()
			{
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(5, 5, 0, 5),
				Children =
				{
					NameLabel, FanCountLabel
				}
			};

			FollowButton = new CustomButton()
			{
				AlloToggle = true,
				FontAttributes = FontAttributes.Bold,

				BorderWidth = 1.5,
				BorderRadius = 5,
				BorderColor = IxrirexConstants.IXRIREX_GREEN,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 100,
				HeightRequest = HeightSize / 2,
				BackgroundColor = Color.Transparent,
				OnText = "following",
				OnTextColor = Color.White,
				OnBackgroundColor = IxrirexConstants.IXRIREX_GREEN,
				OffText = "follow",
				OffTextColor = IxrirexConstants.IXRIREX_GREEN,
				OffBackgroundColor = Color.White,
			};

			FollowButton.Clicked += FollowUnFollowViewTGR_Clicked;

			// Columns are Auto, Auto and Star, so the button sits in the remaining width, and
			// EndAndExpand pushes it to the right edge.
			contentView.Children.Add(ProducerImageLayout, 0, 0);
			contentView.Children.Add(InfoStackLayout, 1, 0);
			contentView.Children.Add(FollowButton, 2, 0);

			var ViewContainer = new StackLayout()
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children =
				{
					contentView,
					new BoxView()
					{
						HeightRequest = 1,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.Center,
						BackgroundColor = IxrirexConstants.IXRIREX_LIGHTER_GREY,
					}
				}
			};

			View = ViewContainer;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			GC.Collect();
		}

		protected override void SetupCell(bool isRecycled)
		{
			// The cell resets the button to off before checking follows, because a recycled cell
			// would otherwise keep the previous row's state.
			FollowButton.TurnOff();

			Item = this.BindingContext as User;

			if (Item != null)
			{
				// If FollowingUsers is null, follow is null and the button stays off. CURRENT_USER
				// itself must be set before any row is bound.
				var follow = IxrirexConstants.CURRENT_USER.FollowingUsers?.FirstOrDefault(P => P.Following == Item.Id);

				if (follow != null)
				{
					FollowButton.TurnOn();
				}
			}
		}
	}
}
