using Message.Plugin.Abstractions;
using Plugin.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TwinTechs;
using TwinTechs.Extensions;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

using static IXRIREX.IxrirexConstants;
using Acr.UserDialogs;
using Plugin.Share.Abstractions;

namespace IXRIREX
{
    public class TopSongViewModel : ViewModel
    {
		protected bool _IsListViewVisible = false;

        protected IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
        protected int FeedLimit = 20;
        ObservableCollection<Song> _Songs = new ObservableCollection<Song>();

        protected bool _IsNoDataFoundViewVisible = true;

        ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase>();

        public TopSongViewModel()
        {
        }

        public ObservableCollection<Song> Songs
        {
            get { return _Songs; }
            set { SetProperty(ref _Songs, value); }
        }

        public bool IsNoDataFoundViewVisible
        {
            get { return _IsNoDataFoundViewVisible; }
            set { SetProperty(ref _IsNoDataFoundViewVisible, value); }
        }

        public bool IsListViewVisible
        {
            get { return _IsListViewVisible; }
            set { SetProperty(ref _IsListViewVisible, value); }
        }

        public ObservableCollection<TriggerBase> Triggers
        {
            get { return _triggers; }
            set { SetProperty(ref _triggers, value); }
        }

        public Command BackCommand => new Command(async () =>
        {
            await IXRIREX_NAV_PAGE.PopAsync();
        });

        public Command<Song> SongTappedCommand => new Command<Song>(async (Song obj) =>
        {
            // Skip if the top most page is already beats detail
            if (IXRIREX_NAV_PAGE.CurrentPage.GetType() == typeof(BeatsDetailPage))
            {
                return;
            }
            // Remove any beats detail page present
            CheckAndRemovePageIfExists(typeof(BeatsDetailPage));

            // Launch
            await IXRIREX_NAV_PAGE.Navigation.PushAsync(ViewFactory.CreatePage<BeatsDetailViewModel,Page>(
                (vm, page) =>
                {
                    vm.Item = obj == null ? null : Converter.ToFeedItemFromSong(obj);
                }) as Page);
        });

        public override async void OnViewAppearing()
        {
            if (Songs.Count == 0)
            {
                IsBusy = true;
                AddAll(Songs, await RestClient.GetSongs(FeedLimit, Songs.Count));
                IsBusy = false;
            }

            if (Songs.Count == 0)
            {
                IsNoDataFoundViewVisible = true;
                IsListViewVisible = false;
            }
            else
            {
                IsNoDataFoundViewVisible = false;
                IsListViewVisible = true;
            }

			var trigger = new EventTrigger();
			trigger.Event = "ItemAppearing";
			trigger.Actions.Add(new ItemAppearingTrigger());
			Triggers.Add(trigger);
		}

        public override void OnViewDisappearing()
        {
            
        }

		public async void ShowOptions(Song song)
		{
			try
			{
				var arguments = await UserDialogs.Instance.ActionSheetAsync(null, "Cancel", "Delete", null,
				  "Feature A Friend", "Make Song Public", "Edit Photo", "Rename Song");

				if (arguments.Equals("Delete"))
				{
                    if (await UserDialogs.Instance.ConfirmAsync("Delete Song", "Are you sure?", "Delete", "Cancel"))
						Songs.Remove(song);
				}
				else if (arguments.Equals("Feature A Friend"))
				{
					try
					{
						await Plugin.Share.CrossShare.Current.Share(new ShareMessage
						{
							Text = "Hey, come rap on this ﻿🔥 beat with me! http://bit.ly/rapstudio ",
							Title = "Beatlab Rap Maker",
							Url = "http://bit.ly/rapstudio"
						});
					}
					catch (Exception)
					{

					}
				}
				else if (arguments.Equals("Make Song Public"))
				{

				}
				else if(arguments.Equals("Edit Photo"))
				{
                    await IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<SelectPhotoPageViewModel, Page>() as Page);
				}
				else if (arguments.Equals("Rename Song"))
				{
					var recordingTrack = Songs.FirstOrDefault(Song => Song.Id == song.Id);
					PromptConfig prompt = new PromptConfig();
					prompt.InputType = InputType.Default;
                    prompt.SetText(song.Title);
					prompt.Title = "Rename song";
					prompt.OkText = "Save";
					prompt.CancelText = "Cancel";
					prompt.Placeholder = "Enter song name";
                    prompt.OnTextChanged = (args) =>
                    {
                        if (args.Value.Length < 1)
                            args.IsValid = false;
                    };

					var result = await UserDialogs.Instance.PromptAsync(prompt);

					if (result.Ok && !string.IsNullOrWhiteSpace(result.Text))
					{
						if (recordingTrack != null)
						{
							Songs.FirstOrDefault(Song => Song.Id == song.Id).Title = result.Text;
						}
					}
				}
			}
			catch (Exception)
			{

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
