/*
 * Provides a white header strip for the sign-up pages. A 20-unit back arrow sits in a fixed
 * 30-unit left column, and the remaining width is an empty star column. Tapping the arrow pops the
 * current page off the navigation stack.
 */
using System;
using FFImageLoading.Forms.Args;
using Plugin.Connectivity;
using Xamarin.Forms;
using XLabs.Ioc;

namespace IXRIREX
{
    public class SignUpHeaderBar : ContentView
    {
        public SvgCachedImageButton BackButton { get; set; }
        public SignUpHeaderBar()
        {
            BackButton = new SvgCachedImageButton
            {
                Source = IxrirexConstants.GREYBACK,
                WidthRequest = 20,
                HeightRequest = 20,
            };
            BackButton.Clicked += BackBtnTGR_Tapped;

            var mainGrid = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition {Width = new GridLength(30, GridUnitType.Absolute)},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                },
                BackgroundColor = Color.White,
                Padding = new Thickness(5, 15, 5, 0)
            };

            mainGrid.Children.Add(BackButton, 0, 0);

            Content = mainGrid;
        }

        /// <summary>
        /// PopAsync is started and not awaited. The catch discards only exceptions thrown while
        /// starting the pop.
        /// </summary>
        private void BackBtnTGR_Tapped(object sender, EventArgs e)
        {
            try
            {
                Navigation.PopAsync();
            }
            catch (Exception)
            {

            }
        }
    }
}
