/*
 * Builds a recording project from a beat slot and recorded parts, records from the microphone, and
 * plays the parts through the media player shared with the now-playing view model. Init must run
 * first: it takes the player, sets the color palette and shapes Items so that a beat slot comes
 * first and an "Add Vocals" placeholder comes last, a shape that later methods rely on. Record
 * starts and stops recording in turn, and the stopped file's path in RecordedPath is attached by
 * AddItem to a new part placed before the first Vocals item. Playback turns every non-Vocals part
 * into a track of one media file, RewindCommand plays a single mixed file instead, and SaveCommand
 * sends Items to the REST client as the project's parts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Diagnostics;
using System.Linq;
using Acr.UserDialogs;
using System.Collections.ObjectModel;
using XLabs.Forms.Mvvm;
using TwinTechs.Example;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Implementations;
using Plugin.MediaManager.Abstractions.EventArguments;
using Plugin.MediaManager;
using FFImageLoading.Svg.Forms;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.Messaging;
using Microsoft.AppCenter.Crashes;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Share;
using Plugin.Share.Abstractions;

namespace IXRIREX
{
	public class EditRecordingViewModel : ViewModel
	{
		/// <summary>
		/// Static, so the palette is shared by every instance; Init fills it and AddItem steps
		/// through it in order.
		/// </summary>
		public static List<Color> ControlsColorsList { get; set; }
		public static Color RecordingColor { get; set; } 
		IIxrirexRestClient RestClient = DependencyService.Get<IIxrirexRestClient>();
		IOutputSourceValidatorService OVS = DependencyService.Get<IOutputSourceValidatorService>();
		IAudioMixService AudioMixService = DependencyService.Get<IAudioMixService>();
		IAudioInfoService AudioInfoService = DependencyService.Get<IAudioInfoService>();
		IRecordService RecordService = DependencyService.Get<IRecordService>();
		/// <summary>
		/// Taken from the now-playing view model inside Init's main-thread callback, so it stays
		/// null until that callback has run.
		/// </summary>
		IMediaManager MediaPlayer;
		IPlaybackController PlaybackController;

		Project _project;
        /// <summary>
        /// Singleton, so playing state read through _vm.IsPlaying is the same one other screens
        /// see.
        /// </summary>
        NowPlayingViewModel _vm = NowPlayingViewModel.GetInstance();
		ObservableCollection<ProjectPart> _items = new ObservableCollection<ProjectPart>();
		public ObservableCollection<ProjectPart> Items { 
			get { return _items; } 
			set { SetProperty (ref _items, value); } 
		}
		public Project Project {
			get { return _project; }
			set { SetProperty (ref _project, value); }
		}
		string _recordedPath;
		public string RecordedPath { 
			get { return _recordedPath; } 
			set { SetProperty (ref _recordedPath, value); } 
		}
        /// <summary>
        /// Plain auto-property with no change notification; the messaging subscription writes four
        /// times the reported level here.
        /// </summary>
        public double CurrentLevel { get; set; }
        /// <summary>
        /// Shown as hours, minutes and seconds; the PlayingChanged handler rewrites it on every
        /// position update.
        /// </summary>
        string _CurrentTimeLabel = "0:00:0";
        public string CurrentTimeLabel
        {
			get { return _CurrentTimeLabel; }
			set { SetProperty(ref _CurrentTimeLabel, value); }
        }

        string _EndTimeLabel = "0:00:0";
        public string EndTimeLabel
        {
			get { return _EndTimeLabel; }
			set { SetProperty(ref _EndTimeLabel, value); }
        }

		bool _PlayButtonState = false;
        public bool PlayButtonState
        {
			get { return _PlayButtonState; }
			set { SetProperty(ref _PlayButtonState, value); }
        }

		double _PlaybackProgressBarPosition = 0;
		public double PlaybackProgressBarPosition
		{
			get { return _PlaybackProgressBarPosition; }
			set { SetProperty(ref _PlaybackProgressBarPosition, value); }
		}

		SvgImageSource _playSource = new SvgImageSource(IxrirexConstants.PLAY_BLACK);
        public SvgImageSource PlaySource
		{
			get { return _playSource; }
			set { SetProperty(ref _playSource, value); }
		}


		SvgImageSource _playOnSvg = new SvgImageSource(IxrirexConstants.PAUSEWITHOUTCIRCLEGREENIMG);
		public SvgImageSource PlayOnSvg
		{
			get { return _playOnSvg; }
			set { SetProperty(ref _playOnSvg, value); }
		}
		SvgImageSource _playOffSvg = new SvgImageSource(IxrirexConstants.PLAY_BLACK);
		public SvgImageSource PlayOffSvg
		{
			get { return _playOffSvg; }
			set { SetProperty(ref _playOffSvg, value); }
		}        

        public Stopwatch Watch { get; set; } = new Stopwatch();
        public List<Point> RecordWaves { get; set; } = new List<Point>();
        /// <summary>
        /// Built by PrepareForPlay and read by PlayItem, so PrepareForPlay has to have run with a
        /// beat file present before PlayItem can use it.
        /// </summary>
        private MediaFile CurrentMediaFile;

		public void Init(FeedItem item, Project project = null)
		{
			// The whole setup is queued to the main thread, so Init returns before Items, the
			// player or the palette are set.
			Device.BeginInvokeOnMainThread(() =>
			{
				MediaPlayer = _vm.MediaPlayer;
				PlaybackController = MediaPlayer.PlaybackController;
				ControlsColorsList = new List<Color>
				{
					IxrirexConstants.IXRIREX_PURPLE,
					IxrirexConstants.IXRIREX_RED,
					IxrirexConstants.IXRIREX_YELLOW,
					IxrirexConstants.IXRIREX_PINK,IxrirexConstants.IXRIREX_SKYBLUE
				};
				Project = project;
				RecordingColor = ControlsColorsList[0];
				// A missing project, or one without parts, gets the default layout: a beat slot
				// plus the vocals placeholder.
				if (Project == null || Project?.Parts.Count == 0)
				{
					// A project that already has an Id is kept even when it has no parts; only a
					// null or Id-less one is replaced.
					if (string.IsNullOrWhiteSpace(Project?.Id))
					{
						Project = new Project();
					}

					Items.Clear();
					if (item == null)
					{
						Items.Add(new ProjectPart
						{
							Idx = 0,
							Title = "Add Beat",
							Type = RecordingType.Beat,
							Color = Color.FromHex("#0099FF"),
							BackgroundColor = Color.Transparent,
							RecordingIcon = IxrirexConstants.BlueHeadphoneIcon
						});
					}
					else
					{
						// A feed item passed in becomes the beat slot, converted with index 1.
						Items.Add(item.ToProjectPart(1));
					}

					// The placeholder uses Idx -1 and must stay last; OnViewAppearing and AddItem
					// both depend on finding it.
					Items.Add(new ProjectPart
					{
						Idx = -1,
						Title = "Add Vocals",
						Type = RecordingType.Vocals,
						Color = IxrirexConstants.IXRIREX_MID_GREY,
						BackgroundColor = Color.Transparent,
						RecordingIcon = "plus_grey.png"
					});
				}
				else
				{
					Items.Clear();
					Items.AddAll(project.Parts);

					// Saved projects that lack a Beat part get an empty beat slot at position 0,
					// so Items[0] is always the beat slot.
					if (Items.FirstOrDefault(P => P.Type == RecordingType.Beat) == null)
					{
						Items.Insert(0, new ProjectPart
						{
							Idx = 0,
							Title = "Add Beat",
							Type = RecordingType.Beat,
							Color = Color.FromHex("#0099FF"),
							BackgroundColor = Color.Transparent,
							RecordingIcon = IxrirexConstants.BlueHeadphoneIcon
						});
					}

					Items.Add(new ProjectPart
					{
						Idx = -1,
						Title = "Add Vocals",
						Type = RecordingType.Vocals,
						Color = IxrirexConstants.IXRIREX_MID_GREY,
						BackgroundColor = Color.Transparent,
						RecordingIcon = "plus_grey.png"
					});
				}

				MediaPlayer.PlayingChanged += (sender, e) =>
				{
					var span = e.Position;
					// TotalHours is cast so hours beyond a day are not wrapped; 1 h 5 min 9 s
					// gives "1:05:09".
					CurrentTimeLabel = $"{(int)span.TotalHours}:{span.Minutes:00}:{span.Seconds:00}";

					var eSpan = e.Duration;
					EndTimeLabel = $"{(int)eSpan.TotalHours}:{eSpan.Minutes:00}:{eSpan.Seconds:00}";

					// Tracks longer in seconds than half the screen width are scaled by e.Progress
					// to half the width; shorter ones use one unit per second, so at width 400 a
					// 120-second track at 0:45 gives 45.
					if (e.Duration.TotalSeconds > AppHelper.ScreenSize.Width / 2)
					{
                        PlaybackProgressBarPosition = AppHelper.ScreenSize.Width / 2 * e.Progress;
					}
					else
					{
						PlaybackProgressBarPosition = span.TotalSeconds;
					}
					
					if (MediaPlayer.Status == MediaPlayerStatus.Playing)
					{
						PlaySource = PlayOnSvg;
					}
					else
					{
						PlaySource = PlayOffSvg;
					}
				};

				MediaPlayer.StatusChanged += (sender, e) =>
                {
                    if (e.Status == MediaPlayerStatus.Playing) 
					{
						PlaySource = PlayOnSvg;
					}
                    else 
                    {
						PlaySource = PlayOffSvg;
                    }
                };
            });
		}

		public void AddItem(ProjectPart part)
		{
			// The new part goes in front of the first Vocals item, which in the default layout is
			// the placeholder.
			var paMod = Items.FirstOrDefault(I => I.Type == RecordingType.Vocals);
			var indPa = Items.IndexOf(paMod);
			var defClr = ControlsColorsList[0];
			// With more than two items, the color of the item just before the insertion point is
			// advanced one step; after red comes yellow, while after sky blue, with two items or
			// fewer, or for a color not in the list (IndexOf -1 plus 1 is 0) it falls back to
			// purple.
			if (Items.Count > 2)
			{
				if(Items[indPa - 1].Color != ControlsColorsList.LastOrDefault())
				{
					defClr = ControlsColorsList[ControlsColorsList.IndexOf(Items[indPa - 1].Color)+1];
				}
			}
			// Idx is the item count before the insert.
			part.Idx = Items.Count;
			part.Color = defClr;
			part.BackgroundColor = defClr;
			// The path left by the last stopped recording; the duration is only measured when that
			// path is set.
			part.LocalFile = RecordedPath;
			part.Volume = 1;
			part.Enabled = true;
			part.HasAudio = true;
           
			if (!String.IsNullOrWhiteSpace(part.LocalFile))
			{
				part.Duration = AudioInfoService.GetDuration(part.LocalFile);
			}
			Items.Insert(indPa, part);
		}

		public async Task PrepareForPlay(){
			// Only prepares when the beat slot at position 0 has a local file.
			if (Items[0].LocalFile != null)
			{
				// Vocals-type items are dropped, muted parts get volume 0 and only beat tracks get
				// the BEAT_SHIFT offset.
				CurrentMediaFile = new MediaFile(Items.Select(x => new Track() { LocalFile = x.LocalFile, Type = x.Type, Volume = x.Muted ? 0 : x.Volume, shift = (x.Type == RecordingType.Beat) ? IxrirexConstants.BEAT_SHIFT : 0 }).Where(x => x.Type != RecordingType.Vocals).ToList());
				CurrentMediaFile.WithRecording = true;

				CurrentMediaFile.Metadata = new MediaFileMetadata
                {
                    Artist = IxrirexConstants.NOW_PLAYING?.ProfileName,
                    Title = IxrirexConstants.NOW_PLAYING?.TrackTitle,
                    AlbumArtUri = IxrirexConstants.NOW_PLAYING?.TrackPosterUrl
                };
                CurrentMediaFile.MetadataExtracted = true;
                // Sent to the player with PrepareOnly set; PlayItem clears that flag on the next
                // call.
                CurrentMediaFile.PrepareOnly = true;
					await MediaPlayer.Play(CurrentMediaFile);

			}
		}

		public async Task PlayItem()
		{
			try
			{
				// The first call after preparing sets PlayOnly; any later call clears both flags
				// before playing again.
				if (CurrentMediaFile.PrepareOnly)
				{
					CurrentMediaFile.PrepareOnly = false;
					CurrentMediaFile.PlayOnly = true;
					await MediaPlayer.Play(CurrentMediaFile);
				}
				else
				{
                    CurrentMediaFile.PrepareOnly = false;
                    CurrentMediaFile.PlayOnly = false;
					await MediaPlayer.Play(CurrentMediaFile);

				}

			}
			catch (Exception ex)
			{
				// Errors are reported to App Center and not rethrown, so callers never see a
				// failure.
				Crashes.TrackError(ex);
			}
		}

		public async Task StopItem()
		{
			await MediaPlayer.Pause();
		}

		public async Task Record(double duration = 0)
		{
            // Checks the microphone permission first and only asks for it when it is not yet
            // granted, showing a rationale alert when the platform asks for one.
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Microphone);
            if (status != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Microphone))
                {
                    await IxrirexConstants.IXRIREX_NAV_PAGE.DisplayAlert("Need Microphone", "Gunna need that mic", "OK");
                }

                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Microphone);
                // The status is only replaced when the result has a microphone entry; otherwise
                // the earlier denied status stands.
                if (results.ContainsKey(Permission.Microphone))
                    status = results[Permission.Microphone];
            }

            if (status == PermissionStatus.Granted)
            {
				// One call starts a session and recording; the next call stops it and stores the
				// returned file path.
				if (!RecordService.IsRecording())
				{
					RecordService.InitializeRecordingSession();
					RecordService.StartRecording();
				}
				else
				{
					RecordedPath = RecordService.StopRecording();
				}                
            }
            else
            {
                await IxrirexConstants.IXRIREX_NAV_PAGE.DisplayAlert("No Microphone Access", null, "OK");
            }
		}



		void Recorder_AudioInputReceived(object sender, string e)
		{
			RecordedPath = e;
		} 


		#region Overrides
		public override void OnViewAppearing()
		{
			var paMod = Items.FirstOrDefault();
			// When a part has been picked for recording and the first item's MediaId differs, that
			// part replaces position 0.
			if (paMod == null || paMod.MediaId != IxrirexConstants.SELECTED_FOR_RECORDING?.MediaId){
				if (IxrirexConstants.SELECTED_FOR_RECORDING != null)
				{
					Items.RemoveAt(0);
					Items.Insert(0, IxrirexConstants.SELECTED_FOR_RECORDING);
				}                
			}

			// Puts the placeholder back at the end if the list is empty or ends in another type.
			if (Items.LastOrDefault() == null || Items.LastOrDefault().Type != RecordingType.Vocals)
			{
				Items.Add(new ProjectPart
				{
					Idx = -1,
					Title = "Add Vocals",
					Type = RecordingType.Vocals,
					Color = IxrirexConstants.IXRIREX_MID_GREY,
					BackgroundColor = Color.Transparent,
					RecordingIcon = "plus_grey.png"
				});
			}


			// Paired with the unsubscribe in OnViewDisappearing so each appearance has a single
			// subscription; a level of 0.2 becomes 0.8.
			MessagingCenter.Subscribe<MessagingPage, double>(IxrirexConstants.MESSAGE_PAGE, "-audio-level-", (sender, level) =>
			{
				CurrentLevel = (level * 4);
			});
		}

        public override void OnViewDisappearing()
        {
			MessagingCenter.Unsubscribe<MessagingPage, double>(IxrirexConstants.MESSAGE_PAGE, "-audio-level-");
		}
		#endregion

		#region Commands
		/// <summary>
		/// A new Command is made on every read of the property.
		/// </summary>
		public Command SaveCommand
		{
			get
			{
				return new Command(() =>
				{
					Device.BeginInvokeOnMainThread(async () =>
					{

						// Saving needs a Beat part with a local file; otherwise an error toast
						// shows for 4.
						if (Items.FirstOrDefault(P => P.Type == RecordingType.Beat && !string.IsNullOrWhiteSpace(P.LocalFile)) == null)
						{
							IxrirexConstants.Toast(ToastType.ERROR, "Beat Missing!!!", 4);
						}
						else
						{
							// An untitled project opens the info page instead of saving, so a
							// title has to be set before anything is sent.
							if (string.IsNullOrEmpty(Project?.Title))
							{
								InfoCommand.Execute(null);
							}
							else
							{
								Project.Parts = Items;
								Project.MediaId = IxrirexConstants.GetMediaId(Items);
								// The project returned by the server replaces the local one, and
								// Items is refilled from its parts before the page closes.
								Project = await RestClient.SaveProject(Project);
								Items.Clear();
								Items.AddAll(Project.Parts);
								await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
							}
						}
					});



				});
			}
		}

		public Command BackCommand
		{
			get
			{
				return new Command(async () =>
				{
					// Only untitled projects ask before discarding; titled ones close straight
					// away.
					if (string.IsNullOrEmpty(Project?.Title))
					{
						var answer = await UserDialogs.Instance.ConfirmAsync(null, "Discard Recording?", "OK", "CANCEL");
						if (answer)
						{                            
							await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
						}
					}
					else
					{
						await IxrirexConstants.IXRIREX_NAV_PAGE.PopAsync();
					}
				});
			}
		}

		public Command InfoCommand
		{
			get
			{
				return new Command(async () =>
				{
					// The info page receives the current Items as the project's parts, placeholder
					// included.
					Project.Parts = Items;
					await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<ProjectInfoViewModel, Page>((vm, v) => vm.Init(Project)) as Page);
				});
			}
		}



		public Command AddCollabCommand
		{
			get
			{
				return new Command(() =>
				{
					try
                    {
                        // Share failures are caught and ignored, so the command never throws.
                        CrossShare.Current.Share(new ShareMessage
                        {
                            Text = "Hey, come rap on this 🔥🔥🔥 beat with me! http://rapmaker.example/share ", // This is the text what will be shared.
                            Title = "Instrumental.ly Rap Maker",
                            Url = "http://rapmaker.example/share"
                        });
                    }
                    catch (Exception) { }
				});
			}
		}

		public Command PlayCommand
		{
			get
			{
				return new Command(async () =>
				{
					// Toggles on the shared player's state: starts playback when idle, otherwise
					// stops it.
					if (!_vm.IsPlaying)
					{
						var progress = UserDialogs.Instance.Progress(new ProgressDialogConfig
						{
							Title = "Preparing Audio...",
							MaskType = MaskType.Gradient,
							IsDeterministic = false,
							AutoShow = false
						});
						progress.Show();
						try
						{
						// Same track mapping as PrepareForPlay, but played at once without the
						// PrepareOnly step.
						var msFile = new MediaFile(Items.Select(x => new Track() { LocalFile = x.LocalFile, Type = x.Type, Volume = x.Muted ? 0 : x.Volume, shift = (x.Type == RecordingType.Beat) ? IxrirexConstants.BEAT_SHIFT : 0 }).Where(x => x.Type != RecordingType.Vocals).ToList());

						msFile.Metadata = new MediaFileMetadata
                        {
                            Artist = IxrirexConstants.NOW_PLAYING?.ProfileName,
                            Title = IxrirexConstants.NOW_PLAYING?.TrackTitle,
                            AlbumArtUri = IxrirexConstants.NOW_PLAYING?.TrackPosterUrl
                        };
                        msFile.MetadataExtracted = true;
						await MediaPlayer.Play(msFile);
						PlayButtonState = true;                        
						}
						finally
						{
                        // Runs even when building or playing the file throws, so the progress
                        // dialog never stays open.
                        progress.Hide();
						}
					}
					else
					{
						PlayButtonState = false;
						await MediaPlayer.Stop();
					}

				});
			}
		}

		public Command RewindCommand
		{
			get
			{
				return new Command(async () =>
				{
					// Stops any playback before mixing so the player is free for the mixed file.
					if (_vm.IsPlaying)
					{
						await MediaPlayer.Stop();
					}

					// Every item is passed to the mixer, placeholder and Vocals items included.
					var mixdPath = await AudioMixService.Mix(Items.ToList());

					var msFile = new MediaFile(mixdPath);
					msFile.Metadata = new MediaFileMetadata
                    {
                        Artist = IxrirexConstants.NOW_PLAYING?.ProfileName,
                        Title = IxrirexConstants.NOW_PLAYING?.TrackTitle,
                        AlbumArtUri = IxrirexConstants.NOW_PLAYING?.TrackPosterUrl
                    };
                    msFile.MetadataExtracted = true;
					await MediaPlayer.Play(msFile);
				});
			}
		}
		#endregion
	}
}
