/*
 * Builds a settings screen entirely in code: a white top bar with a back button and centred title,
 * a grey divider, and a scrolling list of tappable rows (change password, contact us, privacy
 * policy, terms, log out) ending in a version label. Each tap is bound by property name to a
 * command such as "BackCommand" or "LogoutCommand", so what a tap does comes from whatever
 * BindingContext the page is given, and the page keeps no state of its own. Showing and hiding the
 * page flips the parent navigation page's bar text colour between white and black, and the page
 * supplies a short slide-from-right transition.
 */
using System;
using TwinTechs;
using Xamarin.Forms;
using TwinTechs.Extensions;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Plugin.Media.Abstractions;
using Plugin.Share;
using Rg.Plugins.Popup.Extensions;
using Plugin.Share.Abstractions;
using XLabs.Forms.Mvvm;
using FFImageLoading;
using XLabs.Forms.Controls;
using Plugin.Messaging;
using FFImageLoading.Svg.Forms;

namespace IXRIREX
{
    /// <summary>
    /// Implements IAnimationPage so the page transition code can read PageAnimation and call the
    /// start and finish hooks below.
    /// </summary>
    public class SettingsPage : BaseView, IAnimationPage
    {
        public SettingsPage()
        {
            BackgroundColor = IxrirexConstants.appBackgroundColor;
            // The built-in navigation bar is hidden because the page draws its own top bar with a
            // back button.
            NavigationPage.SetHasNavigationBar(this, false);

			// This replaces the background colour set just above, so the light grey shows behind
			// the rows and through the one-unit separators.
			BackgroundColor = IxrirexConstants.IXRIREX_LIGHTER_GREY;

			var topBarStackLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = IxrirexConstants.ToPixels(38), BackgroundColor = Color.White };

			// The 20-unit left padding moves the centred title slightly right of the exact centre.
			var topBarTitleLayout = new StackLayout { Padding = new Thickness(20, 0, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center,
				Children = {
					new Label { Text = "Settings", FontSize = 18, FontAttributes = FontAttributes.Bold, TextColor = IxrirexConstants.IXRIREX_MID_GREY, HorizontalTextAlignment = TextAlignment.Center }
				}
			};

			// An empty 50 by 50 box at the right end of the top bar, with no content and no tap
			// binding.
			var topBarImageLayout = new ContentView { HeightRequest = 50, WidthRequest = 50 };
			var backImageCache = new SvgCachedImage { HeightRequest = 20, WidthRequest = 20, Source = IxrirexConstants.GREYBACK };

			var backImageTapped = new ContentViewButton { Padding = new Thickness(0, 10, 10, 10), Content = backImageCache };
			// Binds the tap recognizer's Command to "BackCommand" on the BindingContext; if the
			// context has no such property, the binding resolves to nothing and tapping has no
			// effect.
			backImageTapped.tap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");

			// The orientation is vertical, so the back button, the title and the empty box are
			// stacked top to bottom inside TOP_BAR_HEIGHT, each using CenterAndExpand to share the
			// spare height.
			var topBarWrapper = new StackLayout { Spacing = 0, Padding = new Thickness(0, 5, 0, 5), Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT, BackgroundColor = Color.White,
				Children = {
					new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Start, Padding = new Thickness(IxrirexConstants.ToPixels(15),0,0,0), Children = { 
							backImageTapped
						} 
					},

					new StackLayout { Padding = new Thickness(0,0,0,0), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Children = { topBarTitleLayout }
					},

					new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.End, Padding =  new Thickness(IxrirexConstants.ToPixels(15), 0, 0, 0), Children = { 
							topBarImageLayout
						}
					}
				}
			};

			// A 2-unit mid-grey rule that marks the bottom edge of the top bar.
			var topBarStackLayoutLine = new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 2, BackgroundColor = IxrirexConstants.IXRIREX_MID_GREY };
			
			// Each row uses the same pattern: the label fills and expands, which pushes the 20 by
			// 20 arrow to the right edge.
			var userProfileBar = new StackLayoutButton { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, BackgroundColor = Color.White, Padding = 10, 
				Children = { 
					new Label { Text = "Change Password", FontSize = 14, FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM, TextColor = IxrirexConstants.IXRIREX_GREY, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center },
					new SvgCachedImage { Source = IxrirexConstants.RIGHT_ARROW, HeightRequest = 20, WidthRequest = 20, HorizontalOptions = LayoutOptions.End }
				}
			};

			// As with the back button, the row's behaviour comes only from this binding name on
			// the BindingContext.
			userProfileBar.tap.SetBinding(TapGestureRecognizer.CommandProperty, "ChangePasswordCommand");

			var contactUsBar = new StackLayoutButton { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, BackgroundColor = Color.White, Padding = 10, 
				Children = { 
					new Label { Text = "Contact Us", FontSize = 14, FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM, TextColor = IxrirexConstants.IXRIREX_GREY, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center },
					new SvgCachedImage { Source = IxrirexConstants.RIGHT_ARROW, HeightRequest = 20, WidthRequest = 20, HorizontalOptions = LayoutOptions.End }
				}
			};

			contactUsBar.tap.SetBinding(TapGestureRecognizer.CommandProperty, "ContactUsCommand");

			var privacyPolicyBar = new StackLayoutButton { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, BackgroundColor = Color.White, Padding = 10, 
				Children = { 
					new Label { Text = "Privacy Policy", FontSize = 14, FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM, TextColor = IxrirexConstants.IXRIREX_GREY, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center },
					new SvgCachedImage { Source = IxrirexConstants.RIGHT_ARROW, HeightRequest = 20, WidthRequest = 20, HorizontalOptions = LayoutOptions.End }
				}
			};

			privacyPolicyBar.tap.SetBinding(TapGestureRecognizer.CommandProperty, "PrivacyPolicyCommand");

			var tnCBar = new StackLayoutButton { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, BackgroundColor = Color.White, Padding = 10, 
                Children = { 
					new Label { Text = "Terms and Conditions", FontSize = 14, FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM, TextColor = IxrirexConstants.IXRIREX_GREY, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center },
					new SvgCachedImage { Source = IxrirexConstants.RIGHT_ARROW, HeightRequest = 20, WidthRequest = 20, HorizontalOptions = LayoutOptions.End}
				}
			};

			tnCBar.tap.SetBinding(TapGestureRecognizer.CommandProperty, "TermsConditionCommand");

			// The 35-unit top margin sets the log out row apart from the list, and it draws its
			// own thin lines above and below instead of sharing the list separators.
			var logoutBar = new StackLayoutButton { HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0,35,0,0), Padding = new Thickness(0), BackgroundColor = Color.White, Spacing = 0,
				Children = { 
					new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY },
					new Label { Margin = new Thickness(10), Text = "Log Out", FontSize = 14, FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM, FontAttributes = FontAttributes.Bold, TextColor = IxrirexConstants.IXRIREX_HEART_RED, HorizontalTextAlignment = TextAlignment.Start },
					new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY }
				}
			};

			// Unlike the other rows, this binds the button's own ClickedCommandProperty rather
			// than the Command of its tap recognizer.
			logoutBar.SetBinding(StackLayoutButton.ClickedCommandProperty, "LogoutCommand");

			// With Spacing at 0, the one-unit light grey BoxViews placed between the rows are the
			// only gaps, so they act as separators; the version label sits last, 50 units below
			// log out.
			var main = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Spacing = 0, 
				Children = { 
					new Label { Margin = new Thickness(10), Text = "Account", FontSize = 13, FontAttributes = FontAttributes.Bold, TextColor = IxrirexConstants.IXRIREX_MID_GREY, HorizontalTextAlignment = TextAlignment.Start },
					new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY },
					userProfileBar,
					new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY },
					contactUsBar,
					new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY },
					privacyPolicyBar, 
					new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY },
					tnCBar,
					new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY },
					logoutBar,
					new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.End, Children = { new XLabs.Forms.Controls.ExtendedLabel { Margin = new Thickness(0, 50, 0, 0), FontSize = 9, Text = IxrirexConstants.VERSION} } }
				}
			};

			// Only the list goes inside the ScrollView, so the top bar and its rule stay fixed
			// while the rows scroll.
			Content = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Spacing = 0,
				Children = {
					topBarWrapper,
					topBarStackLayoutLine,
					new ScrollView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Content = main }
				}
			};
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Finds the NavigationPage that hosts this page; the null check skips the colour
			// change when the page is not inside one.
			var np = this.GetNavigationParentPage();
			if (np != null)
			{
				np.BarTextColor = Color.White;
			}
		}

		/// <summary>
		/// Restores black bar text for the next page, undoing the white set in OnAppearing.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Forces a full garbage collection every time the page is hidden.
			GC.Collect();

			var np = this.GetNavigationParentPage();
			if (np != null)
			{
				np.BarTextColor = Color.Black;
			}
		}

		/// <summary>
		/// Required by IAnimationPage; both hooks are empty, so the transition needs no set-up or
		/// clean-up on this page.
		/// </summary>
		public void OnAnimationStarted(bool isPopAnimation)
		{
		}

		public void OnAnimationFinished(bool isPopAnimation)
		{
		}

		/// <summary>
		/// Being expression-bodied, the property builds a new SlidePageAnimation each time it is
		/// read, always short and sliding in from the right.
		/// </summary>
		public IPageAnimation PageAnimation => new SlidePageAnimation { Duration = AnimationDuration.Short, Subtype = AnimationSubtype.FromRight };
	}
}
