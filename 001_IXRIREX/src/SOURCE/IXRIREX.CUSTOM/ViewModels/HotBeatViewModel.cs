/*
 * Supplies the Hot Beats screen's data and navigation. On its first appearance it fills Beats with
 * one 20-item batch and stores that collection in IxrirexConstants.PLAY_LIST. LoadMore either
 * reloads the collection or appends the next batch, using the current count as the offset. It also
 * publishes the collection again afterwards. Commands pop the navigation page or push a detail
 * page for a tapped beat.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using System.Linq;

namespace IXRIREX
{
    public class HotBeatViewModel : ViewModel
    {
        /// <summary>
        /// The REST client is resolved once, when the view model is created.
        /// </summary>
        IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        /// <summary>
        /// This is the batch size for every request. Beats.Count is passed as the offset.
        /// </summary>
        int FeedLimit = 20;

        public ObservableCollection<FeedItem> Beats
        {
            get { return this._Beats; }
            set { this.SetProperty(ref this._Beats, value, "Beats"); }
        }
        ObservableCollection<FeedItem> _Beats = new ObservableCollection<FeedItem>();

        public ObservableCollection<TriggerBase> Triggers
        {
            get { return this._triggers; }
            set { this.SetProperty(ref this._triggers, value, "Triggers"); }
        }
        ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();


        public override async void OnViewAppearing()
        {
            // Beats is fetched only while it is empty, so returning to the page keeps the loaded
            // items. The offset passed here is 0.
            if (Beats.Count == 0)
            {
                IsBusy = true;
                IxrirexConstants.AddAll(Beats, await RestClient.GetHotBeats(FeedLimit, Beats.Count));
                IsBusy = false;

                // PLAY_LIST is given this same collection instance, so items added to Beats later
                // are visible through it.
                IxrirexConstants.PLAY_LIST = Beats;
            }

            // A new trigger is created and added on every appearance.
            var itemAppearingTrigger = new EventTrigger
            {
                Event = "ItemAppearing"
            };

            itemAppearingTrigger.Actions.Add(new ItemAppearingTrigger());

            Triggers.Add(itemAppearingTrigger);
        }

        public override void OnViewDisappearing()
        {
        }

        public async Task LoadMore(bool loadNew)
        {
            IsBusy = true;
            // With loadNew, the collection is cleared first, so the request starts at offset 0.
            // Otherwise it continues from the current count: with 20 items loaded, it asks for 20
            // more starting at 20.
            if (loadNew)
            {
                Beats.Clear();
                IxrirexConstants.AddAll(Beats, await RestClient.GetFeedItems(FeedLimit, Beats.Count, null));
            }
            else
            {
                IxrirexConstants.AddAll(Beats, await RestClient.GetFeedItems(FeedLimit, Beats.Count, null));
            }

            IsBusy = false;

            IxrirexConstants.PLAY_LIST = Beats;
        }

        class ItemAppearingTrigger : TriggerAction<IxrirexListView>
        {
            protected override void Invoke(IxrirexListView sender)
            {
                Device.BeginInvokeOnMainThread(() =>
                    {
                    });
            }
        }

        public Command BackCommand
        {
            get
            {
                // Each read of the property creates a new Command. Running it pops the top page of
                // the shared navigation page.
                return new Command(
                    async () =>
                    {
                        await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
                    });
            }
        }

        public Command<FeedItem> BeatTappedCommand
        {
            get
            {
                return new Command<FeedItem>(async (FeedItem Item) =>
                {
                    // CheckAndRemovePageIfExists is called with the detail page's type before a
                    // new detail page is pushed.
                    IxrirexConstants.CheckAndRemovePageIfExists(typeof(BeatsDetailPage));
                    await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<BeatsDetailViewModel, Page>(
                        (vm, v) =>
                        {
                            vm.Init(Item);
                        }) as Page);
                });
            }
        }
    }
}
