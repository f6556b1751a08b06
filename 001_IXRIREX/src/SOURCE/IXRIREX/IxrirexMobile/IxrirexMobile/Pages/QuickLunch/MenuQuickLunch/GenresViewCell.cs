/*
 * Shows one genre as a full-width bold button, and a tap on it broadcasts that genre through
 * MessagingCenter. InitializeCell builds the button and its tap handler once. SetupCell copies the
 * name and colour from the bound Genre each time the cell gets an item, including when it is
 * recycled.
 */
using System;
using TwinTechs.Controls;
using Xamarin.Forms;
using static IXRIREX.IxrirexConstants;

namespace IXRIREX
{
    public class GenresViewCell : FastCell
    {

        private Button GenreButton { get; set; }

        Genre GenreItem { get; set; }

        protected override void InitializeCell()
        {
            GenreButton = new Button()
            {
                TextColor = Color.White,
                BorderRadius = 0,
                BorderWidth = 0,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
            };

            GenreButton.Clicked += (sender, e) =>
            {
                // GenreItem is read when the tap happens, so a recycled cell sends the genre it is
                // bound to now. The sender is MESSAGE_PAGE and the message key is
                // ixrirex-genre-item.
                MessagingCenter.Send(MESSAGE_PAGE, "ixrirex-genre-item", GenreItem);
            };

            var panel = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5),
                Children =
                {
                    GenreButton,
                }
            };

            View = panel;
        }

        protected override void SetupCell(bool isRecycled)
        {
            this.GenreItem = (this.BindingContext as Genre);

            // If the binding context is null or not a Genre, the button keeps its previous text
            // and colour, but GenreItem becomes null.
            if (this.GenreItem != null)
            {
                GenreButton.Text = GenreItem.Name;
                // The hex colour string is darkened by lowering its luminosity by 0.2, so a
                // luminosity of 0.6 becomes 0.4.
                GenreButton.BackgroundColor = Color.FromHex(GenreItem.Color).AddLuminosity(-0.2);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces a full garbage collection every time the cell disappears.
            System.GC.Collect();
        }
    }
}
