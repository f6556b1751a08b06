/*
 * Supplies the home video list. On appearance it loads video-only songs from the REST client when
 * the list is empty or the static changed flag is set, then sets the empty-message and list
 * visibility flags to match the result. Tapping a tile pushes a ProfileVideoPreviewPage whose view
 * model receives the tapped Song.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using System.Collections.ObjectModel;
using System.Linq;
using TwinTechs.Example;

namespace IXRIREX
{
    public class NewHomePageVideosPageViewModel : ViewModel
    {
        public ObservableCollection<Song> Videos
        {
            get
            {
                return _Videos;
            }
            set
            {
                SetProperty(ref _Videos, value);
            }
        }

        public ObservableCollection<TriggerBase> Triggers
        {
            get { return _triggers; }
            set { SetProperty(ref _triggers, value); }
        }

        private bool _IsNoDataFoundViewVisible = true;

        public bool IsNoDataFoundViewVisible
        {
            get { return _IsNoDataFoundViewVisible; }
            set { SetProperty(ref _IsNoDataFoundViewVisible, value); }
        }

        private bool _IsListViewVisible = false;

        public bool IsListViewVisible
        {
            get { return _IsListViewVisible; }
            set { SetProperty(ref _IsListViewVisible, value); }
        }

        /// <summary>
        /// Static, so code outside this class can set it to force the next appearance to reload;
        /// OnViewAppearing clears it after loading.
        /// </summary>
        public static bool changed { get; set; }

        /// <summary>
        /// Page size for the fetch: at most this many songs are requested at once.
        /// </summary>
        public int FeedLimit = 20;

        ObservableCollection<Song> _Videos = new ObservableCollection<Song>();
        ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();
        public IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        public Command<Song> VideoDetailsCommand
        {
            get
            {
                // A new Command is built on every get. The init action sets Project on the preview
                // view model before the page is pushed, and CheckAndRemovePageIfExists runs first.
                return new Command<Song>(async (Song project) =>
                {
                    IxrirexConstants.CheckAndRemovePageIfExists(typeof(ProfileVideoPreviewPage));

                    await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(XLabs.Forms.Mvvm.ViewFactory.CreatePage<ProfileVideoPreviewPageViewModel, Page>(new Action<ProfileVideoPreviewPageViewModel, Page>(
                        (vm, page) =>{vm.Project=project;}) )as Page);
                });
            }
        }

        public NewHomePageVideosPageViewModel()
        {
        }

        public override async void OnViewAppearing()
        {
            if ((Videos.Count == 0)||(changed))
            {
                // Clear runs before the fetch, so the Videos.Count passed as the offset is always
                // 0 here and the first FeedLimit (20) videos are requested; a reload replaces the
                // list rather than appending to it.
                Videos.Clear();
                IsBusy = true;
                IxrirexConstants.AddAll(Videos, await RestClient.GetSongs(FeedLimit, Videos.Count, onlyVideo:true));
                IsBusy = false;
                changed = false;
            }

            // Checked after the optional load, so an empty result shows the message and hides the
            // list, and any result does the reverse.
            if (Videos.Count == 0)
            {
                IsNoDataFoundViewVisible = true;
                IsListViewVisible = false;
            }
            else
            {
                IsNoDataFoundViewVisible = false;
                IsListViewVisible = true;
            }

            // On each appearance an EventTrigger on the list's ItemAppearing event, running
            // ItemAppearingTrigger, is added to Triggers.
            var trigger = new EventTrigger()
            {
                Event = nameof(IxrirexListView.ItemAppearing)
            };

            trigger.Actions.Add(new ItemAppearingTrigger());

            Triggers.Add(trigger);
        }

        public override void OnViewDisappearing()
        {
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
