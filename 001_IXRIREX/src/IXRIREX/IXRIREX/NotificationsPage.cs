/*
 * Builds the notifications screen: a list of NotificationCellView rows bound to the view model's
 * Notifications, with a "no notifications" message shown instead when the view model's flags say
 * so. The layout is built on the first Appearing event, guarded by HasRendered, and later
 * appearances reuse it. A TopToolbar passed in from outside is restyled with a centred bold
 * "Notifications" title on each appearing and inserted at the top of the content. It is removed
 * again on disappearing, so it belongs to this page's layout only while the page is shown.
 */
using System;

using System.Collections.Generic;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;

namespace IXRIREX {
	public class NotificationsPage : BaseView {

		IxrirexListView notificatinsListView {
			get;
			set;
		}
		/// <summary>
		/// Set at the end of DoLayout so the layout is not rebuilt on every appearance.
		/// </summary>
		bool HasRendered {
			get;
			set;
		}
		StackLayout content {
			get;
			set;
		}
	    public NotificationsPage (TopToolbar topToolbar, BottomBar bottomBar) {

			BackgroundColor = IxrirexConstants.appBackgroundColor;
		   
			Appearing += (sender, e) => {
				
				base.OnAppearing();

				bottomBar.BottomBanner.IsVisible = true;

				// DoLayout has to run before the toolbar is inserted below, because content is
				// only assigned inside it.
				if (!HasRendered) {
					DoLayout();
				}

				topToolbar.ResetTitleSection(true);

				topToolbar.ResetIcons ();

				topToolbar.TitleLabel.FontSize = 20;
				topToolbar.TitleLabel.FontFamily = Font.Default.FontFamily;
				topToolbar.TitleLabel.Text = "Notifications";
				topToolbar.TitleLabel.FontAttributes = FontAttributes.Bold;
				topToolbar.TitleLabel.TextColor = IxrirexConstants.IXRIREX_BLACK;
				topToolbar.TitleLabel.HorizontalTextAlignment = TextAlignment.Center;

				topToolbar.Show ();

				// Index 0 puts the toolbar above the list. The matching Remove in Disappearing
				// keeps it from being added a second time on the next appearance.
				content.Children.Insert (0, topToolbar);
			};

			Disappearing += (sender, e) => {
				base.OnDisappearing();

				topToolbar.ResetFontFamily ();

				content.Children.Remove (topToolbar);
				GC.Collect ();
			};
		}

		public void DoLayout () {
			//===========================================
			//START: Green bar up
			//===========================================
			StackLayout greenNotificationsBar = new StackLayout(){
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = IxrirexConstants.ToPixels(38),
				BackgroundColor = IxrirexConstants.IXRIREX_GREEN
			};

			StackLayout feedTitleLayout = new StackLayout () {
				Padding = new Thickness (20, 0, 0, 0),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Children = {
					new Label () {
						Text = "Notifications",
						FontSize = 20,
						TextColor = Xamarin.Forms.Color.White,
						HorizontalTextAlignment = TextAlignment.Center,
						FontFamily = IxrirexConstants.HELVETICA_NEUI_BOLD
					}
				}
			};

			StackLayout justFeedTitleLayout = feedTitleLayout;

			StackLayout greenNotificationsBarLayout = new StackLayout () {
				Spacing = 0,
				Padding = new Thickness (0, 0, 0, 0),
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT,
				BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
				Children = {
					new StackLayout () {
						Padding = new Thickness (0, 0, 0, 0),
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						Children = { 
							justFeedTitleLayout
						}
					}
				}
			};

			// Each row is a NotificationCellView created from the DataTemplate. ItemsSource comes
			// from the Notifications property of whatever BindingContext the page has.
			this.notificatinsListView = new IxrirexListView() {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Xamarin.Forms.Color.Transparent,
				SeparatorVisibility = SeparatorVisibility.None,
				HasUnevenRows = true,
				RowHeight = 67,
				ItemTemplate = new DataTemplate (typeof(NotificationCellView)),
				AllowsSelection = true
			};
			notificatinsListView.SetBinding (IxrirexListView.ItemsSourceProperty, "Notifications");
			// Clearing the selection right away keeps a tapped row from staying highlighted and
			// lets the same row be selected again.
			notificatinsListView.ItemSelected += (sender, e) => {
				ListView lv = (ListView)sender;
				lv.SelectedItem = null;
			};

			// Taps go to the view model's NotificationTappedCommand, with the tapped Notification
			// as the parameter. If the BindingContext is not a NotificationsViewModel, the cast
			// yields null and the resulting exception is caught, so the tap does nothing.
			notificatinsListView.ItemTapped += (sender, e) => {
				try {
					(this.BindingContext as NotificationsViewModel).NotificationTappedCommand.Execute (e.Item);
				} catch (Exception) {
				}
			};

			StackLayout noNotificationsStacklayout = new StackLayout () {
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Padding = 20,
				Children = {
					new Label () {
						Text = "no notifications",
						TextColor = IxrirexConstants.IXRIREX_GREY,
						FontSize = 15,
						FontFamily = IxrirexConstants.HELVETICA_NEUI,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalTextAlignment = TextAlignment.Center,
						HorizontalTextAlignment = TextAlignment.Center
					}
				}
			};

			// The message and the list are driven by two separate view-model flags, which
			// NotificationsViewModel sets to opposite values after loading.
			noNotificationsStacklayout.SetBinding (StackLayout.IsVisibleProperty, "IsNoDataFoundViewVisible", BindingMode.OneWay);
			notificatinsListView.SetBinding (IxrirexListView.IsVisibleProperty, "IsListViewVisible");

			StackLayout layout = new StackLayout () {
				Spacing = 0,
				Children = { 
					noNotificationsStacklayout,
					notificatinsListView
				}
			};

			content = layout;

			Content = content;

			HasRendered = true;
		}
	
	}
}
