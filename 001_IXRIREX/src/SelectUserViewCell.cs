/*
 * Builds a tappable cell for one ShareMediaUserModel. It shows a 50x50 circular avatar, a dimmed
 * check overlay on the same bounds that starts hidden, a small add icon pinned to the avatar
 * area's bottom-right corner, and the name below. Taps on either the cell or the overlay go
 * through UserTapped, which swaps the overlay and add-icon visibility, inverts the model's
 * IsSelected and raises UserSelected.
 */
using System;
using Xamarin.Forms;
using FFImageLoading;
using FFImageLoading.Svg.Forms;

namespace IXRIREX
{
    public class SelectUserViewCell : ContentViewButton
    {
        /// <summary>
        /// Holds the constructor argument through a User-typed property; the avatar source and the
        /// name text are read from it.
        /// </summary>
        public User selected { get; set; }
        public IxrirexCircleImage UserImage { get; set; }
        public Label NameLabel { get; set; }
        public SvgCachedImage AddImage { get; set; }
        public FrameButton CheckedImage { get; set; }

        public event EventHandler UserSelected;


        public SelectUserViewCell(ShareMediaUserModel obj)
        {
            // UserTapped later casts this BindingContext back to ShareMediaUserModel to flip
            // IsSelected.
            BindingContext = obj;
            Clicked += UserTapped;
            Padding = new Thickness(0, 15, 0, 10);

            selected = obj;

            UserImage = new IxrirexCircleImage()
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = 50,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                Source = selected.Image
            };
            // The overlay below gets the same bounds, so when it is visible it covers the avatar
            // exactly.
            AbsoluteLayout.SetLayoutBounds(UserImage, new Rectangle(5, 5, 50, 50));

            // The overlay starts hidden while AddImage starts visible, so the paired toggles in
            // UserTapped keep exactly one of them shown.
            CheckedImage = new FrameButton
            {
                BackgroundColor = Color.Black.MultiplyAlpha(0.5),
                IsVisible = false,
                CornerRadius = 25,
                MinimumHeightRequest = 50,
                MinimumWidthRequest = 50,
                HasShadow = false,
                Padding = 10,
                Content = new SvgCachedImage()
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 20,
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Source = IxrirexConstants.CHECKEDIMG
                }
            };
            AbsoluteLayout.SetLayoutBounds(CheckedImage, new Rectangle(5, 5, 50, 50));

            NameLabel = new Label()
            {
                FontFamily = IxrirexConstants.HELVETICA_NEUI,
                Text = selected.Name,
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 10,
                LineBreakMode = LineBreakMode.TailTruncation,
                WidthRequest = 50,
            };

            AddImage = new SvgCachedImage()
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = 15,
                HeightRequest = 15,
                HorizontalOptions = LayoutOptions.Center,
                Source = IxrirexConstants.ADDGREENIMG
            };
            // With PositionProportional, the (1, 1) position places the icon at the far right and
            // bottom of the layout, while its 15x15 size stays absolute.
            AbsoluteLayout.SetLayoutBounds(AddImage, new Rectangle(1, 1, 15, 15));
            AbsoluteLayout.SetLayoutFlags(AddImage, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout layout = new AbsoluteLayout
            {
                Children = {
					UserImage,
                    CheckedImage,
                    AddImage
				}
            };

            StackLayout stackLayout = new StackLayout
            {
                Spacing = 5,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10, 0, 0, 10),
                Children = {
                    layout,
                    NameLabel
                }
            };
            // The overlay lies over the avatar when visible, so its own Clicked is routed to the
            // same handler and a second tap there deselects the user.
            CheckedImage.Clicked += UserTapped;
            Content = stackLayout;
        }

        /// <summary>
        /// Any exception is swallowed after the toggles that ran before it; with no UserSelected
        /// subscribers, invoking the null event throws, so the cell and model still flip but no
        /// event is raised.
        /// </summary>
        void UserTapped(object sender, EventArgs e)
        {
            try
            {
                CheckedImage.IsVisible = !CheckedImage.IsVisible;
                AddImage.IsVisible = !AddImage.IsVisible;
                (this.BindingContext as ShareMediaUserModel).IsSelected = !(this.BindingContext as ShareMediaUserModel).IsSelected;
                UserSelected(sender, e);
            }
            catch (Exception)
            { }
        }
    }
}
