/*
 * Builds the login screen in code: three social sign-in frames, an email and password form, and a
 * log-in button, stacked in a vertical scroll view with a busy indicator laid over it. Nothing
 * here performs a login itself. Each control binds by property name to the page's BindingContext,
 * which must expose IsBusy, Username, Password and the FacebookLoginCommand, GoogleLoginCommand,
 * TwitterLoginCommand and LocalLoginCommand commands. The only direct code paths are the password
 * Completed handler, the forgot-password push onto the shared navigation page, and the sign-up
 * link that switches the parent CarouselPage. The Appearing and Disappearing handlers reset a
 * static flag, recolour the navigation bar text and force a garbage collection.
 */
using System;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using TwinTechs;
using TwinTechs.Extensions;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
    public class LoginView : BaseView
    {
        /// <summary>
        /// All controls, bindings and handlers are wired in the constructor, so the bindings
        /// resolve whenever a BindingContext is assigned, whether that happens before or after
        /// construction.
        /// </summary>
        public LoginView(ActivityIndicator OldIndicator){
            NavigationPage.SetHasNavigationBar (this, false);
            // Scale 3.0 draws the spinner at three times its measured size; it is placed over the
            // scroll view in the RelativeLayout at the end of the constructor.
            ActivityIndicator Indicator = new ActivityIndicator { Scale=3.0, Color=IxrirexConstants.IXRIREX_GREEN};
            // The spinner runs only while the context's IsBusy is true; with no context, IsRunning
            // keeps its default of false.
            Indicator.SetBinding (ActivityIndicator.IsRunningProperty, "IsBusy");
			// Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so
			// the top padding is 30 on iOS and 20 on the others.
			Padding = new Thickness (0, Device.OnPlatform <int>(30, 20, 20), 0, 0);
			BackgroundColor = IxrirexConstants.appBackgroundColor;

			// Each social button is a CustomFrame around a horizontal stack. The stack padding of
			// 15 on the left and 45 on the right balances the 30-wide icon, since 15 + 30 = 45, so
			// the expanding label's text centres across the whole frame rather than in the space
			// beside the icon.
			CustomFrame facebookButton = new CustomFrame {
				Radius = 4.0,
				HasShadow = true,
				HasBorder = true,
				BorderColor = IxrirexConstants.FACEBOOK_COLOR,
				BackgroundColor = IxrirexConstants.FACEBOOK_COLOR,
				BorderWidth = 1.0,
				Padding = new Thickness (0),
				Content = new StackLayout {
					BackgroundColor = IxrirexConstants.FACEBOOK_COLOR,
					Orientation = StackOrientation.Horizontal,
					Spacing = 0,
					Padding = new Thickness (15, 0, 45, 0),
					HeightRequest = 40,
					Children =  {
						new SvgCachedImage {
							Source = "facebook_icon.svg",
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.Center,
							BackgroundColor = Color.Transparent,
							HeightRequest = 18,
							WidthRequest = 30
						},
						new Label {
							BackgroundColor = IxrirexConstants.FACEBOOK_COLOR, 
							Text = "Log in with Facebook",
							TextColor = Color.White,
							FontSize = 15,
							FontAttributes = FontAttributes.Bold,
							HorizontalTextAlignment = TextAlignment.Center,
							VerticalTextAlignment = TextAlignment.Center,
							HorizontalOptions = LayoutOptions.CenterAndExpand,
							VerticalOptions = LayoutOptions.CenterAndExpand,
							FontFamily = IxrirexConstants.HELVETICA_NEUI
						}
					}
				}
			};
			// Tapping only re-applies the indicator's IsBusy binding; the login itself runs
			// through the command bound to the frame's tap recognizer on the next line.
			facebookButton.Clicked += (sender, e) => {
                    Indicator.SetBinding (ActivityIndicator.IsRunningProperty, "IsBusy");
                };
            // OneWay means the recognizer takes FacebookLoginCommand from the context and follows
            // later changes to it, but never writes back; if the context has no such property, the
            // tap runs no command.
            facebookButton.tap.SetBinding (TapGestureRecognizer.CommandProperty, "FacebookLoginCommand", BindingMode.OneWay);

			// Unlike the other two frames, this one has no shadow and a 2-wide border whose colour
			// differs from its fill.
			CustomFrame googleButton = new CustomFrame {
				Radius = 4.0,
				HasShadow = false,
				HasBorder = true,
				BorderColor = IxrirexConstants.GOOGLE_BORDER_COLOR,
				BackgroundColor = IxrirexConstants.GOOGLE_COLOR,
				BorderWidth = 2.0,
				Padding = new Thickness (0),
				Content = new StackLayout {
					BackgroundColor = IxrirexConstants.GOOGLE_COLOR,
					Orientation = StackOrientation.Horizontal,
					Spacing = 0,
					Padding = new Thickness (15, 0, 45, 0),
					HeightRequest = 40,
					Children =  {
						new SvgCachedImage {
							Source = "google.svg",
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.Center,
							BackgroundColor = Color.Transparent,
							HeightRequest = 25,
							WidthRequest = 30
						},
						new Label {
							BackgroundColor = IxrirexConstants.GOOGLE_COLOR, 
							Text = "Log in with Google",
							TextColor = IxrirexConstants.GOOGLE_TEXT_COLOR,
							FontSize = 15,
							FontAttributes = FontAttributes.Bold,
							HorizontalTextAlignment = TextAlignment.Center,
							VerticalTextAlignment = TextAlignment.Center,
							HorizontalOptions = LayoutOptions.CenterAndExpand,
							VerticalOptions = LayoutOptions.CenterAndExpand,
							FontFamily = IxrirexConstants.HELVETICA_NEUI

						}
					}
				}
			};
			googleButton.Clicked += (sender, e) => {
                Indicator.SetBinding (ActivityIndicator.IsRunningProperty, "IsBusy");
            };
            // This uses the same split as the Facebook frame: the Clicked handler touches only the
            // indicator, and GoogleLoginCommand does the work.
            googleButton.tap.SetBinding (TapGestureRecognizer.CommandProperty, "GoogleLoginCommand", BindingMode.OneWay);
			
			// This frame is built like the Facebook one, with a shadow on, a 1-wide border
			// matching its fill, and white label text.
			CustomFrame twitterButton = new CustomFrame {
				Radius = 4.0,
				HasShadow = true,
				HasBorder = true,
				BorderColor = IxrirexConstants.TWITTER_COLOR,
				BackgroundColor = IxrirexConstants.TWITTER_COLOR,
				BorderWidth = 1.0,
				Padding = new Thickness (0),
				Content = new StackLayout {
					BackgroundColor = IxrirexConstants.TWITTER_COLOR,
					Orientation = StackOrientation.Horizontal,
					Spacing = 0,
					Padding = new Thickness (15, 0, 45, 0),
					HeightRequest = 40,
					Children =  {
						new SvgCachedImage {
							Source = "twitter.svg",
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.Center,
							BackgroundColor = Color.Transparent,
							HeightRequest = 30,
							WidthRequest = 30
						},
						new Label {
							BackgroundColor = IxrirexConstants.TWITTER_COLOR, 
							Text = "Log in with Twitter",
							TextColor = Color.White,
							FontSize = 15,
							FontAttributes = FontAttributes.Bold,
							HorizontalTextAlignment = TextAlignment.Center,
							VerticalTextAlignment = TextAlignment.Center,
							HorizontalOptions = LayoutOptions.CenterAndExpand,
							VerticalOptions = LayoutOptions.CenterAndExpand,
							FontFamily = IxrirexConstants.HELVETICA_NEUI
						}
					}
				}
			};
			twitterButton.Clicked += (sender, e) => {
                Indicator.SetBinding (ActivityIndicator.IsRunningProperty, "IsBusy");
            };
			twitterButton.tap.SetBinding (TapGestureRecognizer.CommandProperty, "TwitterLoginCommand", BindingMode.OneWay);
			
			// Two separate lines are needed because one view cannot have two parents. Each line is
			// stacked with zero spacing directly beneath its entry and serves as an underline.
			var topBottomLine = new BoxView { 
				HeightRequest = 1,
				BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand};
			
			var bottomLine = new BoxView { 
				HeightRequest = 1,
				BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand};
			
			CustomEntry usernameEntry = new CustomEntry {
                HasBorder = false,
                BackgroundColor = Color.White,
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontSize = 18,
                Placeholder = "enter email address",
                FontFamily = IxrirexConstants.HELVETICA_NEUI,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest=40
            };
            // Entry.Text binds two-way by default in Xamarin.Forms, so typing writes straight into
            // the context's Username and Password.
            usernameEntry.SetBinding (Entry.TextProperty, "Username");
			
			CustomEntry passwordEntry = new CustomEntry {
                HasBorder = false,
                IsPassword = true,
                Placeholder = "password",
                FontSize = 18,
                BackgroundColor = Color.White,
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontFamily = IxrirexConstants.HELVETICA_NEUI,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest=40
            };
            passwordEntry.SetBinding (Entry.TextProperty, "Password");
			// Pressing return in the password field submits the form the same way as the Log In
			// button, by running LocalLoginCommand with a null parameter.
			passwordEntry.Completed += (sender, e) => {
				// The null check skips submission until a context is assigned; beyond that, the
				// handler requires the context to be a LoginViewModel.
				if(BindingContext!=null){
					(BindingContext as LoginViewModel).LocalLoginCommand.Execute(null);
				}
			};

            // BorderRadius 0 keeps the button square; its rounded corners come from the green
            // CustomFrame that wraps it further down.
            Button submitButton = new Button {
                Text = "Log In",
                HeightRequest = 60,
                FontSize = 15,
                TextColor = Color.White,
                BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
                BorderRadius = 0,
                FontFamily = IxrirexConstants.HELVETICA_NEUI
            };
            // Because the button is bound through its Command property, Xamarin.Forms also enables
            // or disables it according to the command's CanExecute.
            submitButton.SetBinding (Button.CommandProperty, "LocalLoginCommand");
            submitButton.Clicked += (sender, e) => {
                    Indicator.SetBinding (ActivityIndicator.IsRunningProperty, "IsBusy");
                };

            Button forgotButton = new Button {
                Text = "Forgot your password?",
                BackgroundColor = Color.White,
                BorderRadius = 0,
                FontSize = 13,
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Opacity = 0.5,
                FontFamily = IxrirexConstants.HELVETICA_NEUI,
                HeightRequest=30
            };
            // This navigates through the shared IxrirexConstants.IXRIREX_NAV_PAGE rather than this
            // page's own Navigation, so the page ViewFactory builds for ForgotPasswordViewModel
            // lands on that stack whatever container hosts this view.
            forgotButton.Clicked += async(sender, e) => {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(  
                        ViewFactory.CreatePage<ForgotPasswordViewModel,Page>() as Page);
                };
			
			// The app's green and the medium font set this link apart from the dimmed prompt label
			// beside it.
			var signupButton = new LabelButton
            {
                Text = "SIGN UP",
                FontSize = 13,
                TextColor = IxrirexConstants.IXRIREX_GREEN,
				VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM
            };
			signupButton.Clicked += (sender, e) => {
				// This requires the view to be a direct child of a CarouselPage with at least
				// three pages. The cast throws if Parent is anything else, and Children[2], the
				// third page, throws if there are fewer.
				var carouselPage = (CarouselPage)Parent;
				carouselPage.CurrentPage = carouselPage.Children[2];
			};

			// Every control except the indicator lives in this scroll view. Its inner stack holds
			// five sections, 20 apart, inside 16-unit side margins.
			var scrollView = new ScrollView {
				Padding = new Thickness(0),
				Orientation=ScrollOrientation.Vertical,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Content = new StackLayout {
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Spacing = 20,
                    Padding = new Thickness(16,20,16,30),
					Children = {
						new Label {HorizontalOptions=LayoutOptions.CenterAndExpand,Text = "Welcome!",TextColor=IxrirexConstants.IXRIREX_BLACK,FontSize=24,FontFamily=IxrirexConstants.HELVETICA_NEUI },
						new StackLayout {
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.FillAndExpand,
							Padding = new Thickness(0),
							Spacing=5,
							Children = {
								facebookButton,
								twitterButton,
								googleButton}},
						new StackLayout{ Orientation=StackOrientation.Horizontal, HorizontalOptions=LayoutOptions.CenterAndExpand, VerticalOptions=LayoutOptions.CenterAndExpand, Spacing=5, Padding=0,
							Children={
								new Label{Text="Or login with e-mail",TextColor=IxrirexConstants.IXRIREX_BLACK,FontSize=20, VerticalOptions=LayoutOptions.CenterAndExpand, Opacity=0.5, FontFamily=IxrirexConstants.HELVETICA_NEUI},
							}
						},
						new StackLayout {
							Padding = new Thickness(0),
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.CenterAndExpand,
							BackgroundColor = Color.White,							
							Spacing = 15,
							Children = {
								new StackLayout {
									// Each icon-and-field row has a 30-wide icon, and the field
									// stack expands to fill the rest of the row.
									Padding = new Thickness(0,2.5,0,2.5),
									Orientation=StackOrientation.Horizontal,
									HorizontalOptions = LayoutOptions.FillAndExpand,
									VerticalOptions = LayoutOptions.CenterAndExpand,
									BackgroundColor = Color.White,
									Spacing = 10,
									Children = {
										new SvgCachedImage {
								            Source = "user_outline.svg",
								            HorizontalOptions = LayoutOptions.Center,
											VerticalOptions = LayoutOptions.CenterAndExpand,
											BackgroundColor = Color.Transparent,
											HeightRequest = 35,
											WidthRequest = 30
								        },
										new StackLayout
                                        {
                                            Padding = new Thickness(0),
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            VerticalOptions = LayoutOptions.CenterAndExpand,
                                            BackgroundColor = Color.White,
                                            Spacing=0,
                                            Children = { usernameEntry, topBottomLine }
                                        }
							}},
								new StackLayout {
									Padding = new Thickness(0,2.5,0,2.5),
									Orientation=StackOrientation.Horizontal,
									HorizontalOptions = LayoutOptions.FillAndExpand,
									VerticalOptions = LayoutOptions.CenterAndExpand,
									BackgroundColor = Color.White,
									Spacing = 10,
									Children = {
										new SvgCachedImage {
								            Source = "lock_icon.svg",
								            HorizontalOptions = LayoutOptions.Center,
											VerticalOptions = LayoutOptions.CenterAndExpand,
											BackgroundColor = Color.Transparent,
											HeightRequest = 35,
											WidthRequest = 30
								        },
										new StackLayout {
											Padding = new Thickness(0),
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            VerticalOptions = LayoutOptions.CenterAndExpand,
                                            BackgroundColor = Color.White, 
											Spacing=0,
											Children = {passwordEntry,bottomLine}
							}}},
								forgotButton}},
						new StackLayout { VerticalOptions = LayoutOptions.EndAndExpand,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Spacing=15,
							Children = {					         
										new CustomFrame {
											// The frame adds 4-unit rounded corners and a shadow
											// around the square Log In button. EndAndExpand on the
											// enclosing stack pushes this block toward the bottom
											// when the content is shorter than the screen.
											Radius = 4.0,
											HasShadow = true,
											HasBorder = true,
											BorderColor = IxrirexConstants.IXRIREX_GREEN,
											BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
											VerticalOptions = LayoutOptions.CenterAndExpand,
											BorderWidth = 1.0,
											Padding = new Thickness (0),
											Content = submitButton},
										new StackLayout{ Orientation=StackOrientation.Horizontal, HorizontalOptions=LayoutOptions.CenterAndExpand, VerticalOptions=LayoutOptions.CenterAndExpand, Spacing=5, Padding=0,
											Children={
												new Label{Text="Don’t have an Account ?",FontSize=13,TextColor=IxrirexConstants.IXRIREX_BLACK, VerticalOptions=LayoutOptions.CenterAndExpand, Opacity=0.5, FontFamily=IxrirexConstants.HELVETICA_NEUI},
												signupButton
											}
										}
									}
						}
					}
				}
			};

            // The RelativeLayout pins the scroll view at 0,0 with the parent's full width and
            // height. The indicator is added after it, so it is drawn on top.
            Content = new RelativeLayout {
                Children = {
                    {scrollView, Constraint.Constant(0), Constraint.Constant(0), 
                        Constraint.RelativeToParent ((parent) => {
                            return parent.Width;
                        }), Constraint.RelativeToParent ((parent) => {
                            return parent.Height;
                        })},
                    {Indicator, Constraint.RelativeToParent((parent)=>{
                        // The X constraint sets the indicator's left edge, so a 400-wide parent
                        // gives x = 200 and the spinner sits just right of centre. No width or
                        // height constraint is given, so it keeps its measured size.
                        return parent.Width*0.5;
                    }), Constraint.RelativeToParent((parent)=>{
                        // Y is 2% of the parent height, so an 800-high parent gives y = 16, near
                        // the top edge.
                        return parent.Height*0.02;
                    })}
                }
            };

            // This runs on every appearance, including each return from the forgot-password page,
            // not only the first.
            Appearing += (object sender, EventArgs e) => {
                // Clears the static HomePage.Loaded flag each time this screen is shown.
                HomePage.Loaded=false;
                // The null check covers the case where GetNavigationParentPage finds no navigation
                // parent; the bar text colour is then left unchanged.
                var navPage = this.GetNavigationParentPage();
                if(navPage!=null){                    
                    navPage.BarTextColor = Color.White;
                }
            };

			Disappearing += (object sender, EventArgs e) => {
                // Forces a full garbage collection each time the page leaves the screen.
                GC.Collect();
            };
        }
	}
}
