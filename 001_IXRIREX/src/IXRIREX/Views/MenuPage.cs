using System;
using System.Collections.Generic;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using TwinTechs.Extensions;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Ioc;

namespace IXRIREX
{
	/// <summary>
	/// Slide-out menu pane with a tappable user header, the main menu list, a divider, a fixed
	/// footer list and a version label, stacked top to bottom.
	/// </summary>
	public class MenuPage : BaseView
	{
		private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
		public ListView Menu { get; set; }
		public ListView MenuFooter { get; set; }
		public static string MenuTitle { get; set; }


		public MenuPage ()
		{
				
			Icon = "Menu_Filled_25.png";
			Title = "menu";
			BackgroundColor = Color.FromHex("222222");


			// While the picture loads, and after a failed load, it shows the default profile
			// image. A RetryCount of 0 means a failed load is not retried. The transformation
			// crops the image to a circle with a coloured border.
			CachedImageButton UserImage = new CachedImageButton
			{
				Aspect = Aspect.AspectFit, 
				HeightRequest = IxrirexConstants.ToPixels (180), 
				HorizontalOptions = LayoutOptions.Center, 
				VerticalOptions = LayoutOptions.Center, 
				DownsampleToViewSize = true,
				RetryCount = 0,
				RetryDelay = 250,
				TransparencyEnabled = false,
				LoadingPlaceholder = "ProfileDefaultImage.jpg",
				ErrorPlaceholder = "ProfileDefaultImage.jpg",
				Transformations = new List<ITransformation> {
					new CircleTransformation(10, "#41c1b7")
				}
			};
			// The picture and the name below it both open the same profile page.
			UserImage.Clicked += (object sender, EventArgs e) =>
			{
				NavigateToProfile();
			};

			LabelButton UserName = new LabelButton
			{
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = IxrirexConstants.IXRIREX_GREEN,
				FontAttributes = FontAttributes.Bold,
				FontSize = 14
			};
			UserName.Clicked += (object sender, EventArgs e) =>
			{
				NavigateToProfile();
			};

			StackLayout UserSL = new StackLayout { Padding = new Thickness(10, 30, 10, 30), HorizontalOptions = LayoutOptions.FillAndExpand, Children = { UserImage, UserName } };
			// Footer rows are fixed at construction and use the same cell template and row height
			// as the main menu, so both lists look alike. IconSource holds a single glyph
			// character rather than an image file name.
			MenuFooter = new ListView
			{
				ItemsSource = new List<IxrirexMenuItem>
				{
					new IxrirexMenuItem { Title = "Profile", TitleColor = Color.White, IconSource = "\uf47e", TargetType = typeof(MainTabbedViewModel) },
					new IxrirexMenuItem { Title = "Contact Us", TitleColor = Color.White, IconSource = "\uf4b9", TargetType = typeof(MainTabbedViewModel) },
					new IxrirexMenuItem { Title = "Sign-Out", TitleColor = Color.White, IconSource = "\uf29e", TargetType = typeof(LoginViewModel) }
				},
				SeparatorVisibility = SeparatorVisibility.None,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				RowHeight = (int)IxrirexConstants.ToPixels(100),
				ItemTemplate = new DataTemplate(typeof(MenuFastViewCell)) // Bind Cells
			};

			Menu = new ListView
			{
				ItemsSource = new MenuListData(),
				SeparatorVisibility = SeparatorVisibility.None,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				RowHeight = (int)IxrirexConstants.ToPixels(100),
				ItemTemplate = new DataTemplate(typeof(MenuFastViewCell)) // Bind Cells
			};


			StackLayout sl1 = new StackLayout{ Spacing = 20, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { UserSL, Menu, new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = IxrirexConstants.ToPixels(2), Color = IxrirexConstants.IXRIREX_MID_GREY}, MenuFooter, new Label { Text = "v" + IxrirexConstants.VERSION, TextColor = Color.White, FontSize = 10, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand} } };

			Content = sl1;

			// The header is refreshed on every appearance rather than once in the constructor, so
			// it shows a user who logged in or changed after the page was built. With no current
			// user, the default picture is used and the name label gets null text.
			Appearing += (object sender, EventArgs e) =>
			{
				if (IxrirexConstants.CURRENT_USER?.Picture != null)
				{
					UserImage.Source = IxrirexConstants.CURRENT_USER.Picture;
				}
				else
				{
					UserImage.Source = "ProfileDefaultImage.jpg";
				}
				UserName.Text = IxrirexConstants.CURRENT_USER?.NickName;
			};
		}


		public User CurrentUser { get; set; }


		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Forces a full garbage collection each time the menu is hidden.
			GC.Collect();
		}

		/// <summary>
		/// Declared async void, so the caller cannot await it and cannot catch an exception from
		/// the push.
		/// </summary>
		private async void NavigateToProfile()
		{
			// Closes the drawer first so the pushed page is not left behind the open menu.
			this.GetMasterDetailParentPage().IsPresented = false;
			// The remote user id is reset before the profile page and its view model are created.
			IxrirexConstants.REMOTE_USER_ID = "";
			await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<ProfileRemotePageViewModel, Page>() as Page);
		}
	}
}
