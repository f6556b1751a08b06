/*
 * Loads pages of FeedItem records into the bindable Beats collection and sets three visibility
 * flags (list, no-data view, no-following view) from the result. The base view model reads the
 * general feed once a user id is known. Three subclasses reuse Beats, the flags, FeedLimit and
 * LoadMore's shape, but fetch by user, channel or hashtag, kept in a private selection that Init
 * sets. Each OnViewAppearing queues its work on the main thread, adds an ItemAppearing event
 * trigger to Triggers, and may push an edit-recording page when the previous page was the trim
 * page. Whenever Beats ends non-empty, the same collection is published as
 * IxrirexConstants.PLAY_LIST.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;

namespace IXRIREX
{
    public class BeatsPageViewModel : ViewModel
    {
        /// <summary>
        /// Resolved once per instance through DependencyService with GlobalInstance, so every view
        /// model here uses the same registered client object.
        /// </summary>
        public IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>(DependencyFetchTarget.GlobalInstance);
        /// <summary>
        /// Every fetch in this file receives this value as its first argument and the current
        /// Beats.Count as its second, so changing it changes the batch size for both the first load
        /// and LoadMore.
        /// </summary>
        public int FeedLimit = 10;

        #region Fields

        /// <summary>
        /// Starts as an empty collection, so the Count checks below do not need a null guard unless
        /// a caller assigns null through the Beats setter.
        /// </summary>
        private ObservableCollection<FeedItem> _beats = new ObservableCollection<FeedItem>();
        /// <summary>
        /// Each OnViewAppearing call appends a new EventTrigger here, and nothing in this file
        /// removes them.
        /// </summary>
        private ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();
        private bool _IsListViewVisible;
        /// <summary>
        /// Starts true so the empty-state view is what shows before the first load finishes.
        /// </summary>
        private bool _IsNoDataFoundViewVisible = true;
        private bool _IsVisibleNoFollowingUserStackLayout = false;

        #endregion


        #region Properties


        /// <summary>
        /// Gets or sets the list of Beats.
        /// </summary>
        /// <value>The Beats.</value>
        public ObservableCollection<FeedItem> Beats
        {
            get { return _beats; }
            // Replacing the whole collection raises change notification through SetProperty, while
            // adding or removing items is reported by the ObservableCollection itself.
            set { SetProperty(ref _beats, value); }
        }

        /// <summary>
        /// Gets or sets the list of Triggers.
        /// </summary>
        /// <value>The Triggers.</value>
        public ObservableCollection<TriggerBase> Triggers
        {
            get { return _triggers; }
            set { SetProperty(ref _triggers, value); }
        }

        /// <summary>
        /// Gets or sets the IsNoDataFoundViewVisible.
        /// </summary>
        /// <value>IsNoDataFoundViewVisible</value>
        public bool IsNoDataFoundViewVisible
        {
            get { return _IsNoDataFoundViewVisible; }
            set
            {
                SetProperty(ref _IsNoDataFoundViewVisible, value);
            }
        }

        /// <summary>
        /// Gets or sets the IsListViewVisible.
        /// </summary>
        /// <value>IsListViewVisible</value>
        public bool IsListViewVisible
        {
            get { return _IsListViewVisible; }
            set
            {
                SetProperty(ref _IsListViewVisible, value);
            }
        }

        /// <summary>
        /// Gets or sets the IsVisibleNoFollowingUserStackLayout.
        /// </summary>
        /// <value>IsVisibleNoFollowingUserStackLayout</value>
        public bool IsVisibleNoFollowingUserStackLayout
        {
            get { return _IsVisibleNoFollowingUserStackLayout; }
            set
            {
                SetProperty(ref _IsVisibleNoFollowingUserStackLayout, value);
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// The action attached to every ItemAppearing event trigger built in this file; it is
        /// public and nested so the subclasses can create it as
        /// BeatsPageViewModel.ItemAppearingTrigger.
        /// </summary>
        public class ItemAppearingTrigger : TriggerAction<IxrirexListView>
        {
            protected override void Invoke(IxrirexListView sender)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                });
            }
        }
        /// <summary>
        /// Registers the trigger synchronously, then queues the navigation check and the feed load
        /// on the main thread, so the method returns before any fetch completes.
        /// </summary>
        public override void OnViewAppearing()
        {
            #region Triggers

            var eventTrigger = new EventTrigger { Event = "ItemAppearing" };

            eventTrigger.Actions.Add(new ItemAppearingTrigger());

            Triggers.Add(eventTrigger);

            #endregion

            Device.BeginInvokeOnMainThread(async () =>
            {
                // With a null PREVIOUS_PAGE the null-conditional yields null, the type comparison
                // is false and no page is pushed.
                if (IxrirexConstants.PREVIOUS_PAGE?.GetType() == typeof(ProjectTrimBeatPage) &&
                IxrirexConstants.SELECTED_FOR_RECORDING != null)
                {
                    // The page this call returns is not kept or pushed.
                    ViewFactory.CreatePage<ProjectsViewModel, Page>();
                    // The callback runs Init on the new EditRecordingViewModel with the
                    // selection's OriginalFeedItem before the page is pushed.
                    var page = ViewFactory.CreatePage<EditRecordingViewModel, Page>((vm, v) => vm.Init(IxrirexConstants.SELECTED_FOR_RECORDING?.OriginalFeedItem)) as Page;

                    // Pushes only when this page instance is not already on the navigation stack.
                    if (!IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.Contains(page))
                    {
                        await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(page);
                    }
                }
                // With no USER_ID nothing is fetched and all three flags keep their previous
                // values.
                if (IxrirexConstants.USER_ID != null)
                {
                    // The return value of GetUser is ignored; the next line reads
                    // IxrirexConstants.CURRENT_USER after the call has completed.
                    await RestClient.GetUser(IxrirexConstants.USER_ID);
                    // A null or empty following list selects the no-following state, in which only
                    // that layout is visible.
                    if (IxrirexConstants.CURRENT_USER.FollowingUsers == null || IxrirexConstants.CURRENT_USER.FollowingUsers.Count() == 0)
                    {
                        IsVisibleNoFollowingUserStackLayout = true;
                        IsNoDataFoundViewVisible = false;
                        IsListViewVisible = false;
                        if (Beats != null)
                        {
                            // Clearing here means that once the user follows someone, the Count
                            // check below sees zero and fetches again.
                            Beats.Clear();
                        }
                    }
                    else
                    {
                        IsVisibleNoFollowingUserStackLayout = false;
                        // While the first batch loads, the no-data view stays visible and the list
                        // stays hidden.
                        IsNoDataFoundViewVisible = true;
                        IsListViewVisible = false;
                        // A non-empty Beats is kept as it is and only republished, so returning to
                        // the page does not refetch; further pages come only from LoadMore.
                        if (Beats.Count == 0)
                        {
                            IsBusy = true;
                            // Beats.Count is 0 here, so the first batch is requested with 0 as its
                            // second argument.
                            IxrirexConstants.AddAll(Beats, await RestClient.GetFeedItems(FeedLimit, Beats.Count));
                            IsBusy = false;
                            if (Beats.Count == 0)
                            {
                                IsNoDataFoundViewVisible = true;
                                IsListViewVisible = false;
                            }
                            else
                            {
                                // PLAY_LIST receives the same collection object, so later Clear or
                                // AddAll calls on Beats are visible through PLAY_LIST as well.
                                IxrirexConstants.PLAY_LIST = Beats;
                                IsNoDataFoundViewVisible = false;
                                IsListViewVisible = true;
                            }
                        }
                        else
                        {
                            IxrirexConstants.PLAY_LIST = Beats;
                            IsNoDataFoundViewVisible = false;
                            IsListViewVisible = true;
                        }
                    }
                }
            });
        }
        public override void OnViewDisappearing()
        {
        }
        /// <summary>
        /// With loadNew true the list is replaced, otherwise a batch is appended; the flags and
        /// PLAY_LIST are then set from the final count, as in OnViewAppearing.
        /// </summary>
        public virtual async Task LoadMore(bool loadNew)
        {
            IsBusy = true;
            if (loadNew)
            {
                // Clearing before the call makes Beats.Count 0 when the argument is read: with 20
                // beats loaded and FeedLimit 10, a refresh passes (10, 0) and an append passes
                // (10, 20).
                Beats.Clear();
                IxrirexConstants.AddAll(Beats, await RestClient.GetFeedItems(FeedLimit, Beats.Count));
            }
            else
            {
                IxrirexConstants.AddAll(Beats, await RestClient.GetFeedItems(FeedLimit, Beats.Count));
            }
            IsBusy = false;
            // An empty result after a refresh or an append shows the no-data view and hides the
            // list.
            if (Beats.Count == 0)
            {
                IsNoDataFoundViewVisible = true;
                IsListViewVisible = false;
            }
            else
            {
                IxrirexConstants.PLAY_LIST = Beats;
                IsNoDataFoundViewVisible = false;
                IsListViewVisible = true;
            }
        }


        #endregion
    }
    /// <summary>
    /// Shows the beats of a single user, defaulting to the logged-in user; the selection is
    /// re-evaluated on every appearance.
    /// </summary>
    public class ProfilePageBeatsPageViewModel : BeatsPageViewModel
    {
        #region Fields
        /// <summary>
        /// Set only by Init and passed to GetMediaByUser as the user to fetch.
        /// </summary>
        private string selectedUser { get; set; }
        /// <summary>
        /// Set by Init when the selected id differs from the previous one, and reset once Beats has
        /// been emptied.
        /// </summary>
        private bool changed { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Unlike the base, this version loads first, then adds the trigger, then runs the
        /// navigation check, all inside the queued delegate, so the edit page is pushed only after
        /// the fetch finishes.
        /// </summary>
        public override void OnViewAppearing()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A non-empty REMOTE_USER_ID wins over USER_ID; on the first appearance
                // selectedUser is null, so any non-null id marks the selection as changed and
                // forces a fetch.
                Init(!string.IsNullOrEmpty(IxrirexConstants.REMOTE_USER_ID) ? IxrirexConstants.REMOTE_USER_ID : IxrirexConstants.USER_ID);
                // Fetches when nothing is loaded yet or when the user has changed since the last
                // load.
                if (Beats.Count == 0 || changed)
                {
                    if (changed)
                    {
                        // Removes the previous user's beats so they are not mixed with the new
                        // ones and the fetch starts from count 0.
                        Beats.Clear();
                        changed = false;
                    }

                    IsBusy = true;
                    IxrirexConstants.AddAll(Beats, await RestClient.GetMediaByUser(selectedUser, FeedLimit, Beats.Count));
                    IsBusy = false;
                    if (Beats.Count == 0)
                    {
                        IsNoDataFoundViewVisible = true;
                        IsListViewVisible = false;
                    }
                    else
                    {
                        IxrirexConstants.PLAY_LIST = Beats;
                        IsNoDataFoundViewVisible = false;
                        IsListViewVisible = true;
                    }
                }
                #region Triggers

                var eventTrigger = new EventTrigger { Event = "ItemAppearing" };

                eventTrigger.Actions.Add(new BeatsPageViewModel.ItemAppearingTrigger());

                Triggers.Add(eventTrigger);

                #endregion
                if (IxrirexConstants.PREVIOUS_PAGE?.GetType() == typeof(ProjectTrimBeatPage) &&
                IxrirexConstants.SELECTED_FOR_RECORDING != null)
                {
                    ViewFactory.CreatePage<ProjectsViewModel, Page>();
                    var page = ViewFactory.CreatePage<EditRecordingViewModel, Page>((vm, v) => vm.Init(IxrirexConstants.SELECTED_FOR_RECORDING?.OriginalFeedItem)) as Page;

                    if (!IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.Contains(page))
                    {
                        await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(page);
                    }
                }
            });
        }
        /// <summary>
        /// Same paging rules as the base LoadMore, but the source is GetMediaByUser for
        /// selectedUser.
        /// </summary>
        public override async Task LoadMore(bool loadNew)
        {
            IsBusy = true;
            if (loadNew)
            {
                Beats.Clear();
                IxrirexConstants.AddAll(Beats, await RestClient.GetMediaByUser(selectedUser, FeedLimit, Beats.Count));
            }
            else
            {
                IxrirexConstants.AddAll(Beats, await RestClient.GetMediaByUser(selectedUser, FeedLimit, Beats.Count));
            }
            IsBusy = false;
            if (Beats.Count == 0)
            {
                IsNoDataFoundViewVisible = true;
                IsListViewVisible = false;
            }
            else
            {
                IxrirexConstants.PLAY_LIST = Beats;
                IsNoDataFoundViewVisible = false;
                IsListViewVisible = true;
            }
        }
        /// <summary>
        /// Uses string value equality; passing the same id again leaves changed as it was rather
        /// than clearing it.
        /// </summary>
        public void Init(string userId)
        {
            if (selectedUser != userId)
            {
                changed = true;
            }
            selectedUser = userId;
        }

        #endregion
    }

    /// <summary>
    /// Shows the beats of one channel; OnViewAppearing does not call Init, so selectedChannel holds
    /// whatever the last Init call set, and is null before any call.
    /// </summary>
    public class GenrePageBeatsPageViewModel : BeatsPageViewModel
    {
        #region Fields
        /// <summary>
        /// Passed to GetMediaByChannel in both the first load and LoadMore.
        /// </summary>
        private string selectedChannel { get; set; }
        private bool changed { get; set; }
        #endregion

        #region Methods
        public override void OnViewAppearing()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Fetches when nothing is loaded or when Init switched to a different channel
                // since the last load.
                if (Beats.Count == 0 || changed)
                {
                    if (changed)
                    {
                        // Emptying first removes the previous channel's beats and makes the fetch
                        // start from count 0.
                        Beats.Clear();
                        changed = false;
                    }

                    IsBusy = true;
                    IxrirexConstants.AddAll(Beats, await RestClient.GetMediaByChannel(selectedChannel, FeedLimit, Beats.Count));
                    IsBusy = false;

                    if (Beats.Count == 0)
                    {
                        IsNoDataFoundViewVisible = true;
                        IsListViewVisible = false;
                    }
                    else
                    {
                        IxrirexConstants.PLAY_LIST = Beats;
                        IsNoDataFoundViewVisible = false;
                        IsListViewVisible = true;
                    }
                }
                #region Triggers

                var eventTrigger = new EventTrigger { Event = "ItemAppearing" };

                eventTrigger.Actions.Add(new BeatsPageViewModel.ItemAppearingTrigger());
                Triggers.Add(eventTrigger);

                #endregion
                if (IxrirexConstants.PREVIOUS_PAGE?.GetType() == typeof(ProjectTrimBeatPage) &&
                IxrirexConstants.SELECTED_FOR_RECORDING != null)
                {
                    ViewFactory.CreatePage<ProjectsViewModel, Page>();
                    var page = ViewFactory.CreatePage<EditRecordingViewModel, Page>((vm, v) => vm.Init(IxrirexConstants.SELECTED_FOR_RECORDING?.OriginalFeedItem)) as Page;

                    if (!IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.Contains(page))
                    {
                        await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(page);
                    }
                }
            });
        }
        /// <summary>
        /// Same paging rules as the base LoadMore, with GetMediaByChannel for selectedChannel as
        /// the source.
        /// </summary>
        public override async Task LoadMore(bool loadNew)
        {
            IsBusy = true;
            if (loadNew)
            {
                Beats.Clear();
                IxrirexConstants.AddAll(Beats, await RestClient.GetMediaByChannel(selectedChannel, FeedLimit, Beats.Count));
            }
            else
            {
                IxrirexConstants.AddAll(Beats, await RestClient.GetMediaByChannel(selectedChannel, FeedLimit, Beats.Count));
            }
            IsBusy = false;
            if (Beats.Count == 0)
            {
                IsNoDataFoundViewVisible = true;
                IsListViewVisible = false;
            }
            else
            {
                IxrirexConstants.PLAY_LIST = Beats;
                IsNoDataFoundViewVisible = false;
                IsListViewVisible = true;
            }
        }
        /// <summary>
        /// A different channel marks the selection as changed, so the next appearance clears Beats
        /// and reloads it.
        /// </summary>
        public void Init(string channel)
        {
            if (selectedChannel != channel)
            {
                changed = true;
            }
            selectedChannel = channel;
        }

        #endregion
    }

    /// <summary>
    /// Shows the beats for one hashtag; the selection comes only from Init, which OnViewAppearing
    /// does not call.
    /// </summary>
    public class HashTagBeatsPageBeatsPageViewModel : BeatsPageViewModel
    {
        #region Fields
        private string selectedHashTag { get; set; }
        private bool changed { get; set; }
        #endregion

        #region Methods
        public override void OnViewAppearing()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Fetches when nothing is loaded or when Init switched to a different hashtag
                // since the last load.
                if (Beats.Count == 0 || changed)
                {
                    if (changed)
                    {
                        // Emptying first removes the previous hashtag's beats and makes the fetch
                        // start from count 0.
                        Beats.Clear();
                        changed = false;
                    }

                    IsBusy = true;
                    IxrirexConstants.AddAll(Beats, await RestClient.GetMediaByTag(selectedHashTag, FeedLimit, Beats.Count));
                    IsBusy = false;
                    if (Beats.Count == 0)
                    {
                        IsNoDataFoundViewVisible = true;
                        IsListViewVisible = false;
                    }
                    else
                    {
                        IxrirexConstants.PLAY_LIST = Beats;
                        IsNoDataFoundViewVisible = false;
                        IsListViewVisible = true;
                    }
                }
                #region Triggers

                var eventTrigger = new EventTrigger { Event = "ItemAppearing" };

                eventTrigger.Actions.Add(new BeatsPageViewModel.ItemAppearingTrigger());
                Triggers.Add(eventTrigger);

                #endregion
                if (IxrirexConstants.PREVIOUS_PAGE?.GetType() == typeof(ProjectTrimBeatPage) &&
                IxrirexConstants.SELECTED_FOR_RECORDING != null)
                {
                    ViewFactory.CreatePage<ProjectsViewModel, Page>();
                    var page = ViewFactory.CreatePage<EditRecordingViewModel, Page>((vm, v) => vm.Init(IxrirexConstants.SELECTED_FOR_RECORDING?.OriginalFeedItem)) as Page;

                    if (!IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.NavigationStack.Contains(page))
                    {
                        await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(page);
                    }
                }
            });
        }
        /// <summary>
        /// Same paging rules as the base LoadMore, with GetMediaByTag for selectedHashTag as the
        /// source.
        /// </summary>
        public override async Task LoadMore(bool loadNew)
        {
            IsBusy = true;
            if (loadNew)
            {
                Beats.Clear();
                IxrirexConstants.AddAll(Beats, await RestClient.GetMediaByTag(selectedHashTag, FeedLimit, Beats.Count));
            }
            else
            {
                IxrirexConstants.AddAll(Beats, await RestClient.GetMediaByTag(selectedHashTag, FeedLimit, Beats.Count));
            }
            IsBusy = false;
            if (Beats.Count == 0)
            {
                IsNoDataFoundViewVisible = true;
                IsListViewVisible = false;
            }
            else
            {
                IxrirexConstants.PLAY_LIST = Beats;
                IsNoDataFoundViewVisible = false;
                IsListViewVisible = true;
            }
        }
        /// <summary>
        /// A different hashtag marks the selection as changed, so the next appearance clears Beats
        /// and reloads it.
        /// </summary>
        public void Init(string currentHashTag)
        {
            if (selectedHashTag != currentHashTag)
            {
                changed = true;
            }
            selectedHashTag = currentHashTag;
        }

        #endregion
    }
}
