/*
 * Builds a full-screen photo picker in code: a plain gray strip, a bar with a Cancel button and an
 * "All Photos" title, a thin divider and a three-column grid of SelectPhotoViewCell items. Cancel,
 * the grid items and the tap action are bound by name to "BackCommand", "Photos" and
 * "PhotoSelectedCommand", so the page's BindingContext has to provide those members. Through
 * IAnimationPage it asks for a short slide-in from the bottom.
 */
using DLToolkit.Forms.Controls;
using Newtonsoft.Json;
using TwinTechs.Example;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
	public class SelectPhotoPage : BaseView, IAnimationPage
	{
		public FlowListView PhotosListView
		{
			get;
			set;
		}

		/// <summary>
		/// A new animation object is returned on each read.
		/// </summary>
		public IPageAnimation PageAnimation
		{
			get
			{
				return new SlidePageAnimation()
				{
					Duration = AnimationDuration.Short,
					Subtype = AnimationSubtype.FromBottom
				};
			}
		}

		public SelectPhotoPage()
		{
			BackgroundColor = IxrirexConstants.appBackgroundColor;

			NavigationPage.SetHasNavigationBar(this, false);

			StackLayout titleBar = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = IxrirexConstants.ToPixels(38),
				BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY
			};

			StackLayout titleLabel = new StackLayout
			{
				Padding = new Thickness(0, 0, 0, 0),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Children = {
					new Label
					{
						Text = "All Photos",
						FontSize = 18,
						TextColor = IxrirexConstants.IXRIREX_BLACK ,
						HorizontalTextAlignment = TextAlignment.Center,
						FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD
					}
				}
			};

			// An empty fixed-size view that fills the right-hand slot of the bar.
			ContentView navigationBar = new ContentView
			{
				HeightRequest = 40,
				WidthRequest = 40
			};

			var cancelButton = new CustomButton {
				Text = "Cancel",
				TextColor = IxrirexConstants.IXRIREX_BLACK,
				FontAttributes = FontAttributes.Bold,
				FontSize = 14,
				AndroidWrapText = true,
				HorizontalOptions = LayoutOptions.End,
				FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM
			};
			// The binding is by name, so it resolves against whatever BindingContext is set on the
			// page later.
			cancelButton.SetBinding (Button.CommandProperty, "BackCommand");
			StackLayout titleBar2 = new StackLayout() { Spacing = 0,
				Padding = new Thickness(0, 0, 0, 0),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT,
				BackgroundColor = IxrirexConstants.IXRIREX_THEME_GRAY,
				Children = {
					new StackLayout()
					{
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.Start,
						Padding = new Thickness(IxrirexConstants.ToPixels(15), 0, 0, 0),
						Children = 
						{
							cancelButton
						}
					},
					new StackLayout()
					{						
						Padding = new Thickness(0, 0, 0, 0),
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						Children = {
							titleLabel
						}
					},
					new StackLayout()
					{
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.End,
						Padding = new Thickness(IxrirexConstants.ToPixels(15), 0, 0, 0),
						Children = {
							navigationBar
						}
					}
				}

			};

			// RowHeight casts the screen width to int and then divides by three, giving square
			// cells. For example, a width of 375 gives 125 and a width of 320 gives 106.
			PhotosListView = new FlowListView
			{
				Margin = new Thickness(3, 0, 0, 3),
				FlowColumnCount = 3,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowHeight = (int)AppHelper.ScreenSize.Width / 3,
				SeparatorVisibility = SeparatorVisibility.None,
				FlowColumnTemplate = new DataTemplate(typeof(SelectPhotoViewCell))
			};

			PhotosListView.SetBinding(DLToolkit.Forms.Controls.FlowListView.FlowItemsSourceProperty, "Photos");

			// A tap on any grid item runs the bound PhotoSelectedCommand for that item.
			PhotosListView.SetBinding(FlowListView.FlowItemTappedCommandProperty, "PhotoSelectedCommand");

			Content = new StackLayout {
				Spacing = 0, Children = {
					titleBar,
					titleBar2,
					new BoxView {
						HeightRequest = 2,
						BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
						HorizontalOptions = LayoutOptions.FillAndExpand
					},
					PhotosListView
				}
			};
		}

		/// <summary>
		/// Both animation callbacks are empty; they exist to satisfy IAnimationPage.
		/// </summary>
		public void OnAnimationStarted(bool isPopAnimation)
		{

		}

		public void OnAnimationFinished(bool isPopAnimation)
		{

		}
	}
}
