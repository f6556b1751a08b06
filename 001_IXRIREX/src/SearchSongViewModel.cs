/*
 * View model for the search screen's featured track, channels, tags and a set of event triggers.
 * Each appearance runs on the main thread. It loads a random featured item, the channels once, and
 * a fresh tag list from the REST client, then appends five event triggers. HeaderTappedCommand
 * opens a detail page for the featured item.
 */
using System;
using XLabs.Forms.Mvvm;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using IXRIREX;
using static IXRIREX.IxrirexConstants;
using System.Linq;
using Plugin.Connectivity;

namespace IXRIREX
{
    public class SearchSongViewModel : ViewModel
    {
        private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        #region Data Binding
        private ObservableCollection<Channel> _channels = new ObservableCollection<Channel>();
        private ObservableCollection<Tag> _tags = new ObservableCollection<Tag>();
        private FeedItem _featured;
        private ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();


        public SearchSongViewModel()
        {
        }

        public FeedItem Featured
        {
            get { return _featured; }
            set { SetProperty(ref _featured, value); }
        }

        public ObservableCollection<Channel> Channels
        {
            get { return _channels; }
            set { SetProperty(ref _channels, value); }
        }

        public ObservableCollection<Tag> Tags
        {
            get { return _tags; }
            set { SetProperty(ref _tags, value); }
        }

        public ObservableCollection<TriggerBase> Triggers
        {
            get { return _triggers; }
            set { SetProperty(ref _triggers, value); }
        }

        #endregion




        #region Commands
        public Command HeaderTappedCommand
        {
            get
            {
                // A new Command is created on each read. It pushes a detail page whose view model
                // is set up with the current Featured, which is null if no random media came back.
                // Errors are swallowed.
                return new Command(async () =>
                {
                    try
                    {
                        await IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<BeatsDetailViewModel, Page>((vm, v) => vm.Init(Featured)) as Page);
                    }
                    catch (Exception)
                    {

                    }
                });
            }
        }
        #endregion


        #region Events
        public override void OnViewAppearing()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Only the first returned item is used, and an empty result sets Featured to null.
                var media = (await RestClient.GetRandomMedia(1)).FirstOrDefault();
                Featured = media == null ? null : Converter.ToFeedItem(media);
                // Channels are fetched only while the collection is empty, so at most once per
                // successful load. Tags are cleared and reloaded on every appearance.
                if (Channels.Count == 0)
                    AddAll(Channels, await RestClient.GetChannels());

                Tags.Clear();
                AddAll(Tags, await RestClient.GetTags(8, 1));

                // Triggers is appended to and never cleared, so each appearance adds five more
                // entries.
                var ieat = new EventTrigger()
                {
                    Event = "ItemAppearing"
                };
                ieat.Actions.Add(new ItemAppearingTrigger());
                Triggers.Add(ieat);

                var uft = new EventTrigger()
                {
                    Event = "Unfocused"
                };
                uft.Actions.Add(new UnFocusedTrigger());
                Triggers.Add(uft);

                var tct = new EventTrigger()
                {
                    Event = "TextChanged"
                };
                tct.Actions.Add(new TextChangedTrigger());
                Triggers.Add(tct);

                var ct = new EventTrigger()
                {
                    Event = "Completed"
                };
                ct.Actions.Add(new CompletedTrigger());
                Triggers.Add(ct);

                var sbpt = new EventTrigger()
                {
                    Event = "SearchButtonPressed"
                };
                sbpt.Actions.Add(new SearchButtonPressedTrigger());
                Triggers.Add(sbpt);
            });
        }

        public override void OnViewDisappearing()
        {
        }
        #endregion

        class UnFocusedTrigger : TriggerAction<SearchBar>
        {
            protected override void Invoke(SearchBar sender)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    return;
                });
            }
        }

        class TextChangedTrigger : TriggerAction<SearchBar>
        {
            protected override void Invoke(SearchBar sender)
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    return;
                });
            }
        }

        class CompletedTrigger : TriggerAction<SearchBar>
        {
            protected override void Invoke(SearchBar sender)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    return;
                });
            }
        }

        class SearchButtonPressedTrigger : TriggerAction<SearchBar>
        {
            protected override void Invoke(SearchBar sender)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    return;
                });
            }
        }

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
