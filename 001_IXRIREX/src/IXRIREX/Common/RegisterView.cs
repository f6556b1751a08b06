/*
 * Builds a sign-up page entirely in code and registers a new local account against the REST client
 * resolved from DependencyService. The email and password entries bind to CurrentUser on a
 * RegisterViewModel binding context, and a second password entry only gates the Sign Up button
 * through matching checks. On tap, the handler checks the user limit, registers, clears the cached
 * "welcome" flag, logs in with the same credentials and pops the page. The page expects to sit
 * inside a CarouselPage: it switches to child 1 for sign-in and back to child 0 when the user
 * limit is reached. Social sign-up frames and footer links bind to or push separate view-model
 * commands and terms or privacy pages.
 */
using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using TwinTechs.Extensions;
using XLabs.Forms.Mvvm;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using FFImageLoading.Transformations;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using FFImageLoading.Svg.Forms;
using Acr.UserDialogs;
using Akavache;
using System.Reactive.Linq;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Distribute;

namespace IXRIREX
{
    /// <summary>
    /// Sign-up page whose whole visual tree is built in the constructor. All behaviour comes from
    /// event handlers and bindings attached there, apart from the disappearing override and a tap
    /// handler that returns the parent to its first child.
    /// </summary>
    public class RegisterView : BaseView
    {
        /// <summary>
        /// Resolved once when the page is constructed, so an IIxrirexRestClient implementation must
        /// already be registered with DependencyService before any RegisterView is created. Both
        /// the Sign Up handler and the carousel page-change check use this instance.
        /// </summary>
        readonly IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        /// <summary>
        /// Two-way source for CurrentUser.Username through the binding set in the constructor. The
        /// text is also shaped by an EmailValidationBehavior.
        /// </summary>
        private CustomEntry EmailEntry { get; set; }


        /// <summary>
        /// Bound to CurrentUser.Password, so whatever is typed here is the password sent to
        /// Register and Login.
        /// </summary>
        private CustomEntry PasswordEntry { get; set; }
        /// <summary>
        /// Confirmation field with no binding. It only feeds the equality checks that colour both
        /// password rows and enable or disable SignUpBtn.
        /// </summary>
        public CustomEntry PasswordEntry2 { get; set; }

        /// <summary>
        /// Starts disabled. The three TextChanged handlers are what turn it on, when the password
        /// fields match.
        /// </summary>
        private Button SignUpBtn { get; set; }

        /// <summary>
        /// Set the first time the page appears so the CurrentPageChanged handler is attached to the
        /// parent carousel only once. Without it, each Appearing would add another handler, and
        /// every later page change would run the user-limit check and alert several times.
        /// </summary>
        private bool pageChangeSubscribed;

        /// <summary>
        /// The OldIndicator argument is not read. A new indicator is created below and layered over
        /// the content.
        /// </summary>
        public RegisterView(ActivityIndicator OldIndicator)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // Overlay spinner, scaled three times, that is placed on top of the scroll view at the
            // end of the constructor. The Sign Up handler starts and stops it directly.
            var Indicator = new ActivityIndicator
            {
                Scale = 3,
                Color = IxrirexConstants.IXRIREX_GREEN,
            };

            // Ties the spinner to an IsBusy property on the binding context, so the view model can
            // also show it.
            Indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            // Device.OnPlatform picks the first value on iOS and the others elsewhere. That gives
            // a 30-unit top inset on iOS and 20 on Android and Windows Phone.
            Padding = new Thickness(0, Device.OnPlatform(30, 20, 20), 0, 0);
            BackgroundColor = IxrirexConstants.appBackgroundColor;

            // Each of the three one-unit green rules is placed under one entry, email, password
            // and verify, inside that entry's vertical stack.
            var lineBox = new BoxView
            {
                HeightRequest = 1,

                BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var lineBox2 = new BoxView
            {
                HeightRequest = 1,

                BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var lineBox3 = new BoxView
            {
                HeightRequest = 1,

                BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // Borderless white entry. Its visible separator comes from lineBox, which sits below
            // it in the same stack.
            EmailEntry = new CustomEntry
            {
                HasBorder = false,
                BackgroundColor = Color.White,
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                Placeholder = "enter email address",
                FontSize = 18.0,
                FontFamily = IxrirexConstants.HELVETICA_NEUI,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 40,

            };

            EmailEntry.Behaviors.Add(new EmailValidationBehavior());

            // Writes into the view model's CurrentUser, which the Sign Up handler later passes
            // unchanged to RestClient.Register and uses for Login.
            EmailEntry.SetBinding(Entry.TextProperty, "CurrentUser.Username");

            PasswordEntry = new CustomEntry
            {
                HasBorder = false,
                IsPassword = true,
                Placeholder = "password",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                BackgroundColor = Color.White,
                FontSize = 18.0,
                FontFamily = IxrirexConstants.HELVETICA_NEUI,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 45
            };

            // Typing here updates CurrentUser.Password. PasswordEntry2 has no binding, so the view
            // model never sees the confirmation text.
            PasswordEntry.SetBinding(Entry.TextProperty, "CurrentUser.Password");

            PasswordEntry2 = new CustomEntry
            {
                HasBorder = false,
                BackgroundColor = Color.White,
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                IsPassword = true,
                Placeholder = "verify password",
                FontSize = 18.0,
                FontFamily = IxrirexConstants.HELVETICA_NEUI,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 45
            };

            // Re-runs the password match check whenever the email text changes, so the button
            // state follows all three fields. The lambda captures this, so SignUpBtn is read when
            // the event fires, not when the handler is attached.
            EmailEntry.TextChanged += (sender, e) =>
            {
                // This check requires both passwords to be non-blank as well as equal. For
                // example, "abc" and "abc" turn both rows white and enable the button. An empty or
                // whitespace-only field, or "abc" against "abd", turns both rows red and disables
                // it.
                if (!string.IsNullOrWhiteSpace(PasswordEntry.Text) && !string.IsNullOrWhiteSpace(PasswordEntry2.Text) && string.Equals(PasswordEntry.Text, PasswordEntry2.Text))
                {
                    // ParentView is the container that holds the entry, so the whole row is
                    // recoloured, not only the text box.
                    PasswordEntry.ParentView.BackgroundColor = Color.White;
                    PasswordEntry2.ParentView.BackgroundColor = Color.White;
                    SignUpBtn.IsEnabled = true;
                }
                else
                {
                    PasswordEntry.ParentView.BackgroundColor = IxrirexConstants.IXRIREX_RED;
                    PasswordEntry2.ParentView.BackgroundColor = IxrirexConstants.IXRIREX_RED;
                    SignUpBtn.IsEnabled = false;
                }
            };

            // Runs on every keystroke in the first password field and compares it with the
            // confirmation field as it stands.
            PasswordEntry.TextChanged += (sender, e) =>
            {
                // string.Equals is ordinal and case-sensitive: "Secret" and "secret" differ and
                // show red. It also treats two nulls, or two empty strings, as equal, so this
                // handler does not apply the non-blank test that the email handler uses.
                if (string.Equals(PasswordEntry.Text, PasswordEntry2.Text))
                {
                    PasswordEntry.ParentView.BackgroundColor = Color.White;
                    PasswordEntry2.ParentView.BackgroundColor = Color.White;
                    SignUpBtn.IsEnabled = true;
                }
                else
                {
                    PasswordEntry.ParentView.BackgroundColor = IxrirexConstants.IXRIREX_RED;
                    PasswordEntry2.ParentView.BackgroundColor = IxrirexConstants.IXRIREX_RED;
                    SignUpBtn.IsEnabled = false;
                }
            };

            // Mirrors the PasswordEntry handler, so the match state updates whichever of the two
            // fields is edited last.
            PasswordEntry2.TextChanged += (sender, e) =>
            {
                if (string.Equals(PasswordEntry.Text, PasswordEntry2.Text))
                {
                    PasswordEntry.ParentView.BackgroundColor = Color.White;
                    PasswordEntry2.ParentView.BackgroundColor = Color.White;
                    SignUpBtn.IsEnabled = true;
                }
                else
                {
                    PasswordEntry.ParentView.BackgroundColor = IxrirexConstants.IXRIREX_RED;
                    PasswordEntry2.ParentView.BackgroundColor = IxrirexConstants.IXRIREX_RED;
                    SignUpBtn.IsEnabled = false;
                }
            };

            // Created with IsEnabled false, so nothing can be submitted until one of the
            // TextChanged handlers finds matching passwords.
            SignUpBtn = new IxrirexIconButton
            {
                Text = "Sign Up",
                TextColor = Color.White,
                BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
                BorderRadius = 0,
                IsEnabled = false,
                InputTransparent = false,
                HeightRequest = 60,
                FontSize = 15,
                FontFamily = IxrirexConstants.HELVETICA_NEUI
            };

            // Sign-up flow: check the server-side user limit, register CurrentUser, then log in
            // with the same credentials. Every call is awaited in sequence, so a failure at any
            // step stops the later ones.
            SignUpBtn.Clicked += async (sender, e) =>
            {
                var indicator = Indicator;
                indicator.IsRunning = true;
                // The as cast yields null when the binding context is not a RegisterViewModel, and
                // the later vm.CurrentUser access would then throw. The page therefore requires
                // that view model as its BindingContext.
                var vm = BindingContext as RegisterViewModel;
                // Asked again on every tap, even though the carousel page-change handler also
                // checks it, because the limit can change while the page is open.
                var LimitReached = await RestClient.UserLimitReached();

                if (!LimitReached)
                {
                    // The returned object signals the outcome: a non-null Id means the account was
                    // created, otherwise Errors may hold a server message.
                    var newUser = await RestClient.Register(vm.CurrentUser);

                    if (newUser.Id != null)
                    {                       

                        // Removes the cached "welcome" flag from the user-account BlobCache, so
                        // whatever reads that key next finds no stored value for the new account.
                        await BlobCache.UserAccount.InvalidateObject<bool>("welcome");

                        // Logs in with the credentials still held in the view model, the same
                        // values just registered. Popping the page happens only when this returns
                        // true.
                        var sucess = await RestClient.Login(LoginType.Local, vm.CurrentUser.Username, vm.CurrentUser.Password);
                        if (sucess)
                            await Navigation.PopAsync();
                        else
                            await DisplayAlert("Login", "Invalid username / password", "OK");
                    }
                    else
                    {
                        // Shows the server's error text when one came back. Otherwise it falls
                        // back to a generic retry message.
                        if (!string.IsNullOrWhiteSpace(newUser.Errors))
                            await DisplayAlert("Sing-Up Error", newUser.Errors, "OK");
                        else
                            await DisplayAlert("Sing-Up Error", "There was a problem signing you up, please try again later", "OK");
                    }
                    // Stops the spinner only on the registration branch, after the success or
                    // error alert has been awaited.
                    indicator.IsRunning = false;
                    newUser = null;
                }
                else if (LimitReached)
                {
                    // The third DisplayAlert argument is the dismiss button's caption. After it is
                    // tapped, the carousel is moved back to its first child.
                    await DisplayAlert("Max Users", "User Limit Reached!", "Please Try Later");
                    // Parent is cast to CarouselPage and throws if the page is hosted anywhere
                    // else. Children[0] is the page this code treats as the fallback when sign-up
                    // is closed.
                    var page = (CarouselPage)Parent;
                    page.CurrentPage = page.Children[0];
                }
            };
            // Web view whose HTML comes from an embedded resource. Named JavaScript callbacks
            // registered on it open the terms or privacy pages.
            var eulaHybridWebView = new HybridWebView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                HeightRequest = 50,


            };

            var source = new HtmlWebViewSource
            {

            };


            // On platforms other than iOS, the base URL comes from the platform's IBaseUrl
            // service, so relative references inside the footer HTML resolve against local
            // content.
            if (Device.RuntimePlatform != Device.iOS)
            {
                source.BaseUrl = DependencyService.Get<IBaseUrl>().Get();
            }

            // Writes every manifest resource name to debug output, which shows the exact name the
            // GetManifestResourceStream call below must match.
            var assembly = GetType().GetTypeInfo().Assembly;
            foreach (var res in assembly.GetManifestResourceNames())
                System.Diagnostics.Debug.WriteLine(res);

            // Embedded resource names use the default namespace plus the folder path, here the
            // html folder's Footer.html. If the name does not match, GetManifestResourceStream
            // returns null and the StreamReader constructor throws.
            using (var reader = new System.IO.StreamReader((assembly.GetManifestResourceStream("IXRIREX.html.Footer.html"))))
            {
                string jsb = reader.ReadToEnd();
                source.Html = jsb;
            }

            // The HTML string and the optional base URL travel together in one HtmlWebViewSource.
            eulaHybridWebView.Source = source;

            // Handles the "terms" callback from the page's script. The modal push is posted
            // through BeginInvokeOnMainThread, so navigation happens on the UI thread whichever
            // thread raises the callback.
            eulaHybridWebView.RegisterCallback("terms", t =>
              {
                  Device.BeginInvokeOnMainThread(() =>
                  {
                      Navigation.PushModalAsync(new TermsPage());
                  });
              });

            // Same pattern as the terms callback, but it pushes the privacy page.
            eulaHybridWebView.RegisterCallback("privacy", t =>
              {
                  Device.BeginInvokeOnMainThread(() =>
                  {
                      Navigation.PushModalAsync(new PrivacyPage());
                  });
              });




            // Label styled as a link. A separate one-unit black BoxView in its stack in eulaLayout
            // draws the underline.
            var termsBtn = new LabelButton
            {
                FontSize = 13,
                FontFamily = IxrirexConstants.HELVETICA_NEUI,
                FontAttributes = FontAttributes.Bold,
                Text = "Terms of Service",
                TextColor = Color.Black,
                Opacity = .5,

            };

            // Builds the terms page through ViewFactory from its view-model type, so the page
            // comes with its view model. The web view callback instead creates TermsPage directly.
            termsBtn.Clicked += (sender, e) =>
            {
                var termsPage = ViewFactory.CreatePage<TermsPageViewModel, Page>();
                Navigation.PushModalAsync(termsPage as Page);
            };


            // Privacy counterpart of termsBtn, underlined the same way inside eulaLayout.
            var privacyBtn = new LabelButton
            {
                FontSize = 13,
                FontFamily = IxrirexConstants.HELVETICA_NEUI,
                FontAttributes = FontAttributes.Bold,
                Text = "Privacy Policy",
                TextColor = Color.Black,
                Opacity = .5,

            };

            // Resolves the privacy page from PrivacyPageViewModel through ViewFactory and shows it
            // modally without awaiting the push.
            privacyBtn.Clicked += (sender, e) =>
            {
                var privacyPage = ViewFactory.CreatePage<PrivacyPageViewModel, Page>();
                Navigation.PushModalAsync(privacyPage as Page);
            };
            // Consent footer: one line of text above a horizontal row of two underlined link
            // buttons joined by "and". Each link and its underline share a stack with 0.5 spacing.
            var eulaLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Spacing = 0,
                Padding = 0,
                Children = {
                                 new Label {FontSize = 13,FontFamily = IxrirexConstants.HELVETICA_NEUI, Text="By continuing you agree to Quorvanta’s", TextColor=Color.Black,Opacity = .5},
                                 new StackLayout{VerticalOptions = LayoutOptions.CenterAndExpand,
                                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                                BackgroundColor = Color.Transparent,
                                                Spacing = 3,
                                                Padding = 0,
                                                Orientation = StackOrientation.Horizontal,
                                                Children = {
                                                    new StackLayout {Padding = 0,Spacing = .5,
                                                        Children={
                                                            termsBtn,
                                                            new BoxView {HorizontalOptions = LayoutOptions.FillAndExpand,BackgroundColor = Color.Black,HeightRequest = 1,Opacity=0.5}
                                                        }
                                                    },
                                                    new Label {FontSize = 13,FontFamily = IxrirexConstants.HELVETICA_NEUI, Text="and",TextColor=Color.Black,Opacity = .5},
                                                    new StackLayout {Padding = 0,Spacing = .5,
                                                        Children={
                                                            privacyBtn,
                                                            new BoxView {HorizontalOptions = LayoutOptions.FillAndExpand,BackgroundColor = Color.Black,HeightRequest = 1,Opacity=0.5}
                                                        }
                                                    },
                                                }
                                    }
                             }

            };

            // Tappable frame whose tap recognizer is exposed as tap. Binding its Command sends the
            // tap to a view-model command instead of a handler in this page.
            var facebookSignUp = new CustomFrame
            {
                Content = new StackLayout
                {
                    BackgroundColor = IxrirexConstants.FACEBOOK_COLOR,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Padding = new Thickness(15, 0, 45, 0),
                    HeightRequest = 40,
                    Children =
                                   {
                                       new SvgCachedImage
                                       {
                                           BackgroundColor =Color.Transparent,
                                           Source="facebook_icon.svg",
                                           HorizontalOptions = LayoutOptions.Center,
                                          VerticalOptions =LayoutOptions.Center,
                                           HeightRequest = 18,
                                           WidthRequest = 30
                                       },
                                       new Label
                                       {
                                           BackgroundColor = IxrirexConstants.FACEBOOK_COLOR,
                                           Text = "Sign up with Facebook",
                                           TextColor = Color.White,
                                           FontSize=15,FontAttributes = FontAttributes.Bold,
                                           HorizontalTextAlignment = TextAlignment.Center,
                                           VerticalTextAlignment = TextAlignment.Center,
                                           HorizontalOptions = LayoutOptions.CenterAndExpand,
                                           VerticalOptions = LayoutOptions.CenterAndExpand,
                                           FontFamily = IxrirexConstants.HELVETICA_NEUI
                                       }
                                   }
                },
                Radius = 4,
                HasShadow = true,
                HasBorder = true,
                BorderColor = IxrirexConstants.FACEBOOK_COLOR,
                BackgroundColor = IxrirexConstants.FACEBOOK_COLOR,
                BorderWidth = 1.0,
                Padding = new Thickness(0)
            };
            // The binding resolves against the page's BindingContext, so the view model must
            // expose FacebookLoginCommand. If it does not, the tap does nothing.
            facebookSignUp.tap.SetBinding(TapGestureRecognizer.CommandProperty, "FacebookLoginCommand");

            // Same layout as the first social frame, but with a thicker two-unit border in a
            // separate border colour and no shadow.
            var googleSignUp = new CustomFrame
            {
                Content = new StackLayout
                {
                    BackgroundColor = IxrirexConstants.GOOGLE_COLOR,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Padding = new Thickness(15, 0, 45, 0),
                    HeightRequest = 40,
                    Children =
                                   {
                                       new SvgCachedImage
                                       {
                                           BackgroundColor =Color.Transparent,
                                           Source="google.svg",
                                           HorizontalOptions = LayoutOptions.Center,
                                          VerticalOptions =LayoutOptions.Center,
                                           HeightRequest = 25,
                                           WidthRequest = 30
                                       },
                                       new Label
                                       {
                                           BackgroundColor = IxrirexConstants.GOOGLE_COLOR,
                                           Text = "Sign up with Google",
                                           TextColor = IxrirexConstants.GOOGLE_TEXT_COLOR,
                                           FontSize=15,
                                           FontAttributes = FontAttributes.Bold,
                                           HorizontalTextAlignment = TextAlignment.Center,
                                           VerticalTextAlignment = TextAlignment.Center,
                                           HorizontalOptions = LayoutOptions.CenterAndExpand,
                                           VerticalOptions = LayoutOptions.CenterAndExpand,
                                           FontFamily = IxrirexConstants.HELVETICA_NEUI
                                       }
                                   }
                },
                Radius = 4,
                HasShadow = false,
                HasBorder = true,
                BorderColor = IxrirexConstants.GOOGLE_BORDER_COLOR,
                BackgroundColor = IxrirexConstants.GOOGLE_COLOR,
                BorderWidth = 2,
                Padding = new Thickness(0)
            };
            // Bound by name, like the other social frames, so GoogleLoginCommand must exist on the
            // view model.
            googleSignUp.tap.SetBinding(TapGestureRecognizer.CommandProperty, "GoogleLoginCommand");

            // Third social frame, listed second in the visual stack between the other two.
            var twitterSignUp = new CustomFrame
            {
                Content = new StackLayout
                {
                    BackgroundColor = IxrirexConstants.TWITTER_COLOR,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Padding = new Thickness(15, 0, 45, 0),
                    HeightRequest = 40,
                    Children =
                                   {
                                       new SvgCachedImage
                                       {
                                           BackgroundColor =Color.Transparent,
                                           Source="twitter.svg",
                                           HorizontalOptions = LayoutOptions.Center,
                                          VerticalOptions =LayoutOptions.Center,
                                           HeightRequest = 30,
                                           WidthRequest = 30
                                       },
                                       new Label
                                       {
                                           BackgroundColor = IxrirexConstants.TWITTER_COLOR,
                                           Text = "Sign up with Twitter",
                                           TextColor = Color.White,
                                           FontSize=15,
                                           FontAttributes = FontAttributes.Bold,
                                           HorizontalTextAlignment = TextAlignment.Center,
                                           VerticalTextAlignment = TextAlignment.Center,
                                           HorizontalOptions = LayoutOptions.CenterAndExpand,
                                           VerticalOptions = LayoutOptions.CenterAndExpand,
                                           FontFamily = IxrirexConstants.HELVETICA_NEUI
                                       }
                                   }
                },
                Radius = 4,
                HasShadow = true,
                HasBorder = true,
                BorderColor = IxrirexConstants.TWITTER_COLOR,
                BackgroundColor = IxrirexConstants.TWITTER_COLOR,
                BorderWidth = 1,
                Padding = new Thickness(0)
            };
            // Tap goes to the view model's TwitterLoginCommand through the inherited binding
            // context.
            twitterSignUp.tap.SetBinding(TapGestureRecognizer.CommandProperty, "TwitterLoginCommand");


            // Link-style label that moves the parent carousel to the sign-in page.
            var SignInTab = new LabelButton
            {
                Text = "SIGN IN",
                FontSize = 13,
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                VerticalOptions = LayoutOptions.CenterAndExpand,
              FontFamily = IxrirexConstants.HELVETICA_NEUI_MEDIUM
            };

            SignInTab.Clicked += (sender, e) =>
            {
                // Children[1] is the carousel page this code uses for sign-in, and Children[0] is
                // the one it falls back to when the user limit is hit. Reordering the carousel's
                // children breaks both.
                var page = (CarouselPage)Parent;
                page.CurrentPage = page.Children[1];
            };

            //LOGIN/CREATE ACCOUNT
            var contentScrollView = new ScrollView
            {
                Padding = new Thickness(0),
                Orientation = ScrollOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 20,
                    Padding = new Thickness(16, 20, 16, 10),
                    Children =
                    {
                        new Label {HorizontalOptions = LayoutOptions.CenterAndExpand, Text="Sign Up for free!", TextColor=IxrirexConstants.IXRIREX_BLACK, FontSize = 24.0,FontFamily = IxrirexConstants.HELVETICA_NEUI},
                        new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Padding = new Thickness(0,0,0,0),
                            Spacing = 5,
                            Children =
                            {
                                facebookSignUp,
                                twitterSignUp,
                                googleSignUp
                            }
                        },
                        new StackLayout
                        {
                             Orientation=StackOrientation.Horizontal,
                             HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                             Spacing = 5,
                            Padding = 0,
                            Children =
                            {
                                new Label {Text="Or sign up with e-mail",TextColor=IxrirexConstants.IXRIREX_BLACK,FontSize=20,Opacity = .5, VerticalOptions = LayoutOptions.CenterAndExpand,FontFamily = IxrirexConstants.HELVETICA_NEUI}
                            }
                        },
                         new StackLayout
                        {
                            Padding = 0,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            BackgroundColor = Color.White,
                            Spacing=10,
                            Children=
                            {
                                new StackLayout
                                    {
                                        // Each input row is a horizontal stack: a fixed 30-wide
                                        // icon, then an expanding vertical stack holding the entry
                                        // and its green rule.
                                        Padding = new Thickness(0,2.5,0,2.5),
                                        Orientation = StackOrientation.Horizontal,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                        BackgroundColor = Color.White,
                                        Spacing=10,
                                        Children=
                                        {

                                            new SvgCachedImage
                                            {
                                                HorizontalOptions=LayoutOptions.Center,

                                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                                Source="user_outline.svg",
                                                HeightRequest = 35,
                                                WidthRequest = 30,
                                                BackgroundColor = Color.Transparent
                                            },

                                            new StackLayout
                                            {
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                                Padding = 0,
                                                BackgroundColor = Color.White,
                                                Spacing=0,
                                                Children = {
                                                    EmailEntry,
                                                    lineBox
                                                }
                                            }
                                        }
                                    },

                                new StackLayout
                                    {
                                        Padding = new Thickness(0,2.5,0,2.5),
                                        Orientation = StackOrientation.Horizontal,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                        BackgroundColor = Color.White,
                                        Spacing=10,
                                        Children=
                                        {

                                            new SvgCachedImage
                                            {
                                                // The password row uses the same lock icon as the
                                                // verify row, so the two rows differ only in their
                                                // entry and rule.
                                                HorizontalOptions=LayoutOptions.Center,
                                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                                Source="lock_icon.svg",
                                                HeightRequest = 35,
                                                WidthRequest = 30,
                                                BackgroundColor = Color.Transparent
                                            },

                                            new StackLayout
                                            {
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                                Padding = 0,
                                                BackgroundColor = Color.White,
                                                Spacing=0,
                                                Children = {
                                                    PasswordEntry,
                                                    lineBox2
                                                }
                                            }
                                        }
                                    },

                                new StackLayout
                                    {
                                        Padding = new Thickness(0,2.5,0,2.5),
                                        Orientation = StackOrientation.Horizontal,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                        BackgroundColor = Color.White,
                                        Spacing=10,
                                        Children=
                                        {

                                            new SvgCachedImage
                                            {
                                                HorizontalOptions=LayoutOptions.Center,
                                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                                Source="lock_icon.svg",
                                                HeightRequest = 35,
                                                WidthRequest = 30,
                                                BackgroundColor = Color.Transparent
                                            },

                                            new StackLayout
                                            {
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                                Padding = 0,
                                                BackgroundColor = Color.White,
                                                Spacing=0,
                                                Children = {
                                        PasswordEntry2,
                                        lineBox3
                                                }
                                            }
                                        }
                                    }
                                }
                        },


                        new StackLayout
                        {
                             Orientation=StackOrientation.Horizontal,
                             HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                             Spacing = 5,
                            Padding = 0,
                            Children =
                            {
                                new Label {Text="Have an Account ?",FontSize=13,TextColor=IxrirexConstants.IXRIREX_BLACK,Opacity = .5, VerticalOptions = LayoutOptions.CenterAndExpand,FontFamily = IxrirexConstants.HELVETICA_NEUI},
                                SignInTab
                            }
                        },
                        new StackLayout
                        {
                            VerticalOptions = LayoutOptions.EndAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Spacing = 15,
                            Children = {
                                new CustomFrame
                            {
                                             // Frame that supplies the rounded green border and
                                             // shadow around SignUpBtn, which itself has a zero
                                             // border radius.
                                             Radius = 4,
                                             HasShadow = true,
                                             HasBorder = true,
                                             BorderColor = IxrirexConstants.IXRIREX_GREEN,
                                             BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
                                    VerticalOptions = LayoutOptions.CenterAndExpand,
                                             BorderWidth = 1.0,
                                             Padding = new Thickness(0),
                                             Content=SignUpBtn
            },
                                eulaLayout
                            }
                        }

                    }
                }
            };

            // RelativeLayout lets the spinner sit on top of the scrolling form instead of taking
            // space in the stack.
            var content = new RelativeLayout();
            // Constant zero origin plus the parent's full width and height makes the scroll view
            // fill the layout.
            content.Children.Add(contentScrollView, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => parent.Width), Constraint.RelativeToParent(parent => parent.Height));

            // Only x and y constraints are given, so the spinner keeps its own size and its
            // top-left corner is placed. On a 400 by 800 layout it sits at x 200, y 16.
            content.Children.Add(Indicator,
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width / 2;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height * .02;
                }));

            this.Content = content;

            // Appearing can fire many times. Each time it notifies the view model and sets the
            // navigation bar text colour, while the carousel subscription below is attached only
            // once.
            this.Appearing += (object sender, EventArgs e) =>
            {
                var vm = BindingContext as RegisterViewModel;
                // Throws a NullReferenceException if the BindingContext is not a RegisterViewModel
                // when the page first appears.
                vm.OnViewAppearing();

                // The navigation bar is hidden for this page by the SetHasNavigationBar call
                // above, but the parent navigation page's bar text is still turned white when one
                // exists.
                var navPage = this.GetNavigationParentPage();
                if (navPage != null)
                    navPage.BarTextColor = Color.White;

                // The cast happens before the guard, so a parent that is not a CarouselPage throws
                // on every appearance, not just the first.
                var page = (CarouselPage)Parent;
                if (pageChangeSubscribed)
                    return;
                pageChangeSubscribed = true;
                // The handler captures page and this, so it keeps referring to the carousel seen
                // at first appearance. It checks the user limit every time this page becomes the
                // current one.
                page.CurrentPageChanged += async (object sender2, EventArgs e2) =>
                {
                    // Carousel page changes to any other child are ignored. Only swiping or
                    // switching to this page triggers the limit check.
                    if (page.CurrentPage == this)
                    {
                        var LimitReached = await RestClient.UserLimitReached();

                        if (LimitReached)
                        {
                            await DisplayAlert("Max Users", "User Limit Reached!", "Please Try Later");
                            // Moving to child 0 raises CurrentPageChanged again, but the check
                            // above skips it because this page is no longer current.
                            page.CurrentPage = page.Children[0];
                        }
                    }
                };
            };
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces a full garbage collection each time the page is hidden, including when the
            // carousel moves to another child.
            GC.Collect();
        }

        /// <summary>
        /// Returns the parent to its first child. It expects the parent to be a LoginPage, and any
        /// exception, including a failed cast, is caught and ignored.
        /// </summary>
        void BackBtnTGR_Tapped(object sender, EventArgs e)
        {
            try
            {
                ((LoginPage)Parent).CurrentPage = ((LoginPage)Parent).Children.First();
            }
            catch (Exception)
            {
            }
        }
    }
}
