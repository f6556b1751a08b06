/*
 * Draws one tag as a 140-pixel-wide grid tile: a poster image on top and a green title below. A
 * check icon sits over the poster's lower right and shows only while the tag is checked.
 * InitializeCell builds a RelativeLayout once, and SetupCell refills the image URL and title from
 * the bound Tag on each bind.
 */
using System;
using System.Reactive.Linq;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;
using Device = Xamarin.Forms.Device;
using Acr.UserDialogs;
using TwinTechs.Controls;
using AppHelper = TwinTechs.Example.AppHelper;

namespace IXRIREX
{
    public class FirstTimeGridCell : XLabs.Forms.Controls.FastGridCell
    {
        FastImage PosterImage { get; set; }
        Xamarin.Forms.Label Title { get; set; }
        IxrirexIconButton Checked { get; set; }

        protected override void InitializeCell()
        {
            int ImageWidth = 140;
            double Height_ = 50;

            PosterImage = new FastImage() { WidthRequest = ImageWidth, HeightRequest = 100, Aspect = Aspect.Fill };

            Title = new ExtendedLabel() { WidthRequest = ImageWidth, HeightRequest = Height_, FontSize = 15, FontAttributes = FontAttributes.Bold, TextColor = IxrirexConstants.IXRIREX_GREEN };
            Checked = new IxrirexIconButton { Icon = "\uf058", IconColor = IxrirexConstants.IXRIREX_GREEN, IsVisible = false, IconSize = 35, BackgroundColor = Color.Transparent };
            // The binding has no source of its own, so it reads IsChecked from the binding context
            // the icon inherits. Toggling a Tag's IsChecked then shows or hides the icon.
            Checked.SetBinding(VisualElement.IsVisibleProperty, "IsChecked");

            var Actual = new RelativeLayout { BackgroundColor = Color.White, WidthRequest = ImageWidth, HeightRequest = 140 };
            Actual.Children.Add(
                PosterImage,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.Constant(ImageWidth));

            Actual.Children.Add(
              Title,
              Constraint.Constant(0),
              Constraint.RelativeToView(PosterImage, (parent, sibling) => { return sibling.Bounds.Bottom; }));

            // With the poster at 140 by 100, the icon lands at x = 140 - 35 = 105 and y = 100 - 40
            // = 60.
            Actual.Children.Add(
              Checked,
              Constraint.RelativeToView(PosterImage, (parent, sibling) => { return sibling.Bounds.Right - 35; }),
              Constraint.RelativeToView(PosterImage, (parent, sibling) => { return sibling.Bounds.Bottom - 40 /* Because we don't want to cover the whole poster image*/; }));

            View = Actual;
        }
        protected override void SetupCell(bool isRecycled)
        {
            var context = BindingContext as Tag;

            // The URL is the API base + "/s3/" + file name. With no context or image it still
            // builds a URL, one ending in "/s3/".
            PosterImage.ImageUrl = IxrirexConstants.IXRIREX_API_URL + "/s3/" + context?.Image?.Filename;

            Title.Text = "#" + context?.Id;
        }
        /// <summary>
        /// An empty override, so scrolling does nothing to this tile.
        /// </summary>
        public override void OnScroll(Point contentOffset, Point cellLocation) { }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            GC.Collect();
        }
    }
}
