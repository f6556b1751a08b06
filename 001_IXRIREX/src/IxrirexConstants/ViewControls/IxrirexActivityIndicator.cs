using Xamarin.Forms;

namespace IXRIREX
{
    /// <summary>
    /// The app's loading spinner: a running activity indicator on a dark rounded square; pages show and hide it with IsVisible.
    /// </summary>
    public class IxrirexActivityIndicator : Frame
    {
        public IxrirexActivityIndicator(float cornerRadius)
        {
            CornerRadius = cornerRadius;
            HasShadow = false;
            BackgroundColor = Color.Black.MultiplyAlpha(0.5);
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            Content = new ActivityIndicator { IsRunning = true, Color = IxrirexConstants.IXRIREX_GREEN };
        }
    }
}
