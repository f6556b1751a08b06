/*
 * Builds the last screen of the sign-up flow entirely in code: a 250-unit circular logo, a bold
 * "Sign-up complete" caption and one "Start Over" tap label, stacked inside a scroll view. The
 * page holds no logic of its own. The tap label's command is bound by name to StartOverCommand, so
 * whatever object becomes the page's binding context decides what starting over does. As an
 * IAnimationPage it asks for a short slide-in from the right.
 */
using System;
using Plugin.Share;
using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;


namespace IXRIREX
{
    public class SignUpCompletePage : BaseView, IAnimationPage
    {
        public LabelButton StartOverCompleteLabel { get; set; }
        /// <summary>
        /// Builds a new SlidePageAnimation on every read instead of caching one, so each navigation
        /// gets a fresh short slide entering from the right.
        /// </summary>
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

        public SignUpCompletePage()
        {
            BackgroundColor = IxrirexConstants.appBackgroundColor;
            // NavigationPage.SetHasNavigationBar is an attached property, so it is set on this
            // page itself and hides the bar only while this page is shown.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            var Logo = new IxrirexCircleImage
            {
                Aspect = Xamarin.Forms.Aspect.AspectFit,
                WidthRequest = 250,
                HeightRequest = 250,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                Source = IxrirexConstants.STARTIMG,
                BackgroundColor = IxrirexConstants.IXRIREX_GREEN,
            };

            // The 75-unit bottom margin opens a gap between the caption and the Start Over row
            // beneath it.
            var Label = new Xamarin.Forms.Label
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                Text = "Sign-up complete",
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                FontSize = 14,
                Margin = new Xamarin.Forms.Thickness(0, 0, 0, 75),
            };

            var IconLayout = new Xamarin.Forms.StackLayout
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                Children = { Logo }
            };

            var BoxView = new Xamarin.Forms.BoxView
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                BackgroundColor = IxrirexConstants.IXRIREX_MID_GREY,
                HeightRequest = 2,
            };

            StartOverCompleteLabel = new LabelButton
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
                Text = "Start Over",
                TextColor = IxrirexConstants.IXRIREX_BLUE,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                FontSize = 14,
            };
            // The binding goes on the LabelButton's tap gesture recognizer rather than on the
            // label. StartOverCommand is looked up on the binding context, so tapping runs that
            // command.
            StartOverCompleteLabel.tap.SetBinding(Xamarin.Forms.TapGestureRecognizer.CommandProperty, "StartOverCommand");

            var BottomButtonLayout = new Xamarin.Forms.StackLayout
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Fill,
                Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                Spacing = 5,
                Padding = 10,
                Children = { StartOverCompleteLabel }
            };

            // Vertical order is an empty ContentView whose 75-unit top margin acts as a spacer,
            // then the centred logo, the caption and the Start Over row.
            var Layout = new Xamarin.Forms.StackLayout
            {
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                Children = { new Xamarin.Forms.ContentView
                {
                    Margin = new Xamarin.Forms.Thickness(0,75,0,0),
                },IconLayout,Label,BottomButtonLayout  }
            };

            // The ScrollView keeps the fixed 250-unit logo and its margins reachable on screens
            // too short to show them all at once.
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
            // Forces a garbage collection every time the page leaves the screen, after the base
            // disappearing handling has run.
            GC.Collect();
        }

        /// <summary>
        /// Both callbacks are required by IAnimationPage and are empty, so nothing runs when a push
        /// or pop animation starts or finishes.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {

        }
        public void OnAnimationFinished(bool isPopAnimation)
        {

        }
    }
}
