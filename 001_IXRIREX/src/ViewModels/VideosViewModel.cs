/*
 * Holds the state behind a video grid: the Videos collection, two flags that choose between the
 * list and the empty-state view, and a command that opens a preview page for a tapped video. It
 * listens on the messaging center for deleted and updated videos, so the list follows changes made
 * elsewhere. The genre subclass takes a channel through Init and reloads that channel's videos
 * from the REST client each time its view appears.
 */
using System;
using XLabs.Forms.Mvvm;
using TwinTechs.Example;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace IXRIREX
{
	public class VideosViewModel : ViewModel
	{
		public ObservableCollection<Song> Videos 
		{
			get { return _Videos;}
			set { SetProperty(ref _Videos, value, "Videos"); }
		}

		public ObservableCollection<TriggerBase> Triggers 
		{
			get { return _triggers;}
			set { SetProperty(ref _triggers, value, "Triggers");}
		}

		public bool IsNoDataFoundViewVisible 
		{
			get { return _IsNoDataFoundViewVisible;}
			set { SetProperty(ref _IsNoDataFoundViewVisible, value, "IsNoDataFoundViewVisible"); }
		}

		bool _IsListViewVisible;
		public bool IsListViewVisible 
		{
			get { return _IsListViewVisible;}
			set { SetProperty(ref _IsListViewVisible, value, "IsListViewVisible");}
		}

		/// <summary>
		/// Each read builds a new command. Running it pushes a ProfileVideoPreviewPage whose view
		/// model gets the tapped Song as Project.
		/// </summary>
		public Command<Song> ViewVideoCommand
		{
			get
			{
				return new Command<Song>(async (Song project) =>
				{
					IxrirexConstants.CheckAndRemovePageIfExists(typeof(ProfileVideoPreviewPage));
					await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<ProfileVideoPreviewPageViewModel, Page>((vm, page) =>
					{
							vm.Project = project;
					}) as Page);
				});
			}
		}

		public IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
		private ObservableCollection<Song> _Videos = new ObservableCollection<Song>();
		private ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();
		private bool _IsNoDataFoundViewVisible = true;
		/// <summary>
		/// Static, so every instance shares it. When several view models get the same deletion
		/// message, only the first to see that Song object pops the navigation page, and all of
		/// them remove it. Example: two grids open and one "video-deleted" for video A gives one
		/// pop, and A is removed from both.
		/// </summary>
		private static Song _lastDeletedVideo;

		public VideosViewModel()
		{
			MessagingCenter.Subscribe<MessagingPage, Song>(IxrirexConstants.MESSAGE_PAGE, "video-deleted", (sender, video) =>
			{
				if (!ReferenceEquals(_lastDeletedVideo, video))
				{
					_lastDeletedVideo = video;
					IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
				}
				Videos.Remove(video);
			});

			MessagingCenter.Subscribe<MessagingPage, Song>(IxrirexConstants.MESSAGE_PAGE, "video-updated", (sender, video) =>
			{
				// Matched by Id rather than by reference, so an updated copy of a video still
				// updates the item in the list. Only Published is copied over.
				if (Videos.FirstOrDefault(Video => Video.Id == video.Id) != null)
				{
					Videos.FirstOrDefault(Video => Video.Id == video.Id).Published = video.Published;
				}
			});
		}
        
        public async override void OnViewAppearing()
		{
			
			EventTrigger itemAppearedTrigger = new EventTrigger();
			itemAppearedTrigger.Event = "ItemAppearing";
			itemAppearedTrigger.Actions.Add(new ItemAppearingTrigger());
			Triggers.Add(itemAppearedTrigger);
			// The collection is emptied before the count check, so on appearing the empty-state
			// view is shown and the list is hidden.
			Videos.Clear();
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
		}

		public override void OnViewDisappearing()
		{
			
		}

		private class ItemAppearingTrigger : TriggerAction<IxrirexListView>
		{
			protected override void Invoke(IxrirexListView sender)
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					
				});
			}
		}
	}

	public class GenrePageVideosPageViewModel : VideosViewModel
	{
		private string Channel { get; set; }

		/// <summary>
		/// Call this before the view appears, because OnViewAppearing uses Channel for its request.
		/// </summary>
		public void Init(string channel)
		{
			this.Channel = channel;
		}

		public async override void OnViewAppearing()
		{
			// Clearing first makes the next check pass, so every appearance fetches the first page
			// again (offset 0, up to VideoSongsFeedLimit items) instead of appending. IsBusy is
			// set to true for the duration of the request.
			Videos.Clear();
			if (Videos.Count == 0)
			{
				IsBusy = true;
                IxrirexConstants.AddAll(Videos, await RestClient.GetSongsByChannel(Channel, IxrirexConstants.VideoSongsFeedLimit, 0, true, false, false));
				IsBusy = false;
			}
			// Decided after the fetch: an empty result shows the empty-state view, and anything
			// else shows the grid.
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
		}
	}
}
