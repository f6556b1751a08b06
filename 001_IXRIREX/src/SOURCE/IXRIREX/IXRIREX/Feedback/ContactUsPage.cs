/*
 * Contact page built entirely in code: a green header with a close button and title sits above a
 * scrolling column of headings, a divider, and phone and email rows. In each row, the icon button
 * and the text button open the same telephone or mail URI through Device.OpenUri. The close button
 * gets its action by binding to CloseCommand on the page's binding context, such as the one
 * ContactUsViewModel returns. The page also supplies a short slide-from-right animation through
 * IAnimationPage and forces a garbage collection when it disappears.
 */
using System;

using Xamarin.Forms;

using XLabs;
using XLabs.Forms;
using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
    public class ContactUsPage: BaseView, IAnimationPage
    {
        public ContactUsPage()
        {
            BackgroundColor = IxrirexConstants.appBackgroundColor;
            // The built-in navigation bar is hidden because the page draws its own green header,
            // with its own close button, inside contentLayout.
            NavigationPage.SetHasNavigationBar(this, false);

            // Navigation Bar

            IxrirexIconButton closeButton = new IxrirexIconButton
            {
                Icon = "\uf129",
                ShowIconSeparator = true,
                IconFontName = IxrirexConstants.FONT_IONICONS,
                IconColor = Color.White,
                IconSize = 30,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent
            };
            // The binding is by name only, so if the binding context has no CloseCommand property
            // the button does nothing when tapped.
            closeButton.SetBinding(IxrirexIconButton.CommandProperty, "CloseCommand");

            // The header is an empty spacer strip above a bar holding the close button, the title
            // and a 30-wide transparent BoxView. That BoxView matches the close icon's size of 30,
            // so CenterAndExpand keeps the title centered between equal side widths.
            StackLayout contentLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
                Children =
                {
                    new StackLayout
                    {
                        // This strip has no children; it only pushes the bar down by ToPixels(38).
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = IxrirexConstants.ToPixels(38)
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        BackgroundColor = Color.Transparent,
                        HeightRequest = IxrirexConstants.TOP_BAR_HEIGHT,
                        Spacing = 15,
                        Padding = new Thickness(10, 0, 10, 0),
                        Children =
                        {
                            closeButton,
                            new ExtendedLabel
                            {
                                FontFamily = IxrirexConstants.IXRIREX_FONT,
                                Text = "CONTACT US",
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Color.White,
                                FontSize = 20,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                VerticalOptions = LayoutOptions.CenterAndExpand
                            },
                            new BoxView {
                                Color = Color.Transparent,
                                BackgroundColor = Color.Transparent,
                                WidthRequest = 30
                            }
                        }
                    }
                }
            };

            // The address is shown as a borderless, transparent button so the text itself is
            // tappable; it opens the same mail URI as emailButton below.
            ExtendedButton emailLabel = new ExtendedButton{
                FontFamily = IxrirexConstants.IXRIREX_FONT,
                Text = "support@feedback.example",
                FontSize = 16,
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent
            };
            // The mailto URI fills in a blind-copy recipient and the subject "App Feedback", so
            // the mail app opens a prefilled draft.
            emailLabel.Clicked += (sender, e) => {
                Device.OpenUri (new Uri("mailto:support@feedback.example?bcc=noreply@feedback.example&subject=App Feedback"));
            };
            // Large grey icon above the email text; its Icon string is a glyph code in the font
            // named by FONT_IONICONS.
            IxrirexIconButton emailButton = new IxrirexIconButton
            {
                Icon = "\uf422",
                IconFontName = IxrirexConstants.FONT_IONICONS,
                IconColor = IxrirexConstants.IXRIREX_MID_GREY,
                IconSize = 60,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // This is the same handler as emailLabel's, so the two must be edited together if the
            // mail URI changes.
            emailButton.Clicked += (sender, e) => {
                Device.OpenUri (new Uri("mailto:support@feedback.example?bcc=noreply@feedback.example&subject=App Feedback"));
            };

            // Phone number shown as tappable text, styled like emailLabel.
            ExtendedButton phoneLabel = new ExtendedButton{
                FontFamily = IxrirexConstants.IXRIREX_FONT,
                Text = "(555) 010-0199",
                FontSize = 16,
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent
            };
            // The URI carries the number as bare digits, without the parentheses and dash of the
            // displayed text.
            phoneLabel.Clicked += (sender, e) => {
                Device.OpenUri (new Uri("telprompt://5550100199"));
            };
            IxrirexIconButton phoneButton = new IxrirexIconButton
            {
                Icon = "\uf4b8",
                IconFontName = IxrirexConstants.FONT_IONICONS,
                IconColor = IxrirexConstants.IXRIREX_MID_GREY,
                IconSize = 60,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // Mirrors phoneLabel's handler; both must change together.
            phoneButton.Clicked += (sender, e) => {
                Device.OpenUri (new Uri("telprompt://5550100199"));
            };

            // The braces after this statement are a plain block, not an object initializer; the
            // statements inside run in order, adding the header first and the body second.
            StackLayout content = new StackLayout ();
            {
                content.HorizontalOptions = LayoutOptions.FillAndExpand;
                content.VerticalOptions = LayoutOptions.FillAndExpand;
                content.Children.Add (contentLayout);

                // Body column: two centered headings, then a short grey 75 by 4 bar inside a
                // borderless, shadowless Frame as a divider. Below it come the icon, caption and
                // tappable text for the phone, then the same three for email.
                StackLayout c = new StackLayout
                {
                    Padding = new Thickness(10),
                    Spacing = 10,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new ExtendedLabel
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                            Text = "Our doors are always open",
                            FontSize = 20,
                            FontAttributes = FontAttributes.Bold
                        },
                        new ExtendedLabel
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                            Text = "Share your comments and feedback",
                            FontSize = 18
                        },
                        new Frame {
                            HorizontalOptions = LayoutOptions.Center,
                            OutlineColor = Color.Transparent,
                            HasShadow = false,
                            Content = new BoxView
                            {
                                WidthRequest = 75,
                                HeightRequest = 4,
                                Color = IxrirexConstants.IXRIREX_MID_GREY
                            }
                        },
                        phoneButton,
                        new ExtendedLabel {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                            Text = "Call us at",
                            FontSize = 18,
                        },
                        phoneLabel,
                        emailButton,
                        new ExtendedLabel {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = IxrirexConstants.IXRIREX_MID_GREY,
                            Text = "Email us at",
                            FontSize = 18,
                        },
                        emailLabel
                    }
                };

                content.Children.Add (c);
            }
                
            // Wrapping the column in a ScrollView lets it scroll when it is taller than the screen
            // instead of being clipped.
            Content = new ScrollView{
                Content = content
            };
            
            Appearing += (sender, e) =>
            {
			};
			Disappearing += (sender, e) => {
				// Forces a full garbage collection each time the page leaves the screen.
				GC.Collect();
			};
        }

        #region IAnimationPage

        /// <summary>
        /// The property initializer runs once per page instance, so every read returns the same
        /// short slide-from-right animation.
        /// </summary>
        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromRight
        };

        /// <summary>
        /// Both animation callbacks are empty; the interface requires them, but the page takes no
        /// action when an animation starts or ends.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation) { }
        public void OnAnimationFinished(bool isPopAnimation) { }

        #endregion
    }
}
