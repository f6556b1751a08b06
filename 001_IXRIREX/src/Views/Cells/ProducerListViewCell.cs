/*
 * Renders one producer row in a list: a position number, a round picture, nickname and yesterday's
 * plays, and a follow toggle. InitializeCell builds the views and bindings once, and SetupCell
 * then sets the toggle for the bound User from the follow list held in
 * IxrirexConstants.CURRENT_USER. Tapping the toggle writes a Follow record through the REST client
 * and reloads CURRENT_USER, so later SetupCell calls see the change. It then sets the button from
 * the saved status.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using TwinTechs.Controls;
using TwinTechs; 
using TwinTechs.Example;
using Xamarin.Forms;

namespace IXRIREX
{
	public class ProducerListViewCell : FastCell
	{
        /// <summary>
        /// The bound User, taken from BindingContext in SetupCell; the click handler reads its Id,
        /// so the handler depends on SetupCell having run first.
        /// </summary>
        private User Item;
        private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        public IxrirexCircleImage ProducerImage { get; set; }
		public Image PlayImage { get; set; }
		public Image PauseImage { get; set; }
		public Label NameLabel { get; set; }
		public Label TotalPlaysLabel { get; set; }
		public CustomButton FollowButton { get; set; }

		public ProducerListViewCell()
		{}
         
		/// <summary>
		/// Flips the button at once, then looks up the current user's Follow record for this
		/// producer. An existing record with a non-blank Id gets its Status set to the new button
		/// state and is saved; otherwise a new record with Status true is saved. Either way
		/// CURRENT_USER is reloaded and the button is set from the returned Status, so the server's
		/// answer decides the final state: when following, a tap makes Toggle turn the button off,
		/// Status false is saved, and TurnOff runs.
		/// </summary>
		async void FollowUnFollowViewTGR_Clicked(object sender, EventArgs e)
		{
            UserDialogs.Instance.ShowLoading("...");
            FollowButton.Toggle();
            var Following = await RestClient.GetFollow(new Follow(){CreatedBy = IxrirexConstants.USER_ID, Following = Item.Id, Status = true});
            if(Following != null && !string.IsNullOrWhiteSpace(Following.Id))
            {
                Following.Status = FollowButton.IsOn;
                Following = await RestClient.SaveFollow(Following);
                IxrirexConstants.CURRENT_USER = await RestClient.GetUser(IxrirexConstants.USER_ID);
            }
            else 
            {
                Following = await RestClient.SaveFollow(new Follow() { Following = Item.Id, Status = true});
                IxrirexConstants.CURRENT_USER = await RestClient.GetUser(IxrirexConstants.USER_ID);
            }
            if(Following.Status) FollowButton.TurnOn();
            else FollowButton.TurnOff();
            UserDialogs.Instance.HideLoading();    
		}

		protected override void InitializeCell()
		{
			var contentGrid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = GridLength.Auto }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto }
				},

			    HorizontalOptions = LayoutOptions.FillAndExpand,
				ColumnSpacing = 5,
				Padding = new Thickness(5,10,10,5)

			};      

			var IndexLabel = new Label
			{
			    WidthRequest = AppHelper.ScreenSize.Width/9,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = IxrirexConstants.IXRIREX_BLACK,
				FontAttributes = FontAttributes.Bold,
				FontSize = 16
			};  
                                                    
			// Binds to the whole item and passes the cell's Parent, as it is when the cell is
			// built, as the converter parameter.
			IndexLabel.SetBinding(Label.TextProperty, new Binding(".", BindingMode.TwoWay, new Converter.IndexConverter(), Parent));
				
			// The picture side is a sixth of the screen width and square: on a 360-wide screen
			// that is 60 by 60, and the follow button gets half of it, 30. ProducersPage sets the
			// row height to this value plus 20.
			double width = AppHelper.ScreenSize.Width/6;
			double height = width;
			ProducerImage = new IxrirexCircleImage
			{
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				HeightRequest = height,
				WidthRequest = width
			}; 
			ProducerImage.SetBinding(Image.SourceProperty, "Picture");
		    
			// X and Y are proportional, so 0 pins the picture to the top-left, while width and
			// height stay absolute.
			AbsoluteLayout.SetLayoutBounds(ProducerImage, new Rectangle(0, 0, width, height));
			AbsoluteLayout.SetLayoutFlags(ProducerImage, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
              
			AbsoluteLayout ProducerImageAbsoluteLayout = new AbsoluteLayout()
			{ 
				Children = {ProducerImage}
			};

			NameLabel = new Label
			{
				TextColor = IxrirexConstants.IXRIREX_BLACK,
				HorizontalTextAlignment = TextAlignment.Center,
				FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM,
				FontSize = 14,
				HorizontalOptions = LayoutOptions.Start,
				LineBreakMode = LineBreakMode.TailTruncation,
			};
			NameLabel.SetBinding(Label.TextProperty, "NickName");

			TotalPlaysLabel = new Label
			{
				TextColor = IxrirexConstants.IXRIREX_MID_GREY,
				HorizontalTextAlignment = TextAlignment.Center,
				FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD,
				FontSize = 10,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				LineBreakMode = LineBreakMode.TailTruncation,
			};
			// Format string, so a TotalPlays of 42 shows as "42 Plays Yesterday".
			TotalPlaysLabel.SetBinding(Label.TextProperty, "TotalPlays", BindingMode.Default, null, "{0} Plays Yesterday");

			var userDetails = new StackLayout()
			{
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(5, 5, 0, 5),
				Children =
				{
					NameLabel,
					TotalPlaysLabel              
				}
			};                               
                             
			FollowButton = new CustomButton()
			{
				AlloToggle = true,
				FontAttributes = FontAttributes.Bold,
				BorderWidth = 1.5d,
				BorderRadius = 5,
				BorderColor = IxrirexConstants.IXRIREX_GREEN,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 100,
				HeightRequest = width/2, 
				OnText = "following",
				OnTextColor = Color.White,
				OnBackgroundColor = IxrirexConstants.IXRIREX_GREEN,
				OffText = "follow",
				OffTextColor = IxrirexConstants.IXRIREX_GREEN,
				OffBackgroundColor = Color.White
			};
			FollowButton.SetBinding(ClassIdProperty, "IsFollowing");
			FollowButton.Clicked += FollowUnFollowViewTGR_Clicked;

			// The index, picture and name columns share three equal star widths, and the button
			// takes its own width in the Auto column.
			contentGrid.Children.Add (IndexLabel, 0, 0);
			contentGrid.Children.Add (ProducerImageAbsoluteLayout, 1, 0);
			contentGrid.Children.Add (userDetails, 2, 0);
			contentGrid.Children.Add (FollowButton, 3, 0);

			var Content = new StackLayout()
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Children = {
					contentGrid,
					new BoxView
					{
						HeightRequest = 1,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.Center,
						BackgroundColor = IxrirexConstants.IXRIREX_LIGHTER_GREY
					}
				}
			};
			View = Content;
		}
        
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			GC.Collect();
		}

		/// <summary>
		/// Turning the button off first clears any state left from a previous row when the cell is
		/// reused. The button is then turned on only if CURRENT_USER lists a follow whose Following
		/// equals this User's Id. A null CURRENT_USER, null FollowingUsers or a context that is not
		/// a User leaves it off.
		/// </summary>
		protected override void SetupCell(bool isRecycled){
			
			FollowButton.TurnOff();
            Item = BindingContext as User;

            if(Item != null)
            {
            	var Follower = IxrirexConstants.CURRENT_USER?.FollowingUsers?.FirstOrDefault(P => P.Following == Item.Id);
            	if(Follower != null) FollowButton.TurnOn();
            }    
		}
	}
}
