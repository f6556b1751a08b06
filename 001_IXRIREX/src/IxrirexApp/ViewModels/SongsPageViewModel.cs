/*
 * Base view model for a paged song feed. OnViewAppearing registers an ItemAppearing trigger and
 * loads the first FeedLimit songs when the list is empty. LoadMore restarts or appends a page
 * using the current count as the offset. Both paths then set the empty-state and list visibility
 * flags. The constructor listens for a "song-image-selected" stream: it uploads the image, saves
 * it onto SelectedSongForOptions, and copies the server's image onto the matching song in Songs.
 * ShowOptions is a static action sheet for reporting a song, sharing, or blocking its producer.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Ioc;
using System.Collections.ObjectModel;
using XLabs.Data;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Acr.UserDialogs;

namespace IXRIREX
{
	public class SongsPageViewModel : ViewModel
	{
		/// <summary>
		/// The list starts hidden and the empty view visible, until a load finds songs.
		/// </summary>
		protected bool _IsListViewVisible = false;

		protected IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient> ();

		/// <summary>
		/// Page size passed as the limit on every song fetch.
		/// </summary>
		protected int FeedLimit = 10;

		private ObservableCollection<Song> _Songs = new ObservableCollection<Song> ();
		private ObservableCollection<TriggerBase> _triggers = new ObservableCollection<TriggerBase> ();

		public SongsPageViewModel ()
		{
			// The handler reads SelectedSongForOptions when the message arrives, so it must
			// already point at the song to update.
			MessagingCenter.Subscribe<MessagingPage, Stream> (this, "song-image-selected", async (sender, stream) => {
				UserDialogs.Instance.ShowLoading ("updating song...");

				string fileToSave = null;
				try {
				// The stream is written to a randomly named file through the platform gallery
				// service, because UploadImage takes a MediaFile path. The path is kept so the
				// finally block can delete it.
				fileToSave = DependencyService.Get<IGalleryImageService> ().SaveFile (stream, Path.GetRandomFileName ());

				Song selectedSong = SelectedSongForOptions;

				MediaImage image = await RestClient.UploadImage (new Plugin.Media.Abstractions.MediaFile (fileToSave, null, null, null));

				selectedSong.ProjectImage = image;

				Project project = await RestClient.SaveProject (SelectedSongForOptions);

				// The saved project's image is copied onto the song in Songs with the same Id, so
				// the visible list updates without a reload.
				var found = Songs.FirstOrDefault ((Song Song) => {
					return Song.Id == SelectedSongForOptions.Id;
				});

				if (found != null) {
					Songs.FirstOrDefault ((Song Song) => {
						return Song.Id == SelectedSongForOptions.Id;
					}).ProjectImage = project.ProjectImage;
				}

				} catch (Exception) {
				} finally {
					// fileToSave stays null if SaveFile threw, and the delete is then skipped. Any
					// exception in the try block is swallowed, and the loading dialog is always
					// hidden.
					if (fileToSave != null) {
						DependencyService.Get<IGalleryImageService> ().DeleteFile (fileToSave);
					}

					UserDialogs.Instance.HideLoading ();
				}
			});
		}

		public ObservableCollection<Song> Songs {
			get { return _Songs; }
			set { SetProperty (ref _Songs, value); }
		}

		public ObservableCollection<TriggerBase> Triggers {
			get { return this._triggers; }
			set { SetProperty (ref this._triggers, value); }
		}

		protected bool _IsNoDataFoundViewVisible = true;

		public bool IsNoDataFoundViewVisible {
			get { return this._IsNoDataFoundViewVisible; }
			set { SetProperty (ref this._IsNoDataFoundViewVisible, value); }
		}

		public bool IsListViewVisible {
			get { return _IsListViewVisible; }
			set { SetProperty (ref _IsListViewVisible, value); }
		}

		/// <summary>
		/// Read by the song-image-selected handler. Nothing in this class assigns it.
		/// </summary>
		public Song SelectedSongForOptions { get; set; }

		class ItemAppearingTrigger:TriggerAction<IxrirexListView> {

			protected override void Invoke (IxrirexListView sender)
			{
				Device.BeginInvokeOnMainThread (async () => {

				});
			}
		}

		public Command<Song> SongTappedCommand {
			get { return new Command<Song> (async(Song obj) => {
				await Application.Current.MainPage.DisplayAlert("", "Coming Soon!", "OK");
			}); }
		}

		/// <summary>
		/// Static so it can be called without a view model instance, which is why it resolves its
		/// own REST client. "Report" is the destructive button, and "Share" and "Block User" are
		/// the other choices.
		/// </summary>
		public static async void ShowOptions(Song song){

			IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient> ();

			string option = await UserDialogs.Instance.ActionSheetAsync(null, "Cancel", "Report", null, new string[] {"Share","Block User"});

			// Choosing "Cancel" matches no branch and does nothing.
			if (option.Equals ("Report")) {
				await RestClient.ReportMedia (song?.Id);
				IxrirexConstants.Toast (ToastType.WARN, song.Title + " Reported!", 2);
			} else if (option.Equals ("Share")) {
				try {
					// Any exception from the share sheet is caught and ignored.
					await CrossShare.Current.Share(new ShareMessage {
						Text = "Hey, come rap on this 🔥 beat with me! http://share.example/app ",
						Title = "Studio Rap Maker",
						Url = "http://share.example/app"
					});						
				} catch (Exception) {} 
				
			} else if (option.Equals ("Block User")) {
				// Blocks the song's producer by Id. The toast shows the producer's nickname.
				await RestClient.BlockUser (song?.Producer?.Id);
				IxrirexConstants.Toast (ToastType.WARN, song.Producer?.NickName + " Blocked!", 2);
			}

		}

		public override async void OnViewAppearing(){
			
			var trigger = new EventTrigger ();
			trigger.Event = "ItemAppearing";
			trigger.Actions.Add(new ItemAppearingTrigger());
			Triggers.Add (trigger);

			// Songs are fetched only while the list is empty, so returning to the page keeps what
			// is loaded. The offset passed is therefore 0.
			if (Songs.Count == 0) {

				IsBusy = true;
				IxrirexConstants.AddAll(Songs, await RestClient.GetSongs (FeedLimit, Songs.Count, false, false));
				IsBusy = false;
			}

			if (Songs.Count == 0) {
				IsNoDataFoundViewVisible = true;
				IsListViewVisible = false;
			} else {
				IsNoDataFoundViewVisible = false;
				IsListViewVisible = true;
			}
		}

		/// <summary>
		/// Both branches make the same GetSongs call and differ only in clearing first. With
		/// loadNew true, the count after clearing is 0, so the first page is fetched again. With
		/// loadNew false and 20 songs loaded, 10 more are requested starting at offset 20.
		/// </summary>
		public virtual async Task LoadMore(bool loadNew)
		{

			this.IsBusy = true;

			if (loadNew) {
				Songs.Clear();
				IxrirexConstants.AddAll(Songs, await RestClient.GetSongs (FeedLimit, Songs.Count, false, false));
			} else {
				IxrirexConstants.AddAll(Songs, await RestClient.GetSongs (FeedLimit, Songs.Count, false, false));
			}

			this.IsBusy = false;

			if (Songs.Count == 0) {
				IsNoDataFoundViewVisible = true;
				IsListViewVisible = false;
			} else {
				IsNoDataFoundViewVisible = false;
				IsListViewVisible = true;
			}
		}

		public override void OnViewDisappearing(){
		}
	}
}
