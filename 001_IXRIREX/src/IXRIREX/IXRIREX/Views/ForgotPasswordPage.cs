/*
 * Builds the forgot-password screen entirely in code. The screen stacks an image, headings, an
 * email entry, a send button, an OR divider, Facebook and Google sign-in rows and a back link
 * inside a scroll view. The page holds no logic of its own. The email text, the Triggers
 * collection, the send button's enabled state and every tap are wired by binding paths to the
 * page's BindingContext, so whatever object is set there decides when sending is allowed and what
 * each action does. The only override runs the base disappearing handling and then requests a
 * garbage collection.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
    /// <summary>
    /// Derives from BaseView, so anything shared with other screens comes from there. Everything
    /// specific to this page is built once in the constructor.
    /// </summary>
    public class ForgotPasswordPage : BaseView
    {
        /// <summary>
        /// Creates and nests all controls in one pass. The controls are locals, so after
        /// construction they are reachable only through the visual tree and their bindings.
        /// </summary>
        public ForgotPasswordPage()
        {
            BackgroundColor = IxrirexConstants.appBackgroundColor;
            // Hides the navigation bar when the page sits in a NavigationPage, which leaves the
            // back link at the bottom as the page's own route back to login.
            NavigationPage.SetHasNavigationBar(this, false);

            // The circular header picture is fixed at 120 by 120, and AspectFit keeps the whole
            // image visible inside those bounds.
            IxrirexCircleImage uploadImageBox = new IxrirexCircleImage
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = 120,
                HeightRequest = 120,
                HorizontalOptions = LayoutOptions.Center,
                Source = IxrirexConstants.FORGOTPASSWORD
            };

            // Height goes through IxrirexConstants.ToPixels applied to 60 rather than a raw value.
            // The Email label uses the same call, so both rows get the same height.
            Label titleLabel = new Label
            {
                Text = "Forgot Password?",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = IxrirexConstants.ToPixels(60),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20
            };

            // Unlike the title, this label has no HeightRequest, so with WordWrap it can grow to
            // fit the wrapped sentence on narrow screens.
            Label subTitleLabel = new Label
            {
                Text = "Enter your email and we'll send you a link to get back into your account.",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.None,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap
            };

            Label lblEmail = new Label
            {
                Text = "Email",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                HeightRequest = IxrirexConstants.ToPixels(60),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };

            CustomEntry txtEmail = new CustomEntry
            {
                HasBorder = true,
                Placeholder = "Email",
                TextColor = IxrirexConstants.IXRIREX_BLACK
            };
            // Text binds to the Email path, so what the user types is matched to a property of
            // that name on the binding context. If that property is missing, the binding simply
            // does nothing; Xamarin.Forms does not throw.
            txtEmail.SetBinding(CustomEntry.TextProperty, "Email");
            // Triggers also comes from the binding context, so the entry's triggers are supplied
            // there instead of being fixed in this layout.
            txtEmail.SetBinding(CustomEntry.TriggersProperty, "Triggers");

            Button btnForgot = new Button
            {
                Text = "Send Login Link",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
                FontSize = 20,
                BorderWidth = 1,
                IsEnabled = false,
                BorderColor = IxrirexConstants.IXRIREX_BLACK
            };
            // IsEnabled starts false and is then bound TwoWay to IsSendButtontActive. The button
            // stays disabled until that property is true, and any change made to IsEnabled on the
            // button is written back to the property.
            btnForgot.SetBinding(Button.IsEnabledProperty, "IsSendButtontActive", BindingMode.TwoWay);
            // A tap runs SendLinkCommand from the binding context, and the page itself never reads
            // the email text.
            btnForgot.SetBinding(Button.CommandProperty, "SendLinkCommand");

            BoxView bottomLine = new BoxView
            {
                BackgroundColor = IxrirexConstants.IXRIREX_MID_GREY,
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            LabelButton btnBack = new LabelButton
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = "Back To Log In",
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14
            };
            // The tap member of LabelButton takes TapGestureRecognizer.CommandProperty, so binding
            // it to BackCommand makes the label act as the return link.
            btnBack.tap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");

            StackLayout bottom = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Padding = new Thickness(10, 20, 10, 10),
                Children = { btnBack }
            };

            // Pairs the 2-unit grey rule with the back link, and Spacing 0 keeps the rule directly
            // above the link with no gap.
            StackLayout bLine = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Spacing = 0,
                Children = { bottomLine, bottom }
            };

            // This is the top block, laid out in reading order. The 50-unit top margin holds the
            // content off the top edge, since the navigation bar is hidden.
            StackLayout AboveLoginButtons = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(20, 50, 20, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10,
                Children =
                {
                    uploadImageBox,
                    titleLabel,
                    subTitleLabel,
                    lblEmail,
                    txtEmail,
                    btnForgot
                }
            };

            BoxView sepLine = new BoxView
            {
                BackgroundColor = IxrirexConstants.IXRIREX_MID_GREY,
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Label lblOr = new Label
            {
                Text = "OR",
                TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0, 10, 0)
            };
            BoxView sepLine2 = new BoxView
            {
                BackgroundColor = IxrirexConstants.IXRIREX_MID_GREY,
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // The two grey lines both use FillAndExpand, so they split the width left after the
            // centred OR label, giving a line, OR, line divider.
            StackLayout separator = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 20, 0),
                Children = { sepLine, lblOr, sepLine2 }
            };

            Image fbLoginImage = new Image
            {
                Source = IxrirexConstants.FACEBOOKIMG,
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            Label lblfbLoginModel = new Label
            {
                Text = "Continue with Facebook",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = 12
            };

            // The icon and text are grouped in a StackLayoutButton so the whole row responds to
            // one tap.
            StackLayoutButton FBLoginButton = new StackLayoutButton
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Spacing = 20,
                Children =
                {
                    fbLoginImage,
                    lblfbLoginModel,
                }
            };
            // The row's tap is bound to FacebookLoginCommand, so what signing in with Facebook
            // does is decided by the binding context.
            FBLoginButton.tap.SetBinding(TapGestureRecognizer.CommandProperty, "FacebookLoginCommand");

            Image googleLoginImageModel = new Image
            {
                Source = IxrirexConstants.GPlUSREDIMG,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30,
                WidthRequest = 30
            };

            Label lblGoogleLoginIcon = new Label
            {
                Text = " Continue with Google ",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = 12
            };

            StackLayoutButton GoggleLoginButton = new StackLayoutButton
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Spacing = 20,
                Children =
                {
                    googleLoginImageModel,
                    lblGoogleLoginIcon,
                }
            };
            // Same pattern as the Facebook row, bound to GoogleLoginCommand. Only the binding path
            // links the row to its action; the local variable name plays no part.
            GoggleLoginButton.tap.SetBinding(TapGestureRecognizer.CommandProperty, "GoogleLoginCommand");

            StackLayout LoginButtons = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20, 20, 20, 20),
                Spacing = 20,
                Children =
                {
                    FBLoginButton,
                    GoggleLoginButton,
                }
            };

            // Final order from top to bottom is the form, the OR divider, the social buttons, then
            // the rule and back link.
            var mainLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    AboveLoginButtons,
                    separator,
                    LoginButtons,
                    bLine
                }
            };

            // Wrapping the whole column in a ScrollView lets it scroll when it is taller than the
            // screen, as on small devices.
            var mainScrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = mainLayout
            };

            Content = mainScrollView;
        }
        /// <summary>
        /// Runs the base page's disappearing handling first. Then it calls GC.Collect with no
        /// arguments, which asks the runtime to collect all generations each time this page leaves
        /// the screen.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            GC.Collect();
        }
    }
}
