/*
 * Exposes a bindable FeedItems collection, which is null until one is assigned, and resolves the
 * REST client from DependencyService when the view model is constructed.
 */
using System.Collections.ObjectModel;

using Splat;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using Acr.UserDialogs;
using System.Reactive.Linq;
using FFImageLoading.Transformations;

namespace IXRIREX
{
    public class HomeViewModel : ViewModel
    {
        private ObservableCollection<FeedItem> _feedItems;
        public ObservableCollection<FeedItem> FeedItems
        {
            get { return _feedItems; }
            // Assigning a new collection raises FeedItems so bound lists re-read it; changes
            // inside the collection are reported by ObservableCollection itself.
            set { SetProperty(ref _feedItems, value, "FeedItems"); }
        }

        private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

        public HomeViewModel() { }

        public void reload()
        {

        }

        public override void OnViewAppearing()
        {

        }
    }
}
