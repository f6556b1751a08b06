/*
 * Lists genres fetched from the REST client as a column of GenresViewCell buttons. The constructor
 * ties the list to a Genres collection that the page owns. OnAppearing refills that same
 * collection in place, so the ObservableCollection reports each change to the list without
 * ItemsSource being reset. A tap on a row only clears the selection, because each cell's button
 * sends the genre message itself.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using static IXRIREX.IxrirexConstants;

namespace IXRIREX
{
    public class QuickLunchChannelsPage : BaseView
    {
        private ObservableCollection<Genre> Genres { get; set; }
        private IxrirexListView GenresList { get; set; }

        /// <summary>
        /// The client is resolved through DependencyService when the page is constructed.
        /// </summary>
        IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        public QuickLunchChannelsPage()
        {
            Genres = new ObservableCollection<Genre>();

            GenresList = new IxrirexListView
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                RowHeight = 60,
                ItemsSource = Genres,
                IsPullToRefreshEnabled = false,
                ItemTemplate = new DataTemplate(typeof(GenresViewCell)),
                HandleScroll = true
            };

            // SelectedItem is cleared after each tap, so the row does not stay highlighted and can
            // be tapped again.
            GenresList.ItemTapped += (sender, e) =>
            {
                if (e == null) return;

                ((ListView)sender).SelectedItem = null;
            };
            var panel = new StackLayout
            {
                Padding = new Thickness(20, 10, 20, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    GenresList
                }
            };

            Content = panel;
        }

        protected async override void OnAppearing()
        {
            var genres = await RestClient.GetGenres();

            // Clear runs only after the fetch has finished, so the old rows stay on screen while
            // it loads. Every appearance replaces the whole list.
            Genres.Clear();
            foreach (var genre in genres)
            {
                Genres.Add(genre);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces a full garbage collection every time the page is hidden.
            System.GC.Collect();
        }
    }
}
