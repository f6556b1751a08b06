/*
 * Holds the data for the playlist page: the songs of the current playlist as FeedItem objects, a
 * title, and the back and "more" commands. Each time the view appears, Songs is rebuilt from the
 * global current playlist and assigned as a new collection; when the view goes away, it is
 * emptied. Both commands act on global navigation and application objects rather than on state
 * held here.
 */
using System;
using System.Linq;
using TwinTechsFormsExample;
using FFImageLoading;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using TwinTechs.Example;
using System.Timers;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Enums;

namespace IXRIREX
{
    public class ProfilePlaylistSelectionViewModel : ViewModel
    {
        ObservableCollection<FeedItem> _Songs = new ObservableCollection<FeedItem>();

        public ObservableCollection<FeedItem> Songs
        {
            get
            {
                return _Songs;
            }
            set
            {
                // SetProperty raises a change notification, so a bound list picks up a new
                // collection when one is assigned.
                SetProperty(ref _Songs, value);
            }
        }

        ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();

        public ObservableCollection<TriggerBase> Triggers
        {
            get
            {
                return _triggers;
            }
            set
            {
                SetProperty(ref _triggers, value);
            }
        }

        /// <summary>
        /// A plain auto-property with no change notification, so a binding sees only the value
        /// present when it first reads it.
        /// </summary>
        public string PlaylistTitle { get; set; }

        public ProfilePlaylistSelectionViewModel()
        {

        }

        public override async void OnViewAppearing()
        {
            try
            {
                var itemAppearing = new EventTrigger();
                itemAppearing.Event = "ItemAppearing";
                itemAppearing.Actions.Add(new ItemAppearingTrigger());
                // Each appearance adds another ItemAppearing trigger to the collection, which is
                // not cleared on disappearing.
                Triggers.Add(itemAppearing);

                var songs = new ObservableCollection<FeedItem>();
                // All is used only to visit every media; the lambda returns true, so no element
                // stops the loop. A null playlist or Medias skips it and leaves Songs empty.
                IXRIREX.IxrirexConstants.CURRENT_PLAYLIST?.Medias?.All(media =>
                {
                    songs.Add(Converter.ToFeedItem(media));
                    return true;
                });
                // A new collection is assigned instead of filling the old one, so the list
                // receives a single change notification.
                Songs = songs;
            }
            catch (Exception ex)
            {
            }
        }
        
        public override void OnViewDisappearing()
        {
            Songs.Clear();
        }

            #region Triggers and Commands
            #region Commands
        public Command BackCommand
        {
            get
            {
                // The getter creates a new Command on every read; each one pops the app's main
                // navigation page.
                return new Command(
                async () =>
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
                });
            }
        }

        public Command MoreClickedCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Coming Soon!", "OK");
                });
            }
        }
            #endregion
        #endregion
        class ItemAppearingTrigger : TriggerAction<IxrirexListView>
        {
            protected override void Invoke(IxrirexListView sender)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                });
            }
        }
    }
}
