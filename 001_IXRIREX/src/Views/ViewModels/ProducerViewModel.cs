/*
 * Supplies the producer list and back navigation for the producers screen, loading up to 20 top
 * producers from the REST client the first time the view appears.
 */
using System;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using TwinTechs;
using System.Collections.ObjectModel;

namespace IXRIREX
{
	public class ProducerViewModel : ViewModel
	{
		private IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();

		private int FeedLimit = 20;
		private ObservableCollection<User> _Producers = new ObservableCollection<User>();
		public ObservableCollection<User> Producers
		{
			get { return _Producers; }
			set { SetProperty(ref _Producers, value); }
		}

		private ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();
		public ObservableCollection<TriggerBase> Triggers
		{
			get { return _triggers; }
			set { SetProperty(ref _triggers, value); }
		}

		public ProducerViewModel()
		{}
         
		public override async void OnViewAppearing()
		{
			// Loads only while the list is empty, so returning to the page keeps the items already
			// loaded. The offset, Producers.Count, is 0 here, so the first page is fetched and
			// added into the existing collection.
			if (Producers.Count == 0)
			{
				IsBusy = true;
				IxrirexConstants.AddAll(Producers, await RestClient.GetTopProducers(FeedLimit, Producers.Count));
				IsBusy = false;
			}
		}

		public override void OnViewDisappearing()
		{}
                     
		public Command BackCommand
		{
			get
			{
				// A new Command is built on every get; it pops the shared navigation page.
				return new Command(async () =>
				{
					await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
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
