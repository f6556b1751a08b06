using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
	/// <summary>
	/// The videos (songs with video) shown by VideoDetailsPage, a page of FeedLimit at a time.
	/// </summary>
	public class VideoDetailsViewModel : ViewModel
	{
		protected IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

		protected int FeedLimit = 10;

		/// <summary>Whether only songs with a video are loaded.</summary>
		protected bool OnlyVideo = true;

		ObservableCollection<Song> _Videos = new ObservableCollection<Song>();
		public ObservableCollection<Song> Videos
		{
			get { return _Videos; }
			set { SetProperty(ref _Videos, value); }
		}

		public override async void OnViewAppearing()
		{
			if (Videos.Count == 0)
			{
				await LoadMore(true);
			}
		}

		public virtual async Task LoadMore(bool loadNew)
		{
			IsBusy = true;
			if (loadNew)
			{
				Videos.Clear();
			}
			IxrirexConstants.AddAll(Videos, await RestClient.GetSongs(FeedLimit, Videos.Count, OnlyVideo));
			IsBusy = false;
		}
	}
}
