/*
 * Splash page: shows a full-screen launch image and a green progress bar that grows on a
 * one-second timer, with the navigation bar hidden.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Ioc;
using System.Reactive.Linq;
using XLabs.Forms.Controls;

namespace IXRIREX
{
    public class LandingView1 : BaseView
    {
        public LandingView1(ActivityIndicator Indicator)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            var Image = new Image { WidthRequest = IxrirexConstants.ToPixels(TwinTechs.Example.AppHelper.ScreenSize.Width), HeightRequest = IxrirexConstants.ToPixels(TwinTechs.Example.AppHelper.ScreenSize.Height), Source = ImageSource.FromFile("Default_568h_2x.png") };

            var RelativeLayout_ = new RelativeLayout() { Padding = new Thickness(0), Margin = new Thickness(0) };       

            // The width and height constraints follow the parent, so the image fills the layout
            // whatever its requested pixel size.
            RelativeLayout_.Children.Add(
                Image,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            // Starts the caller's indicator; this page does not add it to its own layout.
            Indicator.IsRunning = true;

            var bar = new ColorProgressBar() { BarColor = IxrirexConstants.IXRIREX_GREEN, BarBackColor = IxrirexConstants.IXRIREX_LIGHT_GREY, WidthRequest = TwinTechs.Example.AppHelper.ScreenSize.Width, Progress = 0.25 };
            // Starting at 0.25 and adding 0.05 per tick, about fifteen ticks bring the bar to 1.
            // Each increment is queued to the main thread, so the check below may read the value
            // before that tick's increment lands. The timer stops once the callback returns false.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    bar.Progress = bar.Progress + 0.05;
                    return;
                });
                if (bar.Progress < 1)
                    return true;
                else
                    return false;
            });

            RelativeLayout_.Children.Add(bar, Constraint.Constant(0), Constraint.Constant(40));

            Content = RelativeLayout_;        
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            GC.Collect();
        }
    }
}
