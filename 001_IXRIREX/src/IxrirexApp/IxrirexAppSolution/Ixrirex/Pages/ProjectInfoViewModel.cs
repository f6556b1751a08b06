/*
 * Edits one project's title, cover image and collaborators, then saves it privately or publishes
 * it. Init must run before either command, because both read Project without a null check.
 * SelectImageCommand stores a picked or captured photo in Photo and shows a preview through
 * ProjectImage. SaveProjectInfoCommand uploads Photo if one is set, saves the project through the
 * REST client, copies the returned id and parts back into the same Project object, and pops the
 * page. PublishProjectCommand does the same save, then mixes the parts into one audio file,
 * uploads it as the song, saves again as published and pushes the promote page.
 */
using System;
using System.Linq;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace IXRIREX
{
	public class ProjectInfoViewModel : global::XLabs.Forms.Mvvm.ViewModel
	{
		private Project _project;
		public Project Project{ get{ return _project; } set{ SetProperty(ref _project, value); } }

		/// <summary>
		/// Both services are resolved once per view model instance, when its fields initialise, and
		/// are shared by every command below.
		/// </summary>
		IIxrirexRestClient RestClient = global::Xamarin.Forms.DependencyService.Get<IIxrirexRestClient>();
		IAudioMixService AudioMixService = global::Xamarin.Forms.DependencyService.Get<IAudioMixService>();
		private ImageSource _ProjectImage;
		private bool _showImageText = true;
		private Plugin.Media.Abstractions.MediaFile _photo;
		private System.Collections.ObjectModel.ObservableCollection<User> _CollaboratorsList = new System.Collections.ObjectModel.ObservableCollection<User>();
		private System.Collections.ObjectModel.ObservableCollection<User> _SelectedCollaboratorsList = new System.Collections.ObjectModel.ObservableCollection<User>();
		public ImageSource ProjectImage {
			get {
				return _ProjectImage;
			}

			set {
				// ShowImageText is true only for a FileImageSource whose File is blank, such as
				// the one Init builds from string.Empty through ImageSource's implicit string
				// conversion. A null value, a stream preview from SelectImageCommand, or a
				// non-blank file all hide the text.
				if (value != null && typeof(FileImageSource).Equals(value.GetType ()) && string.IsNullOrWhiteSpace (((FileImageSource)value).File)){
					ShowImageText = true;
				}else{
					ShowImageText = false;
				}

				SetProperty(ref _ProjectImage, value);
			}
		}
		public bool ShowImageText {
			get {
				return _showImageText;
			}

			set {
				SetProperty(ref _showImageText, value);
			}
		}
		public Plugin.Media.Abstractions.MediaFile Photo {
			get {
				return _photo;
			}

			set {
				SetProperty(ref _photo, value);
			}
		}
		public System.Collections.ObjectModel.ObservableCollection<User> CollaboratorsList {
			get {
				return _CollaboratorsList;
			}

			set {
				SetProperty(ref _CollaboratorsList, value);
			}
		}
		public System.Collections.ObjectModel.ObservableCollection<User> SelectedCollaboratorsList {
			get {
				return _SelectedCollaboratorsList;
			}

			set {
				SetProperty(ref _SelectedCollaboratorsList, value);
			}
		}
		/// <summary>
		/// A null argument gives a fresh Project, so Project is never null afterwards. A project
		/// with an image shows its URL at width 320; otherwise the blank file source turns the
		/// placeholder text on.
		/// </summary>
		public void Init(Project project = null) {
			this.Project = project;
			if (this.Project == null) {
				this.Project = new Project ();
			}
			if ( this.Project.ProjectImage != null) {
				ProjectImage = (ImageSource)IxrirexConstants.ToImageUrl (this.Project.ProjectImage.Filename, 320);
			}else{
				ProjectImage = (ImageSource)string.Empty;
			}


		}
		public ProjectInfoViewModel ()
		{

		}
		public global::Xamarin.Forms.Command SaveProjectInfoCommand
		{
			get
			{
				// Each read of the property builds a new Command. The work is posted to the main
				// thread because it shows dialogs, sets bound properties and navigates.
				return new Command(() => {
					Xamarin.Forms.Device.BeginInvokeOnMainThread (async () =>
					{
						// The title check comes first, so a blank title uploads and saves nothing
						// and the page stays open.
						if(string.IsNullOrWhiteSpace (Project.Title)) {
							Acr.UserDialogs.UserDialogs.Instance.Alert ("Title Required", null, null);
							return;
						}
						// Photo is set only by SelectImageCommand. After the upload, the preview
						// switches from the local stream to the uploaded file's URL.
						if ( Photo != null ) {
							Acr.UserDialogs.UserDialogs.Instance.ShowLoading ("Updating project...");
							Project.ProjectImage = await RestClient.UploadImage (Photo);
							ProjectImage = IxrirexConstants.ToImageUrl (Project.ProjectImage.Filename, 320);
							Acr.UserDialogs.UserDialogs.Instance.HideLoading ();
						}
						Project.MediaId = Project.Parts == null ? null : IxrirexConstants.GetMediaId (Project.Parts);
						var result = await RestClient.SaveProject (Project);
						// The id and parts are written into the existing Project object. The parts
						// collection is emptied and refilled rather than replaced, so anything
						// holding that same collection sees the server's parts.
						Project.Id = result.Id;
						Project.Parts.Clear ();
						IxrirexConstants.AddAll<ProjectPart> (Project.Parts, result.Parts);
						await Navigation.PopAsync(true);
					});
				});
			}
		}
		public Command PublishProjectCommand
		{
			get
			{
				return new Command(() => {
					Xamarin.Forms.Device.BeginInvokeOnMainThread (async () =>
					{
						if(string.IsNullOrWhiteSpace (Project.Title)) {
							Acr.UserDialogs.UserDialogs.Instance.Alert ("Title Required", null, null);
							return;
						}
						if ( Photo != null ) {
							Acr.UserDialogs.UserDialogs.Instance.ShowLoading ("Updating project...");
							// This CachedImage is never shown. Loading Photo.Path into it raises
							// Success with the image's original size, which becomes the
							// MediaImage's Width and Height before upload. The
							// TaskCompletionSource holds the command until Success or Error fires.
							// On Error the upload is skipped and Project keeps its previous image,
							// and the loading overlay is hidden in both branches.
							CachedImage image = new CachedImage ();
							image.WidthRequest = 300;
							image.HeightRequest = 300;
							image.DownsampleToViewSize = true;
							var imageSet = new System.Threading.Tasks.TaskCompletionSource<bool> ();
							image.Success += async (object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e) => {
								var newImage = new MediaImage(await RestClient.UploadFile(Photo.Path));
								newImage.Width = e.ImageInformation.OriginalWidth;
								newImage.Height = e.ImageInformation.OriginalHeight;
								Project.ProjectImage = newImage;
								ProjectImage = IxrirexConstants.ToImageUrl (Project.ProjectImage.Filename, 320);
								Acr.UserDialogs.UserDialogs.Instance.HideLoading ();
								imageSet.SetResult (true);
							};
							image.Error += (object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e) => {
								Acr.UserDialogs.UserDialogs.Instance.HideLoading ();
								imageSet.SetResult (false);
							};
							image.Source = Photo.Path;
							await imageSet.Task;
						}
						// The first save supplies the id and the server's parts. The mix is built
						// from those parts, and the second save stores the uploaded song,
						// Published = true, IsVideo = false and the MediaId.
						var result = await RestClient.SaveProject (Project);
						Project.Id = result.Id;
						Project.Parts.Clear ();
						IxrirexConstants.AddAll<ProjectPart> (Project.Parts, result.Parts);
						var mixedFile = await AudioMixService.Mix ( Project.Parts.ToList());
						Project.Song = await RestClient.UploadMedia(new Plugin.Media.Abstractions.MediaFile(mixedFile, null));
						Project.Published = true;
						Project.IsVideo = false;
						Project.MediaId = Project.Parts == null ? null : IxrirexConstants.GetMediaId (Project.Parts);
						result = await RestClient.SaveProject (Project);
						// The promote page is pushed on the app-wide navigation page, not on this
						// view model's Navigation.
						await IxrirexConstants.IXRIREX_NAV_PAGE.Navigation.PushAsync (XLabs.Forms.Mvvm.ViewFactory.CreatePage<PromoteSongPageViewModel, Page>() as Page);
					});

				});
			}
		}
		#region Triggers and Behaviors
		private System.Collections.ObjectModel.ObservableCollection<TriggerBase> _triggers = new System.Collections.ObjectModel.ObservableCollection<TriggerBase>();
		public System.Collections.ObjectModel.ObservableCollection<TriggerBase> Triggers { get { return _triggers; } set { SetProperty (ref _triggers, value); }}
		#endregion

		public Command BackCommand
		{
			get
			{
				return new Command(async () => {
					await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync ();
				});
			}
		}
		public Command SelectImageCommand
		{
			get
			{
				return new Command(async () => {
					// The returned string is matched against the button labels exactly. "Cancel"
					// matches no branch, so nothing changes.
					string choice = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Add Project Image", "Cancel", null,"Remove Current Image","Take Photo", "Choose from Library");

					if (choice.Equals("Remove Current Image"))
					{
						// An empty string becomes a blank FileImageSource, which turns
						// ShowImageText on. Clearing Photo means a later save uploads nothing.
						ProjectImage = string.Empty;
						Photo = null;
					}
					else if (choice.Equals("Take Photo"))
					{
						if (Plugin.Media.CrossMedia.Current.IsCameraAvailable)
						{
							Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
							{
								if (Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
								{
									var photo = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions { Directory = "IxrirexImages" });
									if (photo != null)
									{
										Photo = photo;
										// The factory calls photo.GetStream each time the image
										// source loads, so the preview reads the picked file
										// directly.
										ProjectImage = ImageSource.FromStream(() =>
										{
											return photo.GetStream();
										});
									}
								}
								else
								{
									await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "Un-Supported", "OK");
								}
							});
						}
						else
						{
							await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Warning", "Camera not available", "OK");
						}
					}
					else if (choice.Equals("Choose from Library"))
					{
						Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
						{
							if (Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
							{
								var photo = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(null);
								if (photo != null)
								{
									Photo = photo;
									ProjectImage = ImageSource.FromStream(() =>
										{
											return photo.GetStream();
										});
								}
							}
							else
							{
								await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "Un-Supported", "OK");
							}
						});
					}


				});
			}
		}

		public  override async void OnViewAppearing()
		{

			// The collaborator lists are filled only while empty, so showing the page again does
			// not add duplicates.
			if(CollaboratorsList.Count == 0)
			{
				IxrirexConstants.AddAll<User>(CollaboratorsList, IxrirexConstants.AddCollaborators());
			}
			if(SelectedCollaboratorsList.Count == 0)
			{
				IxrirexConstants.AddAll<User>(SelectedCollaboratorsList, IxrirexConstants.AddSelectedCollaborators());
			}


			#region Triggers and Behaviors
			// This block runs on every appearance, so each one appends another EventTrigger to
			// Triggers.
			var trigger5 = new EventTrigger { Event = "ItemAppearing" };
			trigger5.Actions.Add(new ItemAppearingTrigger());
			Triggers.Add(trigger5);
			#endregion
		}
		public override void OnViewDisappearing()
		{

		}

		private class ItemAppearingTrigger : TriggerAction<IXRIREX.IxrirexListView>
		{
			protected override void Invoke(IXRIREX.IxrirexListView sender)
			{
			}
		}
	}
}
