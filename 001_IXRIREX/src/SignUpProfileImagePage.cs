/*
 * Builds the profile-image step of sign-up: a circular 75-unit avatar, a bold heading, a wrapping
 * sub-heading, an upload button and a bottom tap label, all inside a scroll view. The image
 * source, both label texts, the button's text, ClassId and command, and the bottom label's text
 * and command are all bound by property name to the binding context. That object therefore drives
 * the step, and the page only lays it out. The button runs ImageSelectCommand, and the bottom
 * label runs DoneCommand.
 */
using System;
using FFImageLoading.Svg.Forms;
using Plugin.Share;
using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;

namespace IXRIREX
{
    public class SignUpProfileImagePage : BaseView, IAnimationPage
    {
        ExtendedButton UploadImageButton { get; set; }
        FFImageLoading.Forms.CachedImage ProfileImage { get; set; }
        public Xamarin.Forms.Label MainLabel { get; set; }
        public Xamarin.Forms.Label SubLabel { get; set; }
        public LabelButton DoneLabel { get; set; }
        public IPageAnimation PageAnimation
        {
            get
            {
                return new SlidePageAnimation
                {
                    Duration = AnimationDuration.Short,
                    Subtype = AnimationSubtype.FromRight
                };
            }
        }
        IIxrirexRestClient RestClient = Xamarin.Forms.DependencyService.Get<IIxrirexRestClient>();

        public SignUpProfileImagePage()
        {
            BackgroundColor = IxrirexConstants.appBackgroundColor;
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            // The same default image serves as both the loading and the error placeholder. The
            // avatar shows it while ProfileImageSource loads and again if that load fails.
            ProfileImage = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Xamarin.Forms.Aspect.AspectFill,
                WidthRequest = 75,
                HeightRequest = 75,
                ErrorPlaceholder = "ProfileDefaultImage.jpg",
                LoadingPlaceholder = "ProfileDefaultImage.jpg",
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center
            };

            ProfileImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ProfileImageSource");
            // FFImageLoading's CircleTransformation crops the loaded image to a circle with a
            // 10-unit black border. It is attached once here, so every image that arrives through
            // the ProfileImageSource binding is cropped the same way.
            ProfileImage.Transformations.Add(new FFImageLoading.Transformations.CircleTransformation(10, "#000000"));

            MainLabel = new Xamarin.Forms.Label
            {
                Text = "",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                FontSize = 20,
                HeightRequest = IxrirexConstants.ToPixels(60),
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center
            };
            // The empty starting text is replaced by MainLabelText once a binding context supplies
            // it. The height is passed through IxrirexConstants.ToPixels rather than used as a raw
            // 60.
            MainLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "MainLabelText");

            SubLabel = new Xamarin.Forms.Label
            {
                Text = "",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                FontAttributes = Xamarin.Forms.FontAttributes.None,
                FontSize = 14,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                LineBreakMode = Xamarin.Forms.LineBreakMode.WordWrap
            };
            // WordWrap lets longer SubLabelText flow onto several lines inside TextLayout's
            // 30-unit side margins instead of being cut off.
            SubLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "SubLabelText");

            // Keeps the avatar, heading and sub-heading together as one block above the upload
            // button, with 30-unit side margins, 40 above and 20 below.
            var TextLayout = new Xamarin.Forms.StackLayout
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                Margin = new Xamarin.Forms.Thickness(30, 40, 30, 20),
                Children = {
                    ProfileImage, MainLabel, SubLabel
                }
            };

            // Text starts empty and ClassId starts as "add". The bindings below replace both once
            // the binding context provides UploadImageButtonText and UploadImageButtonClassId.
            UploadImageButton = new XLabs.Forms.Controls.ExtendedButton
            {
                Text = "",
                TextColor = Xamarin.Forms.Color.White,
                BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
                BorderColor = Xamarin.Forms.Color.Transparent,
                FontSize = 16,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                HorizontalContentAlignment = Xamarin.Forms.TextAlignment.Center,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                Margin = new Xamarin.Forms.Thickness(30, 10, 30, 10),
                ClassId = "add"
            };

            UploadImageButton.SetBinding(Xamarin.Forms.Button.TextProperty, "UploadImageButtonText");
            UploadImageButton.SetBinding(Xamarin.Forms.Button.ClassIdProperty, "UploadImageButtonClassId");
            UploadImageButton.SetBinding(Xamarin.Forms.Button.CommandProperty, "ImageSelectCommand");



            var mainLayout = new Xamarin.Forms.StackLayout
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                Children = { TextLayout, UploadImageButton }
            };

            var BoxView = new Xamarin.Forms.BoxView
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                BackgroundColor = IxrirexConstants.IXRIREX_MID_GREY,
                HeightRequest = 2,
            };

            DoneLabel = new LabelButton
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
                Text = "Skip",
                TextColor = IxrirexConstants.IXRIREX_GREEN,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                FontSize = 14,
            };
            // "Skip" is only the starting text. The binding to DoneLabelText replaces it, so the
            // binding context can change the wording without touching the page.
            DoneLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "DoneLabelText");
            // As on the completion page, the command is bound to the LabelButton's tap recognizer,
            // not to the label, so a tap runs DoneCommand.
            DoneLabel.tap.SetBinding(Xamarin.Forms.TapGestureRecognizer.CommandProperty, "DoneCommand");

            // The 50-unit bottom margin keeps the bottom tap row clear of the screen's lower edge
            // when the content is scrolled to its end.
            var BottomButtonLayout = new Xamarin.Forms.StackLayout
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Fill,
                Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                Spacing = 5,
                Padding = 10,
                Margin = new Xamarin.Forms.Thickness(0, 0, 0, 50),
                Children = { DoneLabel }
            };

            var Layout = new Xamarin.Forms.StackLayout
            {
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                Children = { mainLayout, BottomButtonLayout }
            };

            var ScrollViewLayout = new Xamarin.Forms.ScrollView
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                Content = Layout,
            };

            Content = ScrollViewLayout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces a garbage collection on every disappearance, after the base handling has run.
            GC.Collect();
        }

        /// <summary>
        /// Empty IAnimationPage callbacks: nothing happens at the start or end of either a push or
        /// a pop animation.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {

        }
        public void OnAnimationFinished(bool isPopAnimation)
        {

        }
    }
}
