using System.Collections.ObjectModel;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace IXRIREX
{
	/// <summary>
	/// The channels listed by ChannelPage (each opens its GenrePage).
	/// </summary>
	public class ChannelViewModel : ViewModel
	{
		readonly IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

		private ObservableCollection<Channel> _channels = new ObservableCollection<Channel>();
		public ObservableCollection<Channel> Channels
		{
			get { return _channels; }
			set { SetProperty(ref _channels, value); }
		}

		/// <summary>
		/// Channels are loaded once. Later appearances keep the list, but if the fetch returned
		/// nothing, the next appearance tries again.
		/// </summary>
		public override async void OnViewAppearing()
		{
			if (Channels.Count == 0 && !IsBusy) // not while the first appearing still loads them
			{
				IsBusy = true;
				IxrirexConstants.AddAll(Channels, await RestClient.GetChannels());
				IsBusy = false;
			}
		}
	}
}
