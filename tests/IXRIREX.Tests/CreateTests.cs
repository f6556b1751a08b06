/*
 * Drives the running app through the shared AppFixture; the "app" collection runs these tests one
 * at a time. Each test waits for the main page, moves through screens by tapping views, setting
 * entry text and queueing dialog and action-sheet answers, and polls with Until until the screen
 * reaches the expected state. It then checks the documents the backend stored, and in finally
 * calls Home so the next test starts on the main page. Titles and descriptions carry a random
 * six-character run suffix, so lookups on the shared backend find only this run's data. The
 * helpers below cover navigation, backend setup, synthetic WAV audio and its measurement, and
 * simulated layout and drags on the trim screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using TwinTechs.Controls;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using Xunit;

namespace IXRIREX.Tests
{
	/// <summary>Projects, recording and video.</summary>
	[Collection("app")]
	public class CreateTests
	{
		/// <summary>
		/// Six hex characters of a fresh Guid, appended to every title. The backend keeps documents
		/// from earlier tests in the process, so Single and First lookups depend on this suffix.
		/// </summary>
		static readonly string run = Guid.NewGuid().ToString("N").Substring(0, 6);
		/// <summary>
		/// xUnit makes a new class instance for each test, so the beats task is static: the three
		/// beats are uploaded once per process and reused.
		/// </summary>
		static Task<JObject[]> beats;
		readonly AppFixture app;

		public CreateTests(AppFixture app)
		{
			this.app = app;
		}

		[Fact]
		public async Task PlusVocalsRecordAloneOpensTheRecordingScreen()
		{
			await AppFixture.UntilMainPage();
			try
			{
				// Record Alone on a new project shows only the two placeholder rows. The project
				// has no id until it is saved.
				var vm = await OpenRecording();
				Assert.Equal(new[] { "Add Beat", "Add Vocals" }, RowTitles());
				Assert.Null(vm.Project.Id);
			}
			finally
			{
				await Home();
			}
		}

		[Fact]
		public async Task AddBeatListsTheOnlineLibraryAndSearchAndOpensTrim()
		{
			await AppFixture.UntilMainPage();
			try
			{
				// Beats returns the same cached task each time. Indexes 0 and 1 are the two
				// library beats, and index 2 is kept for trimming and recording.
				var first = (await Beats())[0];
				var second = (await Beats())[1];
				await OpenRecording();
				var select = await OpenSelectMusic();
				var library = (ProjectOnlineMusicViewModel)select.InnerPages.Children[0].BindingContext;
				await Until(() => library.Music.Any(m => m.TrackTitle == (string)first["title"]) && library.Music.Any(m => m.TrackTitle == (string)second["title"]), "both beats in the library");
				View tile = null;
				// The grid builds its tile views lazily, so the wait repeats until a tile bound to
				// a FeedItem with the first beat's _id exists.
				await Until(() => (tile = AppFixture.Find<DLToolkit.Forms.Controls.FlowListView>(select.InnerPages.Children[0]).FlowColumnViews.FirstOrDefault(v => (v.BindingContext as FeedItem)?.FeedItemId == (string)first["_id"])) != null, "the beat's tile");
				AppFixture.Tap(AppFixture.Find<IxrirexCircleImage>(tile));   // the tile's preview button
				var player = Plugin.MediaManager.CrossMediaManager.Current;
				// ToOriginalStreamingUrl maps the URL the player was given back to the track's
				// streaming URL, so the comparison proves the tapped beat is the one playing.
				await Until(() => player.Status == Plugin.MediaManager.Abstractions.Enums.MediaPlayerStatus.Playing
					&& IxrirexConstants.ToOriginalStreamingUrl(player.MediaQueue.Current?.Url) == library.Music.First(m => m.FeedItemId == (string)first["_id"]).TrackStreamingUrl, "the previewed beat playing");
				// The preview is stopped so the player is idle for the steps that follow.
				await player.Stop();

				// more than ten beats (these dated back, everyone's newest stay as they were): scrolled to its last tile, the library asks for its next page
				for (var i = 0; i < 11; i++)
					await app.Post("/media", new JObject { ["_id"] = (await app.Post("/media", new JObject { ["title"] = "LibOld" + i + run, ["createdBy"] = IxrirexConstants.USER_ID,
						["stream"] = new JObject { ["filename"] = "old.mp3" } }))["_id"], ["createdDate"] = 946684800000 + i });
				var flow = AppFixture.Find<DLToolkit.Forms.Controls.FlowListView>(select.InnerPages.Children[0]);
				// The tile count is taken before scrolling. Reaching the last templated item
				// should load the next page, and the wait also needs FlowColumnViews to catch up
				// with the longer Music list.
				var tiles = library.Music.Count;
				// The scroll goes through the Android renderer, which exists only once the list
				// has been put on screen.
				await Until(() => Xamarin.Forms.Platform.Android.Platform.GetRenderer(flow) != null, "the library shown");
				((Xamarin.Forms.Platform.Android.ListViewRenderer)Xamarin.Forms.Platform.Android.Platform.GetRenderer(flow)).Control.SmoothScrollToPosition(flow.TemplatedItems.Count - 1);
				await Until(() => library.Music.Count > tiles && flow.FlowColumnViews.Count == library.Music.Count, "the library's next page");


				// Focusing the search bar swaps the page content to ExtendedSearchLayout; the
				// query is typed into the overlay's own search bar.
				select.SearchBar.Focus();
				var overlay = AppFixture.Find<ProjectSelectMusicPageExtendedVine>(select);
				Assert.Same(select.ExtendedSearchLayout, select.Content);
				overlay.SearchBarB.Text = "LibBeatB" + run;
				// The query "LibBeatB" plus run matches only the second beat, which is why the
				// static results list must hold exactly one item.
				await Until(() => IxrirexConstants.SEARCH_TRACKS_SELECT_MUSIC_RESULTS.OfType<Media>().Any(m => m.Title == (string)second["title"]), "the searched beat");
				var list = AppFixture.Find<IxrirexListView>(AppFixture.Find<PageViewContainer>(overlay).Content);
				Assert.Single(IxrirexConstants.SEARCH_TRACKS_SELECT_MUSIC_RESULTS);
				await Until(() => list.TemplatedItems.Count == 1, "the searched beat's row");
				// Row 0 of section 0 is the only search result, and tapping it opens the trim page
				// for that beat.
				list.NotifyRowTapped(0, 0);
				await Until(() => AppFixture.Shown is ProjectTrimBeatPage, "the trim page");
				Assert.Equal((string)second["title"], ((ProjectTrimBeatViewModel)AppFixture.Shown.BindingContext).Item.TrackTitle);
			}
			finally
			{
				await Home();
			}
		}

		[Fact]
		public async Task TrimCutsTheDownloadedBeatAndPutsItOnTheRecording()
		{
			await AppFixture.UntilMainPage();
			try
			{
				// RecBeat is 4 seconds long. On the 320-dp wave that LayOut sets, dragging End
				// from 320 to 160 keeps half of it, so the labels read 0:00 and 0:02 and the saved
				// file lasts about 2 seconds.
				var beat = (await Beats())[2];
				var recording = await OpenRecording();
				var trim = await PickBeat(beat);
				// The third argument is xUnit's decimal precision, so 4 matches any duration that
				// rounds to 4.0.
				Assert.Equal(4, Seconds(trim.Item.LocalFile), 1);

				LayOut((ProjectTrimBeatPage)AppFixture.Shown);
				Drag((ProjectTrimBeatPage)AppFixture.Shown, "End", 320, 160);
				Assert.Equal(new[] { "0:00", "0:02" }, new[] { trim.TrimStartTimeLabel, trim.TrimEndTimeLabel });
				// Buttons are told apart by the SVG file they show; the blue check icon confirms
				// the trim.
				Tap<SvgCachedImageButton>(AppFixture.Shown, b => AppFixture.File(b.Source) == IxrirexConstants.CheckeBlueCircleIcon);
				await Until(() => AppFixture.Shown is EditRecordingPage && RowTitles().FirstOrDefault() == (string)beat["title"], "the beat's row on the recording");
				Assert.Equal(2, Seconds(recording.Items[0].LocalFile), 1);
			}
			finally
			{
				await Home();
			}
		}

		[Fact]
		public async Task RecordATakePlayTheMixAndSaveTheProjectWithItsParts()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var beat = (await Beats())[2];
				var recording = await OpenRecording();
				// With no beat on the recording, the check is refused with the "Beat Missing!!!"
				// dialog and the recording page stays in front.
				Tap<SvgCachedImageButton>(AppFixture.Shown, b => AppFixture.File(b.Source) == IxrirexConstants.CheckeBlueCircleIcon);   // no beat yet: refused
				await Until(() => Acr.UserDialogs.UserDialogs.Shown.LastOrDefault()?.Message == "Beat Missing!!!", "the beat asked for");
				Assert.IsType<EditRecordingPage>(AppFixture.Shown);
				await UseWholeBeat(beat);

				var controls = await RecordATake();
				// A new take is inserted before "Add Vocals", which stays last, and is titled
				// "Vocals 1".
				Assert.Equal(new[] { (string)beat["title"], "Vocals 1", "Add Vocals" }, RowTitles());
				var take = recording.Items[1];
				Assert.Equal(Seconds(take.LocalFile), take.Duration, 2);

				// The controls, in order, are rewind (0), record (1) and play (2). Play is tapped
				// twice to start and stop the parts. Rewind is then expected to play a file whose
				// name begins with "mix-" and whose length equals the 4-second beat.
				AppFixture.Tap(controls[2]);
				await Until(() => recording.PlayButtonState && recording.PlaySource == recording.PlayOnSvg, "the parts playing");
				AppFixture.Tap(controls[2]);
				await Until(() => !recording.PlayButtonState, "the parts stopped");
				AppFixture.Tap(controls[0]);
				await Until(() => Path.GetFileName(Plugin.MediaManager.CrossMediaManager.Current.MediaQueue.Current?.Url ?? "").StartsWith("mix-"), "the mix playing");
				Assert.Equal(4, Seconds(Plugin.MediaManager.CrossMediaManager.Current.MediaQueue.Current.Url), 1);

				Tap<SvgCachedImageButton>(AppFixture.Shown, b => AppFixture.File(b.Source) == IxrirexConstants.CheckeBlueCircleIcon);
				// The project has no title yet, so confirming opens the project info page first.
				await Until(() => AppFixture.Shown is ProjectInfoPage, "the project info (no title yet)");
				AppFixture.Find<Entry>(AppFixture.Shown).Text = "Take " + run;
				var description = AppFixture.Find<IxrirexEditor>(AppFixture.Shown);
				description.Focus();
				// Focusing and leaving the empty editor makes it show its placeholder. The check
				// on the stored description below makes sure the placeholder text is not saved.
				description.Unfocus();   // left empty: the editor shows its placeholder
				AppFixture.Find<Button>(AppFixture.Shown, b => b.Text == "Save Private").SendClicked();
				// Saving pops back to the recording. recording.Project.Id turning non-null shows
				// that the info page wrote the server's id into the recording's project.
				await Until(() => AppFixture.Shown is EditRecordingPage && recording.Project.Id != null, "the recording again, saved");
				Tap<SvgCachedImageButton>(AppFixture.Shown, b => AppFixture.File(b.Source) == IxrirexConstants.CheckeBlueCircleIcon);
				await Until(() => AppFixture.Shown is ProjectsSetupPage, "the recording closed");

				var project = app.Server.Documents("projects").Single(p => (string)p["title"] == "Take " + run);
				// The stored mediaid is the beat's _id, which is derived from the parts when the
				// project is saved.
				Assert.Equal((string)beat["_id"], (string)project["mediaid"]);
				Assert.NotEqual("Description with hashtags", (string)project["description"]);
				Assert.Equal(new[] { (string)beat["title"], "Vocals 1", "Add Vocals" }, Parts(project).Select(p => (string)p["title"]));
			}
			finally
			{
				await Home();
			}
		}

		[Fact]
		public async Task PublishMixesUploadsAndSavesTheSongThenOffersToPromoteIt()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var beat = (await Beats())[2];
				await OpenRecording();
				await UseWholeBeat(beat);
				await RecordATake();

				Tap<LabelButton>(AppFixture.Shown, l => l.Text == "Info");
				await Until(() => AppFixture.Shown is ProjectInfoPage, "the project info");
				var info = (ProjectInfoViewModel)AppFixture.Shown.BindingContext;
				AppFixture.Find<Entry>(AppFixture.Shown).Text = "Song " + run;
				AppFixture.Find<Editor>(AppFixture.Shown).Text = "my song #" + run;
				// The photo picker returns a file from PhotoPath. The action-sheet answer is
				// queued before the camera icon is tapped, so SelectImageCommand's sheet resolves
				// to "Choose from Library".
				Plugin.Media.CrossMedia.Current.PhotoPath = Png();
				Xamarin.Forms.Internals.FormsHost.ActionSheetAnswers.Enqueue("Choose from Library");
				Tap<SvgCachedImageButton>(AppFixture.Shown, b => AppFixture.File(b.Source) == IxrirexConstants.CameraFilledIcon);
				await Until(() => info.Photo != null, "the picked photo");
				// Publish runs PublishProjectCommand: size the image, upload it, save, mix the
				// parts, upload the mix as the song, save again, then open the promote page.
				AppFixture.Find<Button>(AppFixture.Shown, b => b.Text == "Publish").SendClicked();
				await Until(() => AppFixture.Shown is PromoteSongPage, "the promote page");

				var song = app.Server.Documents("projects").Single(p => (string)p["title"] == "Song " + run);
				Assert.True((bool)song["published"]);
				Assert.Equal("my song #" + run, (string)song["description"]);
				// The server reports the uploaded mix's file info. Its duration matches the
				// 4-second beat, checked to one decimal.
				var mix = JObject.Parse(await new HttpClient().GetStringAsync(app.Server.BaseUrl + "/getfileinfo?filename=" + song["song"]["filename"]));
				Assert.Equal(4, double.Parse((string)mix["Duration"], System.Globalization.CultureInfo.InvariantCulture), 1);

				// back, and published again with a photo that is no image: published without it, and the loading overlay goes
				await AppFixture.Nav.PopAsync();
				// A text file with a .png name fails to load as an image, so the Error branch
				// runs. Publishing continues without the photo, and the loading overlay must be
				// gone afterwards.
				Plugin.Media.CrossMedia.Current.PhotoPath = Path.Combine(Path.GetTempPath(), "noimage-" + run + ".png");
				System.IO.File.WriteAllText(Plugin.Media.CrossMedia.Current.PhotoPath, "not an image");
				Xamarin.Forms.Internals.FormsHost.ActionSheetAnswers.Enqueue("Choose from Library");
				Tap<SvgCachedImageButton>(AppFixture.Shown, b => AppFixture.File(b.Source) == IxrirexConstants.CameraFilledIcon);
				await Until(() => info.Photo?.Path == Plugin.Media.CrossMedia.Current.PhotoPath, "the other photo");
				AppFixture.Find<Button>(AppFixture.Shown, b => b.Text == "Publish").SendClicked();
				await Until(() => AppFixture.Shown is PromoteSongPage, "the promote page again");
				Assert.Null(Acr.UserDialogs.UserDialogs.Instance.Loading);
			}
			finally
			{
				// PhotoPath is cleared in finally so later tests do not pick up this file.
				Plugin.Media.CrossMedia.Current.PhotoPath = null;
				await Home();
			}
		}

		[Fact]
		public async Task ShootVideoOverABeatAndPublishIt()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var beat = (await Beats())[2];
				await OpenCreateOption("Shoot Video");
				await Until(() => AppFixture.Shown is RecordVideoPage, "the video recorder");
				var video = (RecordVideoViewModel)AppFixture.Shown.BindingContext;
				Tap<StackLayoutButton>(AppFixture.Shown, b => HasText(b, "+ Add Music"));
				var select = (ProjectSelectMusicPage)await Shows<ProjectSelectMusicPage>("the music selection");
				await PickFromLibrary(select, beat);
				await Until(() => AppFixture.Shown is RecordVideoPage && HasText(AppFixture.Shown, (string)beat["title"]), "the beat over the video");

				// The record button is the StackLayoutButton that holds an SVG button. The first
				// tap starts a countdown, then recording; the second tap stops it and shows the
				// save view once the file exists.
				async Task RecordAndPublish(string description)
				{
					var record = AppFixture.Find<StackLayoutButton>(AppFixture.Shown, b => b.Children.OfType<SvgCachedImageButton>().Any());
					AppFixture.Tap(record);
					await Until(() => video.ShowCountDown, "the countdown");
					await Until(() => video.IsRecording && !video.ShowCountDown, "recording (the countdown gone)");
					AppFixture.Tap(record);
					await Until(() => video.ShowSaveView && System.IO.File.Exists(video.RecordingFilePath), "the recorded video");
					AppFixture.Find<Editor>(AppFixture.Shown).Text = description;
					AppFixture.Find<Button>(AppFixture.Shown, b => b.Text == "Publish").SendClicked();
					// Publishing a video goes straight back to the main page.
					await AppFixture.UntilMainPage();
				}
				await RecordAndPublish("my take #" + run);

				var project = app.Server.Documents("projects").Single(p => (string)p["description"] == "my take #" + run);
				Assert.True((bool)project["video"] && (bool)project["published"]);
				Assert.Equal((string)beat["_id"], (string)project["mediaid"]);
				Assert.NotNull(project["song"]["filename"]);
				Assert.NotNull(project["projectImage"]["filename"]);
				// A published video project has one part, which stores the recorded file's local
				// path and hasVideo.
				Assert.Equal(video.RecordingFilePath, (string)Parts(project).Single()["localFile"]);
				Assert.True((bool)Parts(project).Single()["hasVideo"]);

				// Recording and publishing again makes a second project with its own _id, and the
				// first project's document is not duplicated.
				await OpenCreateOption("Shoot Video");   // a second video is a project of its own
				await Until(() => AppFixture.Shown is RecordVideoPage, "the video recorder again");
				await RecordAndPublish("next take #" + run);
				Assert.NotEqual((string)project["_id"], (string)app.Server.Documents("projects").Single(p => (string)p["description"] == "next take #" + run)["_id"]);
				Assert.Single(app.Server.Documents("projects"), p => (string)p["description"] == "my take #" + run);
			}
			finally
			{
				await Home();
			}
		}

		[Fact]
		public async Task MyProjectsListsThemAndReopensAVideoProjectForRecording()
		{
			await AppFixture.UntilMainPage();
			try
			{
				// Both projects are created on the backend directly; only "Clip" is a video.
				var video = await CreateProject("Clip " + run, true);
				await CreateProject("Draft " + run, false);
				await AppFixture.Nav.PushAsync(ViewFactory.CreatePage<ProjectsViewModel, Page>() as Page);
				var list = AppFixture.Find<DLToolkit.Forms.Controls.FlowListView>(await Shows<ProjectsPage>("my projects"));
				await Until(() => new[] { "Clip " + run, "Draft " + run }.All(t => list.FlowColumnViews.Any(v => HasText(v, t))), "both projects listed");

				// Tapping the non-video draft is expected to leave My Projects in front, checked
				// straight after the tap. Tapping the video project reopens it for recording, with
				// its part between the two placeholder rows.
				list.FlowPerformTap(((ProjectsViewModel)AppFixture.Shown.BindingContext).Projects.First(p => p.Title == "Draft " + run));
				Assert.IsType<ProjectsPage>(AppFixture.Shown);
				list.FlowPerformTap(((ProjectsViewModel)AppFixture.Shown.BindingContext).Projects.First(p => p.Id == (string)video["_id"]));
				await Until(() => AppFixture.Shown is EditRecordingPage && RowTitles().Contains("Clip " + run), "the video project reopened");
				Assert.Equal(new[] { "Add Beat", "Clip " + run, "Add Vocals" }, RowTitles());
				Assert.Equal((string)video["_id"], ((EditRecordingViewModel)AppFixture.Shown.BindingContext).Project.Id);
			}
			finally
			{
				await Home();
			}
		}

		[Fact]
		public async Task MySongsOptionsRenamePublishEditPhotoAndDelete()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var kept = await CreateProject("Keep " + run, false);
				var dropped = await CreateProject("Drop " + run, false);
				var list = MySongs();
				// SongOption queues answers that the dialogs after "More" take in order: the
				// option, then a prompt's text, a picker choice or a confirmation.
				await Until(() => SongRow(list, kept) != null && SongRow(list, dropped) != null, "both songs in my profile");

				await SongOption(list, kept, "Rename Song", "Renamed " + run);
				await Until(() => (string)Stored(kept)["title"] == "Renamed " + run && SongRow(list, kept).TitleLabel.Text == "Renamed " + run, "the song renamed");
				await SongOption(list, kept, "Make Song Public");
				await Until(() => (bool)Stored(kept)["published"], "the song public");
				Plugin.Media.CrossMedia.Current.PhotoPath = Png();
				await SongOption(list, kept, "Edit Photo", "Choose from Library");
				// "Edit Photo" takes the PNG from PhotoPath through the "Choose from Library"
				// answer, and the wait ends once the stored project has an image filename.
				await Until(() => Stored(kept)["projectImage"]?["filename"] != null, "the song's new photo");
				// true answers the delete confirmation. The row disappears only after the
				// refreshed list no longer holds the song.
				await SongOption(list, dropped, "Delete", true);
				await Until(() => Stored(dropped) == null && SongRow(list, dropped) == null, "the song deleted");
			}
			finally
			{
				Plugin.Media.CrossMedia.Current.PhotoPath = null;
				await Home();
			}
		}

		[Fact]
		public async Task MyVideoPreviewDeletesTheVideo()
		{
			await AppFixture.UntilMainPage();
			try
			{
				// Passing a beat makes the project published with that beat's mediaid. Its song is
				// then pointed at a separately uploaded track's stream.
				var clip = await CreateProject("Filmed " + run, true, (await Beats())[2]);
				var film = (await app.CreateTrack(IxrirexConstants.USER_ID, "Film " + run))["stream"];
				await app.Post("/project", new JObject { ["_id"] = clip["_id"], ["song"] = film });
				// The project is fetched through the app's own REST client, so the preview gets a
				// Project in the form the app builds.
				var mine = await DependencyService.Get<IIxrirexRestClient>().GetSongsByUser(IxrirexConstants.USER_ID, 100, 0, true);
				var video = mine.Single(s => s.Id == (string)clip["_id"]);
				await AppFixture.Nav.PushAsync(ViewFactory.CreatePage<ProfileVideoPreviewPageViewModel, Page>((vm, v) => vm.Project = video) as Page);
				var preview = await Shows<ProfileVideoPreviewPage>("my video");
				var description = AppFixture.Find<IxrirexEditor>(preview);
				// Focusing, clearing and leaving the description editor must not store its
				// placeholder as the description.
				description.Focus();
				description.Text = "";
				description.Unfocus();
				Assert.NotEqual("Description with #hashtag", video.Description);
				Acr.UserDialogs.UserDialogs.Answers.Enqueue("Save To Photos");
				// The More button is matched by icon and by a visible parent, since the preview
				// can hold more than one button with that icon.
				Tap<SvgCachedImageButton>(preview, b => AppFixture.File(b.Source) == IxrirexConstants.MOREFILLEDWHITEIMG && ((View)b.Parent).IsVisible);
				// Saving to photos copies the video into the album under the uploaded stream's
				// filename.
				await Until(() => System.IO.File.Exists(Path.Combine(IXRIREX.Droid.PhotoAlbumService.AlbumPath, (string)film["filename"])), "the video saved to the album");
				Acr.UserDialogs.UserDialogs.Answers.Enqueue("Delete");
				Acr.UserDialogs.UserDialogs.Answers.Enqueue(true);
				Tap<SvgCachedImageButton>(preview, b => AppFixture.File(b.Source) == IxrirexConstants.MOREFILLEDWHITEIMG && ((View)b.Parent).IsVisible);
				await Until(() => Stored(clip) == null && Acr.UserDialogs.UserDialogs.Instance.Loading == null, "the video deleted");
				var sheet = Acr.UserDialogs.UserDialogs.Shown.Last(d => d.Kind == "ActionSheet");
				// The last action sheet lists its options in this fixed order, with Cancel last.
				Assert.Equal(new[] { "Delete", "Feature A Friend", "Save To Photos", "Cancel" }, sheet.Buttons);
				Assert.IsType<IxrirexMainPage>(AppFixture.Nav.CurrentPage);
			}
			finally
			{
				await Home();
			}
		}

		[Fact]
		public async Task SavingProjectInfoWithoutATitleIsRefused()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var recording = await OpenRecording();
				Tap<LabelButton>(AppFixture.Shown, l => l.Text == "Info");
				var info = await Shows<ProjectInfoPage>("the project info");
				// The document count is taken before saving so the refused save can be shown to
				// store nothing.
				var saved = app.Server.Documents("projects").Length;
				AppFixture.Find<Button>(info, b => b.Text == "Save Private").SendClicked();
				await Until(() => Acr.UserDialogs.UserDialogs.Shown.LastOrDefault()?.Message == "Title Required", "the title asked for");
				Assert.Same(info, AppFixture.Shown);
				Assert.Equal(saved, app.Server.Documents("projects").Length);
				Assert.Null(recording.Project.Id);
			}
			finally
			{
				await Home();
			}
		}

		[Fact]
		public async Task TrimTimesFollowTheCuttersAndTheStartCannotPassTheEnd()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var beat = (await Beats())[2];
				var recording = await OpenRecording();
				var trim = await PickBeat(beat);
				var page = (ProjectTrimBeatPage)AppFixture.Shown;
				LayOut(page);
				// The wave is 320 dp wide and the beat 4 seconds long. Start at 80 is 80/320 × 4 =
				// 1 s and End at 240 is 3 s, giving labels 0:01 and 0:03 and a 2-second trim.
				Drag(page, "Start", 320, 80);
				Drag(page, "End", 320, 240);
				Assert.Equal(new[] { "0:01", "0:03" }, new[] { trim.TrimStartTimeLabel, trim.TrimEndTimeLabel });
				Assert.Equal(2, trim.Item.TrimFileDuration, 2);
				// Dragging Start to 300 would put it at 3.75 s, past the 3-second end, so the
				// cutters keep their earlier times.
				Drag(page, "Start", 80, 300);
				Assert.Equal(new[] { "0:01", "0:03" }, new[] { trim.TrimStartTimeLabel, trim.TrimEndTimeLabel });

				Tap<SvgCachedImageButton>(page, b => AppFixture.File(b.Source) == IxrirexConstants.CheckeBlueCircleIcon);
				await Until(() => AppFixture.Shown is EditRecordingPage && RowTitles().FirstOrDefault() == (string)beat["title"], "the trimmed beat's row");
				// The trimmed row records its start and end in seconds, and its local file is the
				// 2-second cut.
				Assert.Equal(new[] { 1.0, 3.0 }, new[] { recording.Items[0].StartTime, recording.Items[0].EndTime });
				Assert.Equal(2, Seconds(recording.Items[0].LocalFile), 1);
			}
			finally
			{
				await Home();
			}
		}

		[Fact]
		public async Task TheMixPlacesEachPartAtItsOffsetAndSilencesMutedParts()
		{
			await AppFixture.UntilMainPage();
			// The beat is 2 s and the take 1 s at offset 3, so the mix lasts 4 s. Its per-second
			// loudness is beat, beat, silence, take. Muting the take silences second 3.
			var beat = TempWav(2);
			var take = TempWav(1);
			var mix = DependencyService.Get<IAudioMixService>();
			var mixed = await mix.Mix(new[] { new ProjectPart { LocalFile = beat, Volume = 1 }, new ProjectPart { LocalFile = take, Volume = 1, Offset = 3 } }.ToList());
			Assert.Equal(4, Seconds(mixed), 1);
			Assert.Equal(new[] { true, true, false, true }, Loudness(mixed).Select(l => l > 0.05).ToArray());
			var muted = await mix.Mix(new[] { new ProjectPart { LocalFile = beat, Volume = 0.5 }, new ProjectPart { LocalFile = take, Muted = true, Offset = 3 } }.ToList());
			Assert.Equal(new[] { true, true, false, false }, Loudness(muted).Select(l => l > 0.05).ToArray());
			// The tone's RMS is about 8000/32768/√2 ≈ 0.173. At volume 0.5 it is about 0.086,
			// still above 0.05 but below 0.6 × 0.173.
			Assert.True(Loudness(muted)[0] < Loudness(mixed)[0] * 0.6);
		}

		[Fact]
		public async Task SavingAProjectAgainReplacesItsPartsAndLeavesOutTemporaryTakes()
		{
			await AppFixture.UntilMainPage();
			var client = DependencyService.Get<IIxrirexRestClient>();
			// The second save adds a VerticalTake and a TempTake. Only the VerticalTake is
			// expected to be stored, and every non-beat part must have hasAudio set.
			var project = new Project { Title = "Parts " + run, Parts = new System.Collections.ObjectModel.ObservableCollection<ProjectPart> { new ProjectPart { Title = "beat" }, new ProjectPart { Title = "take 1", Type = Plugin.MediaManager.Abstractions.RecordingType.VerticalTake } } };
			project = await client.SaveProject(project);
			Assert.Equal(new[] { "beat", "take 1" }, PartTitles(project.Id));
			project.Parts.Add(new ProjectPart { Title = "take 2", Type = Plugin.MediaManager.Abstractions.RecordingType.VerticalTake });
			project.Parts.Add(new ProjectPart { Title = "scratch", Type = Plugin.MediaManager.Abstractions.RecordingType.TempTake });
			project = await client.SaveProject(project);
			Assert.Equal(new[] { "beat", "take 1", "take 2" }, PartTitles(project.Id));
			Assert.All(Parts(new JObject { ["_id"] = project.Id }).Where(p => (string)p["title"] != "beat"), p => Assert.True((bool)p["hasAudio"]));
		}

		#region Helpers
		/// <summary>
		/// Titles are sorted so the order of the stored parts does not matter: "beat", "take 1",
		/// "take 2".
		/// </summary>
		string[] PartTitles(string projectId) => Parts(new JObject { ["_id"] = projectId }).Select(p => (string)p["title"]).OrderBy(t => t).ToArray();

		static string TempWav(int seconds)
		{
			// A new Guid per file keeps the beat and take of one test, and files from other runs,
			// apart.
			var path = Path.Combine(Path.GetTempPath(), "part-" + Guid.NewGuid().ToString("N") + ".wav");
			System.IO.File.WriteAllBytes(path, Wav(seconds));
			return path;
		}

		/// <summary>The mix's RMS level in each of its seconds.</summary>
		static double[] Loudness(string wav)
		{
			using (var reader = new NAudio.Wave.WaveFileReader(wav))
			{
				var samples = NAudio.Wave.WaveExtensionMethods.ToSampleProvider(reader);
				// The buffer holds one second of samples (rate × channels). Each Read fills up to
				// that, and the level is sqrt(Σv² / read), so a short last second is averaged over
				// only the samples actually read.
				var second = new float[reader.WaveFormat.SampleRate * reader.WaveFormat.Channels];
				var levels = new System.Collections.Generic.List<double>();
				int read;
				while ((read = samples.Read(second.AsSpan())) > 0)
					levels.Add(Math.Sqrt(second.Take(read).Sum(v => (double)v * v) / read));
				return levels.ToArray();
			}
		}

		/// <summary>The host lays the trim screen out on the 360dp-wide phone.</summary>
		static void LayOut(ProjectTrimBeatPage page)
		{
			// The Start cutter's parent is laid out as a 360 × 640 screen, the Start wave as 320 ×
			// 200 at the top, and the End wave below it at y = 440.
			var start = AppFixture.Find<AbsoluteLayout>(page, a => a.ClassId == "Start");
			((View)start.Parent).Layout(new Rectangle(0, 0, 360, 640));
			start.Layout(new Rectangle(0, 0, 320, 200));
			AppFixture.Find<AbsoluteLayout>(page, a => a.ClassId == "End").Layout(new Rectangle(0, 440, 320, 200));
		}

		/// <summary>The user drags a cutter ("Start" or "End") from one point of the wave to another (in dp; Android reports twice that).</summary>
		static void Drag(ProjectTrimBeatPage page, string cutter, double from, double to)
		{
			// Only the layout's last pan recognizer is driven. Began and Ended carry x doubled, as
			// Android reports it.
			var pan = AppFixture.Find<AbsoluteLayout>(page, a => a.ClassId == cutter).GestureRecognizers.OfType<TwinTechs.Gestures.PanGestureRecognizer>().Last();
			pan.SendAction(TwinTechs.Gestures.GestureRecognizerState.Began, new Point(2 * from, 10));
			pan.SendAction(TwinTechs.Gestures.GestureRecognizerState.Ended, new Point(2 * to, 10));
		}

		/// <summary>My profile's Songs tab, pulled down to refresh: its list.</summary>
		static ListView MySongs()
		{
			// The Songs button picks the carousel's songs page. The pull then makes the list fetch
			// again, so songs created on the backend appear.
			var profile = (ProfilePage)ShowTab(Pages.PROFILE);
			AppFixture.Find<XLabs.Forms.Controls.ExtendedButton>(profile, b => b.Text == "Songs").SendClicked();
			var list = AppFixture.Find<IxrirexListView>(((CarouselPage)AppFixture.Find<PageViewContainer>(profile).Content).CurrentPage);
			AppFixture.Pull(list);
			return list;
		}

		/// <summary>
		/// The first page on the navigation stack is the main drawer page, and its Detail holds the
		/// tabs.
		/// </summary>
		static MainTabbedPage Tabs => (MainTabbedPage)((IxrirexMainPage)AppFixture.Nav.Navigation.NavigationStack[0]).Detail;

		static Page ShowTab(Pages tab)
		{
			// The tab is opened by tapping its bottom-bar icon button. The PageViewContainer's
			// content is then the page of that tab.
			AppFixture.Tap(AppFixture.Find<BottomBar>(Tabs).Buttons.First(b => b.Order == tab).BarIxrirexIconButton);
			return AppFixture.Find<PageViewContainer>(Tabs).Content;
		}

		/// <summary>
		/// Null when no cell shows that song; the deletion wait relies on this.
		/// </summary>
		static SongsViewCell SongRow(ListView list, JObject song) => list.TemplatedItems.OfType<SongsViewCell>().FirstOrDefault(c => c.Item?.Id == (string)song["_id"]);

		/// <summary>"More" on the song's row, then the answers to the dialogs that follow.</summary>
		static async Task SongOption(ListView list, JObject song, params object[] answers)
		{
			// Answers are queued before the tap so each dialog takes the next one. An empty queue
			// means every dialog was answered, not that the backend was updated, so callers also
			// wait on the stored document.
			foreach (var answer in answers)
				Acr.UserDialogs.UserDialogs.Answers.Enqueue(answer);
			AppFixture.Tap(SongRow(list, song).MoreImageButton);
			await Until(() => Acr.UserDialogs.UserDialogs.Answers.Count == 0, "the dialogs answered");
		}

		/// <summary>
		/// Null once the project has been deleted from the backend.
		/// </summary>
		JObject Stored(JObject project) => app.Server.Documents("projects").FirstOrDefault(p => (string)p["_id"] == (string)project["_id"]);

		/// <summary>A project of the fixture user with one part, saved on the backend as another of their phones would.</summary>
		async Task<JObject> CreateProject(string title, bool isVideo, JObject beat = null)
		{
			// published is true only when a beat is given, and the single part is a Combination
			// for video or a VerticalTake otherwise.
			var project = (JObject)await app.Post("/project", new JObject { ["title"] = title, ["description"] = title, ["video"] = isVideo, ["published"] = beat != null, ["status"] = true, ["createdBy"] = IxrirexConstants.USER_ID, ["mediaid"] = beat?["_id"] });
			await app.Post("/project-parts", new JObject
			{
				["projectid"] = project["_id"], ["title"] = title, ["createdBy"] = IxrirexConstants.USER_ID, ["status"] = true, ["enabled"] = true,
				["type"] = (int)(isVideo ? Plugin.MediaManager.Abstractions.RecordingType.Combination : Plugin.MediaManager.Abstractions.RecordingType.VerticalTake), ["hasVideo"] = isVideo, ["hasAudio"] = true
			});
			return project;
		}

		static async Task<Page> Shows<T>(string what) where T : Page
		{
			await Until(() => AppFixture.Shown is T, what);
			return AppFixture.Shown;
		}

		/// <summary>On the recording screen: record, then stop; the rewind, record and play buttons.</summary>
		static async Task<System.Collections.Generic.IList<View>> RecordATake()
		{
			// The transport buttons are found through the rewind icon's parent. The first tap on
			// record (index 1) turns it on and the second stops it, which adds exactly one row.
			var rewind = AppFixture.Find<SvgCachedImageButton>(AppFixture.Shown, b => AppFixture.File(b.Source) == IxrirexConstants.REWIND_FAST_FORWARD_TRACK);
			var controls = ((StackLayout)rewind.Parent).Children;
			var takes = RowTitles().Length;
			AppFixture.Tap(controls[1]);
			await Until(() => ((SvgCachedImageButton)controls[1]).IsOn, "recording");
			AppFixture.Tap(controls[1]);
			await Until(() => RowTitles().Length == takes + 1, "the take's row");
			return controls;
		}

		static string Png()
		{
			// A blank 64 × 48 bitmap is encoded as PNG. The path depends only on run, so each call
			// overwrites the same file.
			var path = Path.Combine(Path.GetTempPath(), "cover-" + run + ".png");
			using (var bitmap = new SkiaSharp.SKBitmap(64, 48))
			using (var data = SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
			using (var file = System.IO.File.Create(path))
				data.SaveTo(file);
			return path;
		}

		JObject[] Parts(JObject project) => app.Server.Documents("parts").Where(p => (string)p["projectid"] == (string)project["_id"]).ToArray();

		static async Task Until(Func<bool> condition, string what)
		{
			// A timeout is rethrown with the navigation stack, popup count, user dialogs and
			// alerts added to its message.
			try { await AppFixture.Until(condition, what); }
			catch (TimeoutException e) { throw new TimeoutException(e.Message + " | stack: " + string.Join(",", AppFixture.Nav.Navigation.NavigationStack.Select(p => p.GetType().Name)) + " | popups: " + PopupNavigation.PopupStack.Count + " | dialogs: " + string.Join(";", Acr.UserDialogs.UserDialogs.Shown.Select(d => d.Kind + ":" + d.Title + ":" + d.Message + ":" + d.IsShowing)) + " | alerts: " + string.Join(";", AppFixture.Alerts())); }
		}

		/// <summary>+ (bottom bar) → Vocals → Setup → Record Alone: the recording screen's view model.</summary>
		async Task<EditRecordingViewModel> OpenRecording()
		{
			await OpenCreateOption("Vocals");
			await Until(() => AppFixture.Shown is ProjectsSetupPage, "the setup page");
			Tap<ContentViewButton>(AppFixture.Shown, b => HasText(b, "Record Alone"));
			await Until(() => AppFixture.Shown is EditRecordingPage && RowTitles().Length > 0, "the recording screen");
			return (EditRecordingViewModel)AppFixture.Shown.BindingContext;
		}

		/// <summary>The bottom bar's + button, then one of the popup's options.</summary>
		static async Task OpenCreateOption(string option)
		{
			// Any updates popup is closed first. The cast needs the main drawer page on top of the
			// navigation stack.
			await CloseUpdates(false);
			var main = (IxrirexMainPage)AppFixture.Nav.CurrentPage;
			AppFixture.Tap(AppFixture.Find<SvgCachedImageButton>(main, b => AppFixture.File(b.Source) == IxrirexConstants.PlusRedIcon));
			await Until(() => PopupNavigation.PopupStack.LastOrDefault() is RecordOptionsPopup, "the record options");
			Tap<StackLayoutButton>(PopupNavigation.PopupStack.Last(), b => HasText(b, option));
		}

		/// <summary>Taps the recording's "Add Beat" row: the music selection page.</summary>
		async Task<ProjectSelectMusicPage> OpenSelectMusic()
		{
			// The Add Beat icon carries TwinTechs tap recognizers, which AppFixture.Tap does not
			// fire, so each is sent Recognized directly.
			var icon = AppFixture.Find<Plugin.CrossPlatformTintedImage.Abstractions.TintedImage>(Rows().First(r => ((ProjectPart)r.BindingContext).Title == "Add Beat"));
			foreach (var tap in icon.GestureRecognizers.OfType<TwinTechs.Gestures.TapGestureRecognizer>().ToList())
				tap.SendAction(TwinTechs.Gestures.GestureRecognizerState.Recognized);
			await Until(() => AppFixture.Shown is ProjectSelectMusicPage, "the music selection");
			return (ProjectSelectMusicPage)AppFixture.Shown;
		}

		/// <summary>From the recording: Add Beat → the beat in the online library → the trim page's view model.</summary>
		async Task<ProjectTrimBeatViewModel> PickBeat(JObject beat)
		{
			await PickFromLibrary(await OpenSelectMusic(), beat);
			await Until(() => AppFixture.Shown is ProjectTrimBeatPage, "the trim page");
			var trim = (ProjectTrimBeatViewModel)AppFixture.Shown.BindingContext;
			// The trim page downloads the beat; its LocalFile existing marks the end of the
			// download.
			await Until(() => System.IO.File.Exists(trim.Item.LocalFile), "the beat downloaded");
			return trim;
		}

		static double Seconds(string wav)
		{
			using (var reader = new NAudio.Wave.WaveFileReader(wav))
				return reader.TotalTime.TotalSeconds;
		}

		/// <summary>The beats these tests use, made once: two for the library and the search, one to trim and record on.</summary>
		Task<JObject[]> Beats()
		{
			// The first call starts the uploads and caches the task. Awaiting them in turn keeps
			// index 0 as LibBeatA, 1 as LibBeatB and 2 as the 4-second RecBeat.
			return beats ?? (beats = Task.Run(async () => new[] { await CreateBeat("LibBeatA" + run, 3), await CreateBeat("LibBeatB" + run, 3), await CreateBeat("RecBeat" + run, 4) }));
		}

		/// <summary>From the recording: picks the beat and saves it untrimmed; back on the recording with the beat's row.</summary>
		async Task UseWholeBeat(JObject beat)
		{
			await PickBeat(beat);
			Tap<SvgCachedImageButton>(AppFixture.Shown, b => AppFixture.File(b.Source) == IxrirexConstants.CheckeBlueCircleIcon);
			await Until(() => AppFixture.Shown is EditRecordingPage && RowTitles().FirstOrDefault() == (string)beat["title"], "the beat's row");
		}

		/// <summary>Taps the beat in the music selection's online library (closing the search first, as the user would).</summary>
		static async Task PickFromLibrary(ProjectSelectMusicPage select, JObject beat)
		{
			// If the search overlay is in front, its Cancel is pressed so the library grid can be
			// reached.
			if (select.Content != select.ContentLayout)
				AppFixture.Find<Button>(AppFixture.Find<PageViewContainer>(select).Content, b => b.Text == "Cancel").SendClicked();
			var library = (ProjectOnlineMusicViewModel)select.InnerPages.Children[0].BindingContext;
			await Until(() => library.Music.Any(m => m.FeedItemId == (string)beat["_id"]), "the beat in the library");
			AppFixture.Find<DLToolkit.Forms.Controls.FlowListView>(select.InnerPages.Children[0]).FlowPerformTap(library.Music.First(m => m.FeedItemId == (string)beat["_id"]));
		}

		/// <summary>The titles of the recording screen's part rows, as shown.</summary>
		static string[] RowTitles() => Rows().Select(r => AppFixture.Find<Label>(r)?.Text).ToArray();

		/// <summary>The part rows shown (none while the parts are being replaced on another thread).</summary>
		static View[] Rows()
		{
			View[] rows;
			try
			{
				// Copying the grid's children can throw ArgumentException, or yield null entries,
				// while they change. Either case counts as no rows, and callers keep polling until
				// the rows settle.
				rows = AppFixture.Find<GridViewExtended>(AppFixture.Shown)?.Children.ToArray() ?? new View[0];
			}
			catch (ArgumentException)   // the rows changed while they were copied
			{
				return new View[0];
			}
			return rows.Contains(null) ? new View[0] : rows;
		}

		static bool HasText(Element view, string text) => view.Descendants().OfType<Label>().Any(l => l.Text == text);

		/// <summary>
		/// A missing view throws with the type name instead of passing null to Tap.
		/// </summary>
		static void Tap<T>(Element root, Func<T, bool> match) where T : View => AppFixture.Tap(AppFixture.Find(root, match) ?? throw new InvalidOperationException("No " + typeof(T).Name + " to tap"));

		/// <summary>Back to the main page, as the user leaves: popups, modals and pushed pages closed.</summary>
		static async Task Home()
		{
			// The order matters: updates popup, other popups, modal pages, the selected beat,
			// pushed pages, then the Home tab if another tab is showing. Switching to Home can
			// raise a new updates popup, which is closed too.
			await CloseUpdates(false);
			while (PopupNavigation.PopupStack.Count > 0)
				await PopupNavigation.PopAsync();
			while (AppFixture.Nav.Navigation.ModalStack.Count > 0)
				await AppFixture.Nav.Navigation.PopModalAsync();
			IxrirexConstants.SELECTED_FOR_RECORDING = null;
			while (AppFixture.Nav.Navigation.NavigationStack.Count > 1)
				await AppFixture.Nav.PopAsync();
			if (!(AppFixture.Find<PageViewContainer>(Tabs).Content is NewHomePage))
			{
				ShowTab(Pages.HOME);
				await CloseUpdates(true);
			}
			await AppFixture.UntilMainPage();
		}

		/// <summary>Home shows its "NEW UPDATES" popup each time it appears until the user presses GOT IT: the user does (waiting for it when Home has just appeared).</summary>
		static async Task CloseUpdates(bool homeAppeared)
		{
			// Home that appeared twice shows it twice; GOT IT closes the top popup
			Rg.Plugins.Popup.Pages.PopupPage Updates() => PopupNavigation.PopupStack.LastOrDefault(p => AppFixture.Find<Button>(p, b => b.Text == "GOT IT") != null);
			// The popup is awaited only when the cached version differs from VERSION; otherwise
			// any popup already on the stack is closed without waiting.
			if (homeAppeared && await IxrirexConstants.GetCacheObject<string>(Akavache.BlobCache.UserAccount, "version") != IxrirexConstants.VERSION)
				await Until(() => Updates() != null, "the updates");
			for (var updates = Updates(); updates != null; updates = Updates())
			{
				AppFixture.Find<Button>(updates, b => b.Text == "GOT IT").SendClicked();
				// Home appearing twice stacks two popups, so each one's removal is awaited before
				// the next is searched for.
				await Until(() => !PopupNavigation.PopupStack.Contains(updates), "the updates closed");
			}
		}

		/// <summary>A beat on the backend, as a producer's phone uploads it: a WAV of the given seconds (POST /s3, /files, /media).</summary>
		async Task<JObject> CreateBeat(string title, int seconds)
		{
			using (var http = new HttpClient())
			using (var form = new MultipartFormDataContent())
			{
				var content = new ByteArrayContent(Wav(seconds));
				// The content disposition is built by hand with quoted name and filename.
				content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data") { Name = "\"file\"", FileName = "\"" + title + ".wav\"" };
				form.Add(content);
				var response = await http.PostAsync(app.Server.BaseUrl + "/s3", form);
				var file = JObject.Parse(await response.Content.ReadAsStringAsync());
				await app.Post("/files", new JObject { ["filename"] = file["filename"], ["original"] = file["original"], ["size"] = file["size"] });
				return (JObject)await app.Post("/media", new JObject
				{
					["title"] = title,
					["description"] = "a beat",
					["stream"] = new JObject { ["filename"] = file["filename"], ["original"] = file["original"], ["size"] = file["size"], ["duration"] = seconds }
				});
			}
		}

		/// <summary>A 16-bit mono 44.1 kHz WAV of a 440 Hz tone.</summary>
		static byte[] Wav(int seconds)
		{
			const int rate = 44100;
			var samples = rate * seconds;
			using (var stream = new MemoryStream())
			using (var w = new BinaryWriter(stream))
			{
				w.Write(Encoding.ASCII.GetBytes("RIFF"));
				// The RIFF size is 36 header bytes plus the data. For 2 seconds that is 88200
				// samples, 176400 data bytes and a size of 176436.
				w.Write(36 + samples * 2);
				w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
				w.Write(16);
				// PCM format 1, one channel, 44100 Hz, byte rate rate × 2, block align 2 and 16
				// bits per sample, matching mono 16-bit samples.
				w.Write((short)1);
				w.Write((short)1);
				w.Write(rate);
				w.Write(rate * 2);
				w.Write((short)2);
				w.Write((short)16);
				w.Write(Encoding.ASCII.GetBytes("data"));
				w.Write(samples * 2);
				for (var i = 0; i < samples; i++)
					w.Write((short)(Math.Sin(2 * Math.PI * 440 * i / rate) * 8000));
				w.Flush();
				return stream.ToArray();
			}
		}
		#endregion
	}
}
