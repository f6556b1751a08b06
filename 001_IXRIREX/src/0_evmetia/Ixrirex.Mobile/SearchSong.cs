using System;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using IXRIREX;
using static IXRIREX.IxrirexConstants;
using Plugin.Connectivity;

namespace IXRIREX
{
    public class SearchSongPage : BaseView
    {
        internal double ChannelsListViewSize { get; set; }
        public IxrirexSearchBar SearchBar { get; set; }
        public GridViewExtended ChannelsListLayout { get; set; }
        public StackLayout SearchLayout { get; set; }
        private SearchPageExtendedVine ExtSearchPage { get; set; }
        public StackLayout ExtendedSearchLayout { get; set; }

        #region Page Events
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            GC.Collect();
        }
        #endregion

        #region Search Button
        async void TypeTGR_Tapped(object sender, EventArgs e)
        {
            try
            {
                StackLayout type = sender as StackLayout;
                if (type.ClassId == "hotbeats")
                {
                    await IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<HotBeatViewModel, Page>() as Page);
                }
                else if (type.ClassId == "topsongs")
                {
                    await IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<TopSongViewModel, Page>() as Page);
                }
                else if (type.ClassId == "producers")
                {
                    await IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<ProducerViewModel, Page>() as Page);
                }
                else if (type.ClassId == "artists")
                {
                    await IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<ArtistViewModel, Page>() as Page);
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region bind
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        #endregion
    }
}
