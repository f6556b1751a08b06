/*
 * Renders one user as a list row: a circular 50-pixel avatar loaded through FFImageLoading beside
 * the bold nickname, with a one-pixel divider below. InitializeCell builds the controls once and
 * stores the image and label in properties. SetupCell runs on each bind and recycle, and only
 * swaps the image source and text from the bound User. One placeholder file covers the loading,
 * error and no-picture cases.
 */
using System;
using Xamarin.Forms;
using XLabs.Ioc;
using System.Collections.Generic;
using TwinTechs.Controls;
using Label = Xamarin.Forms.Label;
using FFImageLoading.Transformations;

namespace IXRIREX
{
    public class UsersFastViewCell : FastCell
    {
        /// <summary>
        /// Resolved through DependencyService each time a cell is constructed.
        /// </summary>
        private readonly IIxrirexRestClient RestClient = (IIxrirexRestClient)DependencyService.Get<IIxrirexRestClient>();
        FFImageLoading.Forms.CachedImage UserImage { get; set; }
        Label UserName { get; set; }

        protected override void InitializeCell()
        {
            // RetryCount 0 sends a failed download straight to ErrorPlaceholder.
            // DownsampleToViewSize decodes the bitmap at the 50 by 50 view size instead of full
            // resolution. CircleTransformation crops it to a circle with a white border of width
            // 10.
            UserImage = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.AspectFill,
                HeightRequest = 50,
                WidthRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                DownsampleToViewSize = true,
                RetryCount=0,
                RetryDelay=250,
                TransparencyEnabled=false,
                LoadingPlaceholder="ProfileDefaultImage.jpg",
                ErrorPlaceholder="ProfileDefaultImage.jpg",
                Transformations = new List<FFImageLoading.Work.ITransformation>() { new CircleTransformation(10,"#ffffff") }
            };

            UserName = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = IxrirexConstants.IXRIREX_BLACK,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = IxrirexConstants.ADOBE_GOTHICS_BOLD
            };

            View = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children = {
                    new StackLayout
                    {
                        Padding = new Thickness(15, 10, 15, 10),
                        Spacing = 15,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                            UserImage,
                            UserName,
                        }
                    },
                    new BoxView{
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = IxrirexConstants.IXRIREX_LIGHT_GREY,
                    },
                }
            };
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces a full collection each time a row scrolls away.
            GC.Collect();
        }

        protected override void SetupCell(bool isRecycled)
        {
            // Non-User contexts are ignored, so a recycled cell then keeps the previous user's
            // avatar and name.
            var context = BindingContext as User;
            if (context != null)
            {
                // A missing picture falls back to the same file as the placeholders, so users
                // without an avatar look the same as ones still loading or failed.
                if (context.Picture != null) {
                    UserImage.Source = context.Picture;
                }
                else
                {
                    UserImage.Source = "ProfileDefaultImage.jpg"; 
                }

                UserName.Text =context?.NickName;                
            }
        }
    }
}
