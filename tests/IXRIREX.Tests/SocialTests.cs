/*
 * Exercises the app's social features end to end through its Xamarin.Forms pages, with a test
 * server reached through the shared AppFixture. Each test waits for the main page and seeds users,
 * beats, songs, comments, follows or playlists by posting JSON to the fixture. It then reaches
 * controls by walking the visual tree with Find, and taps them or raises their click events. It
 * waits with AppFixture.Until on both the UI and the documents the server stored, and its finally
 * block calls Reset so the next test starts on the Home tab's Beats. Names carry the per-instance
 * run suffix so server documents from different tests don't collide, while the static beatMaker
 * producer is shared by every test in the process.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using IXRIREX.Droid;
using Rg.Plugins.Popup.Services;
using TwinTechs.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XLabs.Forms.Controls;
using Xunit;

namespace IXRIREX.Tests
{
	/// <summary>Likes, comments, sharing, follows, profiles, reports, playlists, notifications.</summary>
	[Collection("app")]
	public class SocialTests
	{
		/// <summary>
		/// Fixture shared by the "app" collection; it holds the server whose collections (likes,
		/// comments, follows, reports, playlists, users) the tests read back with Documents.
		/// </summary>
		readonly AppFixture app;
		/// <summary>
		/// The first six of the 32 hex digits of a fresh Guid, appended to names so each test's
		/// data can be told apart. xUnit builds a new instance per test, so every test gets its own
		/// suffix, e.g. "unliked" becomes "unliked3f9a1c".
		/// </summary>
		readonly string run = Guid.NewGuid().ToString("N").Substring(0, 6);

		public SocialTests(AppFixture app)
		{
			this.app = app;
		}

		[Fact]
		public async Task LikeASongInAProfileAndUnlikeIt()
		{
			// Each test waits for the main page before navigating, because the tab helpers below
			// cast the root of the navigation stack to the main page.
			await AppFixture.UntilMainPage();
			try
			{
				var artist = await NewUser("unliked");
				var song = await NewSong(artist, "Unliked Song");
				// The cell is taken from the artist's own profile, so the like goes through that
				// profile's Songs tab.
				var cell = await SongCell(await OpenProfile(artist), song);
				AppFixture.Tap(cell.LikeImageButton);
				// The wait needs both the server's like document and the red border, so it cannot
				// pass while the UI has changed but the post hasn't landed yet, or the other way
				// round.
				await AppFixture.Until(() => Likes(song).Length == 1 && cell.LikeButtonLayout.BorderColor == IxrirexConstants.IXRIREX_HEART_RED, "the song liked");
				Assert.Equal(IxrirexConstants.USER_ID, (string)Likes(song)[0]["userid"]);
				await AppFixture.Until(() => cell.LikeButton.Text == "1", "the cell counting the like");
				AppFixture.Tap(cell.LikeImageButton);
				// A second tap on the same button must remove the like document, leaving zero for
				// this project, and turn the border back to grey.
				await AppFixture.Until(() => Likes(song).Length == 0 && cell.LikeButtonLayout.BorderColor == IxrirexConstants.IXRIREX_MID_GREY, "the like taken back");
				await AppFixture.Until(() => cell.LikeButton.Text == "0", "the cell's like count back to 0");
			}
			finally
			{
				await Reset();
			}
		}

		[Fact]
		public async Task LikeAVideo()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var artist = await NewUser("filmed");
				var video = await NewSong(artist, "Filmed Video", video: true);
				// The song is fetched through the app's own REST client so the preview page gets
				// the same project object the app would bind; Single asserts that the artist has
				// exactly one song.
				var song = (await DependencyService.Get<IIxrirexRestClient>().GetSongsByUser(artist)).Single();
				// the lists that open a video (the Videos tabs) are never added to their pages: the preview is pushed as VideosViewModel pushes it
				await AppFixture.Nav.PushAsync(XLabs.Forms.Mvvm.ViewFactory.CreatePage<ProfileVideoPreviewPageViewModel, Page>((vm, page) => vm.Project = song) as Page);
				SvgCachedImageButton heart = null;
				// The heart is found by ClassId "False", which the test treats as the not-liked
				// state; after the tap it expects "True".
				await AppFixture.Until(() => (heart = Find<SvgCachedImageButton>(AppFixture.Nav.CurrentPage, b => b.ClassId == "False")) != null, "the video's heart");
				AppFixture.Tap(heart);
				// Likes filters by projectid, and the id NewSong returned is the project id, so
				// one document means this video was liked once.
				await AppFixture.Until(() => Likes(video).Length == 1 && heart.ClassId == "True", "the video liked");
			}
			finally
			{
				await Reset();
			}
		}

		[Fact]
		public async Task CopyAVideosLinkAndReportIt()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var artist = await NewUser("linked");
				var video = await NewSong(artist, "Linked Video", video: true);
				var song = (await DependencyService.Get<IIxrirexRestClient>().GetSongsByUser(artist)).Single();
				await AppFixture.Nav.PushAsync(XLabs.Forms.Mvvm.ViewFactory.CreatePage<ProfileVideoPreviewPageViewModel, Page>((vm, page) => vm.Project = song) as Page);
				SvgCachedImageButton heart = null;
				await AppFixture.Until(() => (heart = Find<SvgCachedImageButton>(AppFixture.Nav.CurrentPage, b => b.ClassId == "False")) != null, "the video's buttons");
				// The more button is reached from the heart: its grandparent StackLayout holds the
				// action buttons, and the last child is a FrameButton whose content is the button
				// to tap.
				var more = (SvgCachedImageButton)((FrameButton)((StackLayout)heart.Parent.Parent).Children.Last()).Content;
				// The answer is queued before the tap so the action sheet that the tap opens can
				// take "Copy Link" as the user's choice.
				Acr.UserDialogs.UserDialogs.Answers.Enqueue("Copy Link");
				AppFixture.Tap(more);
				// Expected share link: API base, then uid as the current user, tid as the song's
				// media id and a as the chosen action, with the space in "Copy Link" encoded as
				// "+".
				var link = IxrirexConstants.IXRIREX_API_URL + "/share?uid=" + IxrirexConstants.USER_ID + "&tid=" + song.Media.Id + "&a=Copy+Link";
				await AppFixture.Until(() => Android.Text.ClipboardManager.FromContext(null).Text == link, "the link copied");
				// Each tap on the more button uses one queued answer, so "Report" is queued only
				// after the copy step has finished.
				Acr.UserDialogs.UserDialogs.Answers.Enqueue("Report");
				AppFixture.Tap(more);
				// The report is matched on mediaid against the project id that NewSong returned.
				await AppFixture.Until(() => app.Server.Documents("reports").Any(r => (string)r["mediaid"] == video), "the video reported");
			}
			finally
			{
				await Reset();
			}
		}

		[Fact]
		public async Task CommentOnASong()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var artist = await NewUser("commented");
				var beat = await NewBeat(await BeatMaker(), "Commented Beat");
				var song = await NewSong(artist, "Commented Song", beat);
				// Comments are stored against the beat's media id, not the song's, so the song's
				// comments button is expected to list the beat's comments; this one makes the list
				// start at one row.
				await app.Post("/comment", new JObject { ["userid"] = artist, ["mediaid"] = beat, ["message"] = "first!" });
				AppFixture.Tap((await SongCell(await OpenProfile(artist), song)).CommentsImageButton);
				await AppFixture.Until(() => AppFixture.Nav.CurrentPage is CommentPage, "the comments");
				var list = Find<IxrirexListView>(AppFixture.Nav.CurrentPage);
				await AppFixture.Until(() => list.TemplatedItems.Count == 1, "the first comment");
				// Text is set on the entry directly and the Send button's click is raised,
				// standing in for typing and tapping.
				Find<CustomEntry>(AppFixture.Nav.CurrentPage).Text = "great beat";
				Find<CustomButton>(AppFixture.Nav.CurrentPage, b => b.Text == "Send").SendClicked();
				await AppFixture.Until(() => list.TemplatedItems.Count == 2, "my comment listed");
				// Single asserts that the current user has exactly one comment on the beat.
				var mine = Comments(beat).Single(c => (string)c["userid"] == IxrirexConstants.USER_ID);
				// Only the end of the stored message is checked: the typed text after a space.
				// Anything before that space is not asserted.
				Assert.EndsWith(" great beat", (string)mine["message"]);
				// The rows must show the seeded comment first and the current user's comment
				// second, in that order.
				Assert.Equal(new[] { "first!", (string)mine["message"] }, list.TemplatedItems.Select(c => ((Comment)c.BindingContext).Message));
			}
			finally
			{
				await Reset();
			}
		}

		[Fact]
		public async Task AnEmptyCommentIsNotSent()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var artist = await NewUser("silent");
				var beat = await NewBeat(await BeatMaker(), "Silent Beat");
				var song = await NewSong(artist, "Silent Song", beat);
				await app.Post("/comment", new JObject { ["userid"] = artist, ["mediaid"] = beat, ["message"] = "first!" });
				AppFixture.Tap((await SongCell(await OpenProfile(artist), song)).CommentsImageButton);
				await AppFixture.Until(() => AppFixture.Nav.CurrentPage is CommentPage, "the comments");
				var page = AppFixture.Nav.CurrentPage;
				var list = Find<IxrirexListView>(page);
				await AppFixture.Until(() => list.TemplatedItems.Count == 1, "the first comment");
				// An empty entry submitted through Completed must not post anything; the later
				// Single check on the server proves it.
				Find<CustomEntry>(page).Text = "";
				Find<CustomEntry>(page).SendCompleted();
				Find<CustomEntry>(page).Text = "now";
				// A non-empty message sent with the button afterwards shows that the page still
				// works after the empty attempt.
				Find<CustomButton>(page, b => b.Text == "Send").SendClicked();
				await AppFixture.Until(() => list.TemplatedItems.Count == 2, "the one comment listed");
				Assert.Single(Comments(beat), c => (string)c["userid"] == IxrirexConstants.USER_ID);
			}
			finally
			{
				await Reset();
			}
		}

		[Fact]
		public async Task DeleteMyOwnComment()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var artist = await NewUser("deleted");
				var beat = await NewBeat(await BeatMaker(), "Deleted Beat");
				var song = await NewSong(artist, "Deleted Song", beat);
				await app.Post("/comment", new JObject { ["userid"] = artist, ["mediaid"] = beat, ["message"] = "theirs" });
				// One comment by the artist and one by the current user; only the second should
				// offer a Delete action.
				await app.Post("/comment", new JObject { ["userid"] = IxrirexConstants.USER_ID, ["mediaid"] = beat, ["message"] = "mine" });
				AppFixture.Tap((await SongCell(await OpenProfile(artist), song)).CommentsImageButton);
				await AppFixture.Until(() => AppFixture.Nav.CurrentPage is CommentPage, "the comments");
				var list = Find<IxrirexListView>(AppFixture.Nav.CurrentPage);
				await AppFixture.Until(() => list.TemplatedItems.Count == 2, "both comments");
				// Row 0 is the artist's comment and must have no context actions, so a user cannot
				// delete someone else's comment.
				Assert.Empty(list.TemplatedItems[0].ContextActions);
				list.TemplatedItems[1].ContextActions.Single(m => m.Text == "Delete").Activate();
				// The wait needs both the list and the server down to one comment, so the deletion
				// has to happen in both places.
				await AppFixture.Until(() => list.TemplatedItems.Count == 1 && Comments(beat).Length == 1, "my comment deleted");
				Assert.Equal("theirs", (string)Comments(beat)[0]["message"]);
			}
			finally
			{
				await Reset();
			}
		}

		[Fact]
		public async Task ATagInACommentOpensItsPage()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var artist = await NewUser("tagged");
				var beat = await NewBeat(await BeatMaker(), "Tagged Beat");
				var song = await NewSong(artist, "Tagged Song", beat);
				// The tag carries the run suffix so the tag page opened later can be matched to
				// this test's tag alone.
				await app.Post("/comment", new JObject { ["userid"] = artist, ["mediaid"] = beat, ["message"] = "made for #sunday" + run });
				AppFixture.Tap((await SongCell(await OpenProfile(artist), song)).CommentsImageButton);
				await AppFixture.Until(() => AppFixture.Nav.CurrentPage is CommentPage, "the comments");
				var list = Find<IxrirexListView>(AppFixture.Nav.CurrentPage);
				await AppFixture.Until(() => list.TemplatedItems.Count == 1, "the comment");
				// The label's native Android TextView is reached through its renderer, because the
				// tag link exists only as a span in that view's formatted text.
				var text = (Android.Widget.TextView)((IxrirexLabelRenderer)Platform.GetRenderer(Find<IxrirexLabel>(list.TemplatedItems[0]))).Control;
				// Every ClickableSpan over the whole text is collected; Assert.Single then
				// requires exactly one, the tag.
				var link = ((Android.Text.SpannableString)text.TextFormatted).GetSpans(0, text.TextFormatted.ToString().Length, typeof(Android.Text.Style.ClickableSpan));
				((Android.Text.Style.ClickableSpan)Assert.Single(link)).OnClick(text);
				await AppFixture.Until(() => AppFixture.Nav.CurrentPage is HashTagBeatsPage, "the tag's page");
				// The selected tag's name is expected without the leading '#'.
				Assert.Equal("sunday" + run, ((HashTagBeatViewModel)AppFixture.Nav.CurrentPage.BindingContext).SelectedTag.Name);
			}
			finally
			{
				await Reset();
			}
		}

		[Fact]
		public async Task FollowAUserFromTheirProfileAndUnfollow()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var user = await NewUser("unfollowed");
				await NewSong(user, "Unfollowed Song");
				// FollowButton waits until this user's bio shows, so the button belongs to the
				// right profile.
				var follow = await FollowButton(await OpenProfile(user), "unfollowed");
				follow.SendClicked();
				// Following is confirmed by the label turning to "following" and a follows
				// document for this pair whose status is true.
				await AppFixture.Until(() => follow.Text == "following" && Follows(user).Any(f => (bool)f["status"]), "following them");
				follow.SendClicked();
				// Single requires the unfollow to leave exactly one follows document for the pair,
				// with status false, rather than adding a second one.
				await AppFixture.Until(() => follow.Text == "follow" && Follows(user).Single()["status"].Value<bool>() == false, "not following them");
				// The unfollow confirmation text must appear in what AppFixture.Alerts returns.
				Assert.Contains("Un-Follow?: ", AppFixture.Alerts());
			}
			finally
			{
				await Reset();
			}
		}

		[Fact]
		public async Task ReportASongAndBlockItsProducer()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var artist = await NewUser("reported");
				// The song is given a beat by the same artist, so the user blocked from the song's
				// menu is also the beat's producer.
				var song = await NewSong(artist, "Reported Song", await NewBeat(artist, "Reported Beat"));
				var cell = await SongCell(await OpenProfile(artist), song);
				Acr.UserDialogs.UserDialogs.Answers.Enqueue("Report");
				AppFixture.Tap(cell.MoreImageButton);
				await AppFixture.Until(() => app.Server.Documents("reports").Any(r => (string)r["mediaid"] == song), "the song reported");
				Acr.UserDialogs.UserDialogs.Answers.Enqueue("Block User");
				AppFixture.Tap(cell.MoreImageButton);
				// "blocked" may be missing on the user document; the null-conditional Any gives
				// null then, and the comparison with true turns that into false so the wait keeps
				// polling.
				await AppFixture.Until(() => Me["blocked"]?.Any(b => (string)b == artist) == true, "its producer blocked");
			}
			finally
			{
				await Reset();
			}
		}

		[Fact]
		public async Task ShareASongAndSendItsBeat()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var artist = await NewUser("shared");
				var song = await NewSong(artist, "Shared Song");
				var cell = await SongCell(await OpenProfile(artist), song);
				// The share count is captured before the tap, so shares left over from earlier
				// tests in the same process don't affect the check for exactly one new share.
				var shared = Plugin.Share.CrossShare.Current.Shared.Count;
				Acr.UserDialogs.UserDialogs.Answers.Enqueue("Share");
				AppFixture.Tap(cell.MoreImageButton);
				await AppFixture.Until(() => Plugin.Share.CrossShare.Current.Shared.Count == shared + 1, "the song shared");
				// The shared URL is checked against a fixed value, not the song's id.
				Assert.Equal("http://share.example/app", Plugin.Share.CrossShare.Current.Shared.Last().Url);
				cell.ViewBeatButton.SendClicked();
				await AppFixture.Until(() => AppFixture.Nav.CurrentPage is BeatsDetailPage, "the beat");
				// the page's share button is never added to its layout: its bound command is run
				((BeatsDetailViewModel)AppFixture.Nav.CurrentPage.BindingContext).ShowShareDialogCommand.Execute(null);
				await AppFixture.Until(() => PopupNavigation.PopupStack.LastOrDefault() is SendMediaPopup, "the send popup");
				var popup = PopupNavigation.PopupStack.Last();
				SelectUserViewCell user = null;
				// The cell to pick is found by the User bound to it, so the popup must have loaded
				// the artist among its users.
				await AppFixture.Until(() => (user = Find<SelectUserViewCell>(popup, c => ((User)c.BindingContext).Id == artist)) != null, "the artist to send to");
				AppFixture.Tap(user);
				var send = Find<ContentViewButton>(popup, b => (b.Content as Label)?.Text == "Send");
				AppFixture.Tap(send);
				// The popup closing after Send is taken as the send having completed.
				await AppFixture.Until(() => !PopupNavigation.PopupStack.Contains(popup), "the popup closed");
			}
			finally
			{
				await Reset();
			}
		}

		[Fact]
		public async Task PromoteASong()
		{
			await AppFixture.UntilMainPage();
			try
			{
				// the page shown once a song is published (ProjectInfoViewModel)
				await AppFixture.Nav.Navigation.PushAsync(XLabs.Forms.Mvvm.ViewFactory.CreatePage<PromoteSongPageViewModel, Page>() as Page);
				var page = AppFixture.Nav.CurrentPage;
				Find<Button>(page, b => b.Text == "Copy link").SendClicked();
				await AppFixture.Until(() => Plugin.Share.CrossShare.Current.ClipboardText == "https://itunes.apple.com/app/idAPP_STORE_ID", "the link copied");
				var shared = Plugin.Share.CrossShare.Current.Shared.Count;
				var apps = Find<DLToolkit.Forms.Controls.FlowListView>(page);
				// The wait guards FlowItemsSource being null or empty before index 0 is read.
				await AppFixture.Until(() => apps.FlowItemsSource?.Count > 0, "the apps to share with");
				apps.FlowPerformTap(apps.FlowItemsSource[0]);
				await AppFixture.Until(() => Plugin.Share.CrossShare.Current.Shared.Count == shared + 1, "the song shared");
				// Done must lead back to the main page, which UntilMainPage then waits for.
				Find<Button>(page, b => b.Text == "Done").SendClicked();
				await AppFixture.UntilMainPage();
			}
			finally
			{
				await Reset();
			}
		}

		[Fact]
		public async Task ViewMyProfileAndAnothers()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var mine = await NewBeat(IxrirexConstants.USER_ID, "My Beat");
				// Marks the current user as a producer before the profile is shown. The finally
				// block sets the flag back to false before Reset, so later tests see a
				// non-producer.
				await app.Post("/users", new JObject { ["_id"] = IxrirexConstants.USER_ID, ["isProducer"] = true });   // the backend's mark of a producer
				var own = (ProfilePage)ShowTab(Pages.PROFILE);
				await AppFixture.Until(() => Find<Button>(own, b => b.Text == "Edit Profile") != null, "my profile");
				var beatsTab = Find<ExtendedButton>(own, b => b.Text == "Beats");
				// The Beats tab is only waited on to become visible, so it is expected to show up
				// once the producer flag has been set.
				await AppFixture.Until(() => beatsTab.IsVisible, "my Beats tab");
				beatsTab.SendClicked();
				// The Beats list lives on the current page of the CarouselPage inside the
				// profile's PageViewContainer.
				var beats = Find<IxrirexListView>(((CarouselPage)Find<PageViewContainer>(own).Content).CurrentPage);
				// The pull is done only after the list has a renderer, so the refresh acts on a
				// list that is on screen.
				await AppFixture.Until(() => Platform.GetRenderer(beats) != null, "my Beats tab shown");
				// Pulling refreshes the list, so the beat created above is fetched after the
				// producer flag was set.
				AppFixture.Pull(beats);
				await AppFixture.Until(() => beats.TemplatedItems.Any(c => (c.BindingContext as FeedItem)?.FeedItemId == mine), "my beat on my Beats tab");

				var user = await NewUser("viewed");
				var first = await NewSong(user, "First Song");
				var second = await NewSong(user, "Second Song");
				// One follow by a separate user, so the profile's followers count should read "1".
				await app.Post("/follow", new JObject { ["createdBy"] = await NewUser("viewer"), ["following"] = user });
				var profile = await OpenProfile(user);
				await AppFixture.Until(() => Find<Label>(profile, l => l.Text == "bio of viewed") != null, "their bio");
				Assert.NotNull(Find<Label>(profile, l => l.Text == "viewed" + run));
				Assert.NotNull(Find<Button>(profile, b => b.Text == "follow"));
				// The count is the first child of the StackLayout that also holds the "followers"
				// label.
				Assert.Equal("1", ((Label)Find<StackLayout>(profile, l => l.Children.OfType<Label>().Any(c => c.Text == "followers")).Children[0]).Text);
				await SongCell(profile, first);
				await SongCell(profile, second);
			}
			finally
			{
				await app.Post("/users", new JObject { ["_id"] = IxrirexConstants.USER_ID, ["isProducer"] = false });
				await Reset();
			}
		}

		[Fact]
		public async Task ListMyPlaylistsAndOpenOne()
		{
			await AppFixture.UntilMainPage();
			try
			{
				// Two beats in a JArray; the playlist's mediaids keep this order, which the track
				// assertion below relies on.
				var beats = new JArray(await NewBeat(await BeatMaker(), "Road One"), await NewBeat(await BeatMaker(), "Road Two"));
				await app.Post("/playlist", new JObject { ["createdBy"] = IxrirexConstants.USER_ID, ["userid"] = IxrirexConstants.USER_ID, ["name"] = "Road" + run, ["mediaids"] = beats });
				var profile = (ProfilePage)ShowTab(Pages.PROFILE);
				Find<ExtendedButton>(profile, b => b.Text == "Playlists").SendClicked();
				var grid = Find<DLToolkit.Forms.Controls.FlowListView>(Find<ProfilePlaylistsView>(profile));
				Playlist road = null;
				// The grid must list this test's playlist and exactly one "My Likes", so the
				// built-in list is not duplicated.
				await AppFixture.Until(() => (road = grid.FlowItemsSource?.OfType<Playlist>().FirstOrDefault(p => p.Name == "Road" + run)) != null
					&& grid.FlowItemsSource.OfType<Playlist>().Count(p => p.Name == "My Likes") == 1, "my playlists");
				grid.FlowPerformTap(road);
				await AppFixture.Until(() => AppFixture.Nav.CurrentPage is ProfilePlaylistSelectionPage, "the playlist");
				var tracks = Find<IxrirexListView>(AppFixture.Nav.CurrentPage);
				await AppFixture.Until(() => tracks.TemplatedItems.Count == 2, "its tracks");
				// The track titles carry the run suffix that NewBeat appended, in mediaids order.
				Assert.Equal(new[] { "Road One" + run, "Road Two" + run }, tracks.TemplatedItems.Select(c => ((FeedItem)c.BindingContext).TrackTitle));
				Assert.NotNull(Find<Label>(AppFixture.Nav.CurrentPage, l => l.Text == "Road" + run));
			}
			finally
			{
				await Reset();
			}
		}

		[Fact]
		public async Task CreateRenameAndDeleteAPlaylist()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var page = await OpenPlaylistPage();
				var list = Find<IxrirexListView>(page);
				await AppFixture.Until(() => Row(list, "My Likes") != null, "my playlists");
				// The queued text answers the name prompt that Create Playlist opens.
				Acr.UserDialogs.UserDialogs.Answers.Enqueue("Gym" + run);
				Find<ImageButton>(page, b => b.Text == "Create Playlist").SendClicked();
				Cell cell = null;
				// The wait requires the row in the list and exactly one server document with that
				// name.
				await AppFixture.Until(() => (cell = Row(list, "Gym" + run)) != null && Playlists("Gym" + run).Length == 1, "the new playlist");
				// The next queued answer is the new name for the Edit prompt.
				Acr.UserDialogs.UserDialogs.Answers.Enqueue("Run" + run);
				cell.ContextActions.Single(m => m.Text == "Edit").Activate();
				// The rename must update the same document: one "Run" playlist, and no "Gym" one
				// left behind.
				await AppFixture.Until(() => (cell = Row(list, "Run" + run)) != null && Playlists("Run" + run).Length == 1 && Playlists("Gym" + run).Length == 0, "the playlist renamed");
				cell.ContextActions.Single(m => m.Text == "Delete").Activate();
				await AppFixture.Until(() => Row(list, "Run" + run) == null && Playlists("Run" + run).Length == 0, "the playlist deleted");
			}
			finally
			{
				await Reset();
			}
		}

		[Fact]
		public async Task LikeABeatAndAddItToAPlaylistFromThePlayer()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var beat = await NewBeat(await BeatMaker(), "Played Beat");
				// "Set" already holds the beat so it can be played from there; "Party" starts
				// empty so adding the beat to it can be seen.
				await app.Post("/playlist", new JObject { ["createdBy"] = IxrirexConstants.USER_ID, ["name"] = "Set" + run, ["mediaids"] = new JArray(beat) });
				await app.Post("/playlist", new JObject { ["createdBy"] = IxrirexConstants.USER_ID, ["name"] = "Party" + run });
				var page = await OpenPlaylistPage();
				var list = Find<IxrirexListView>(page);
				await AppFixture.Until(() => Row(list, "Set" + run) != null, "the playlist");
				// The tap is raised for row index 0 with the "Set" cell, which stands in for the
				// user's tap on that row.
				list.NotifyRowTapped(0, Row(list, "Set" + run));
				ListView tracks = null;
				// The details may show inside the playlist page or as a page of their own; the
				// tracks list is the ListView whose ItemsSource holds Media items.
				await AppFixture.Until(() => (tracks = Find<ListView>(Find<PlaylistDetailsPage>(page) ?? (Element)page, l => l.ItemsSource is System.Collections.Generic.IEnumerable<Media>))?.TemplatedItems.Count == 1, "its track");
				tracks.NotifyRowTapped(0);
				// Popping back reveals the main tabs, whose now-playing banner should then show
				// the beat.
				await AppFixture.Nav.PopAsync();
				var banner = Find<NowPlayingBanner>(Tabs);
				await AppFixture.Until(() => Find<Label>(banner, l => l.Text == "Played Beat" + run) != null, "the beat playing");
				AppFixture.Tap(Find<StackLayoutButton>(banner));
				await AppFixture.Until(() => AppFixture.Nav.CurrentPage is NowPlayingPage, "the player");
				// The heart button is picked out by its SVG file name starting with "heart".
				AppFixture.Tap(Find<SvgCachedImageButton>(AppFixture.Nav.CurrentPage, b => ((b.Source as FFImageLoading.Svg.Forms.SvgImageSource)?.ImageSource as FileImageSource)?.File?.StartsWith("heart") == true));
				await AppFixture.Until(() => AppFixture.Nav.CurrentPage is NowPlayingLikeOptionView, "the like options");
				var options = AppFixture.Nav.CurrentPage;
				var playlists = Find<ListView>(options);
				await AppFixture.Until(() => Row(playlists, "Party" + run) != null, "my playlists");
				AppFixture.Tap(Find<StackLayoutButton>(options, b => b.Children.OfType<Label>().Any(l => l.Text == "Like")));
				// Liking must show "Liked", add a like document for this beat and user, and put
				// the beat into the user's "My Likes" playlist.
				await AppFixture.Until(() => Find<Label>(options, l => l.Text == "Liked") != null
					&& app.Server.Documents("likes").Any(l => (string)l["mediaid"] == beat && (string)l["userid"] == IxrirexConstants.USER_ID)
					&& Playlists("My Likes").Any(p => (string)p["createdBy"] == IxrirexConstants.USER_ID && p["mediaids"]?.Any(m => (string)m == beat) == true), "the beat liked, in My Likes");
				// Tapping the "Party" row adds the beat to that playlist, and the playlist's
				// mediaids must then include it.
				playlists.NotifyRowTapped(0, Row(playlists, "Party" + run));
				await AppFixture.Until(() => Playlists("Party" + run).Single()["mediaids"]?.Any(m => (string)m == beat) == true, "the beat in the playlist");
				Find<Button>(options, b => b.Text == "Done").SendClicked();
				await AppFixture.Until(() => AppFixture.Nav.CurrentPage is NowPlayingPage, "back in the player");
			}
			finally
			{
				await Reset();
				// the listener stops the beat on the mini player
				if (NowPlayingViewModel.GetInstance().IsPlaying)
					AppFixture.Tap(Find<SvgCachedImageButton>(Find<NowPlayingBanner>(Tabs)));
				// The wait runs whether or not a tap was needed, so the next test always starts
				// with nothing playing.
				await AppFixture.Until(() => !NowPlayingViewModel.GetInstance().IsPlaying, "the beat paused");
			}
		}

		[Fact]
		public async Task NotificationsListAFollowerToUnfollowAndFollowBack()
		{
			await AppFixture.UntilMainPage();
			try
			{
				var fan = await NewUser("fan");
				// Follows both ways: the fan follows the user, creating the notification, and the
				// user already follows the fan back.
				await app.Post("/follow", new JObject { ["createdBy"] = fan, ["following"] = IxrirexConstants.USER_ID });
				await app.Post("/follow", new JObject { ["createdBy"] = IxrirexConstants.USER_ID, ["following"] = fan });
				var page = ShowTab(Pages.NOTIFICATION);
				NotificationCellView cell = null;
				await AppFixture.Until(() => (cell = Find<NotificationCellView>(page, c => ((Notification)c.BindingContext).ActorId == fan)) != null, "the notification");
				Assert.NotNull(Find<Label>(cell.View, l => l.Text == "fan" + run));
				Assert.NotNull(Find<Label>(cell.View, l => l.Text == " is now following you"));
				// Only the visible CustomButton counts, because the cell may hold more than one.
				var button = Find<CustomButton>(cell.View, b => b.IsVisible);
				// Because of the follow posted above, the button must start as "following".
				await AppFixture.Until(() => button.Text == "following", "followed back already");
				button.SendClicked();
				// All is also true when no follows document is left, so this wait accepts the
				// follow being either removed or marked false.
				await AppFixture.Until(() => button.Text == "+follow" && Follows(fan).All(f => !(bool)f["status"]), "not following them");
				button.SendClicked();
				// Following back must leave exactly one document for the pair, with status true.
				await AppFixture.Until(() => button.Text == "following" && Follows(fan).Single()["status"].Value<bool>(), "following them back");
			}
			finally
			{
				await Reset();
			}
		}

		// ---- helpers ----

		static MainTabbedPage Tabs => (MainTabbedPage)((IxrirexMainPage)AppFixture.Nav.Navigation.NavigationStack[0]).Detail;

		/// <summary>Taps a button of the bottom bar and gives the page it shows.</summary>
		static Page ShowTab(Pages tab)
		{
			// First throws if no bottom-bar button has that order; the page returned is whatever
			// the container shows after the tap.
			AppFixture.Tap(AppFixture.Find<BottomBar>(Tabs).Buttons.First(b => b.Order == tab).BarIxrirexIconButton);
			return AppFixture.Find<PageViewContainer>(Tabs).Content;
		}

		/// <summary>Back to the main page on the Home tab (its Beats), with no popup, modal or pushed page.</summary>
		static async Task Reset()
		{
			// CloseAll runs before the tab switch, so the Home tab is tapped on the main page and
			// not under a popup or pushed page.
			await AppFixture.CloseAll();
			Find<ExtendedButton>(ShowTab(Pages.HOME), b => b.Text == "Beats").SendClicked();
			// Waiting here means the next test starts from the state that UntilMainPage accepts.
			await AppFixture.UntilMainPage();
		}

		/// <summary>
		/// Username and nickname carry the run suffix, but the name and the bio ("bio of " plus the
		/// name) don't; FollowButton and the profile tests look for that bio text.
		/// </summary>
		async Task<string> NewUser(string name) =>
			(string)(await app.Post("/users", new JObject { ["username"] = name + run, ["password"] = "pw", ["nickname"] = name + run, ["name"] = name, ["bio"] = "bio of " + name }))["id"];

		/// <summary>The one producer of these tests' beats (each producer with beats joins the app's top producers lists).</summary>
		async Task<string> BeatMaker() => beatMaker = beatMaker ?? await NewUser("beatmaker");

		/// <summary>
		/// Static, so one beat maker is created with the first test's run suffix and reused by
		/// every later test.
		/// </summary>
		static string beatMaker;

		/// <summary>
		/// Returns the server's id for the new media document; the title gets the run suffix.
		/// </summary>
		async Task<string> NewBeat(string producer, string title) =>
			(string)(await app.Post("/media", new JObject { ["createdBy"] = producer, ["title"] = title + run, ["stream"] = new JObject { ["filename"] = "beat.mp3" } }))["id"];

		/// <summary>
		/// With no beat given, a fresh beat by the shared beat maker titled "Beat of " plus the
		/// song title is created, so each song has its own beat. The song is posted as published.
		/// </summary>
		async Task<string> NewSong(string artist, string title, string beat = null, bool video = false) =>
			(string)(await app.Post("/project", new JObject
			{
				["createdBy"] = artist, ["mediaid"] = beat ?? await NewBeat(await BeatMaker(), "Beat of " + title), ["title"] = title + run, ["published"] = true, ["video"] = video,
				["song"] = new JObject { ["filename"] = "song.mp3" }
			}))["id"];

		/// <summary>
		/// Likes are keyed by the project id.
		/// </summary>
		JObject[] Likes(string projectId) => app.Server.Documents("likes").Where(l => (string)l["projectid"] == projectId).ToArray();

		/// <summary>
		/// Comments are keyed by the media id.
		/// </summary>
		JObject[] Comments(string mediaId) => app.Server.Documents("comments").Where(c => (string)c["mediaid"] == mediaId).ToArray();

		/// <summary>
		/// Only follows made by the current user towards the given user are returned.
		/// </summary>
		JObject[] Follows(string following) =>
			app.Server.Documents("follows").Where(f => (string)f["following"] == following && (string)f["createdBy"] == IxrirexConstants.USER_ID).ToArray();

		/// <summary>
		/// Single throws unless exactly one users document has the current user's id.
		/// </summary>
		JObject Me => app.Server.Documents("users").Single(u => (string)u["_id"] == IxrirexConstants.USER_ID);

		/// <summary>Opens another user's profile as a listener does: Home, Songs, the list pulled at its top, a tap on the artist of one of their songs.</summary>
		static async Task<ProfilePage> OpenProfile(string userId)
		{
			var home = (NewHomePage)ShowTab(Pages.HOME);
			Find<ExtendedButton>(home, b => b.Text == "Songs").SendClicked();
			// The Songs list is on the current page of the carousel held by the home page's
			// container.
			var list = Find<IxrirexListView>(((CarouselPage)home.page.Content).CurrentPage);
			// The pull refreshes Home so songs created by the test are fetched.
			AppFixture.Pull(list);
			SongsViewCell cell = null;
			// The first Songs cell whose item's artist id matches is used; Item and Artist may be
			// null while the list loads.
			await AppFixture.Until(() => (cell = list.TemplatedItems.OfType<SongsViewCell>().FirstOrDefault(c => c.Item?.Artist?.Id == userId)) != null, "their song on Home");
			AppFixture.Tap(cell.ArtistLayout);
			await AppFixture.Until(() => AppFixture.Nav.CurrentPage is ProfilePage, "their profile");
			return (ProfilePage)AppFixture.Nav.CurrentPage;
		}

		/// <summary>The row of a song in a profile's Songs tab (tapped), once listed.</summary>
		static async Task<SongsViewCell> SongCell(ProfilePage profile, string songId)
		{
			Find<ExtendedButton>(profile, b => b.Text == "Songs").SendClicked();
			SongsViewCell cell = null;
			// Returns once the profile lists a cell bound to the song id.
			await AppFixture.Until(() => (cell = Find<SongsViewCell>(profile, c => c.Item?.Id == songId)) != null, "the song in the profile");
			return cell;
		}

		/// <summary>The follow button of another user's profile, once the profile shows their bio (the page is the same for every profile).</summary>
		static async Task<Button> FollowButton(ProfilePage profile, string name)
		{
			// The profile page is reused for every profile, so the wait on this user's bio keeps
			// an earlier profile's button from being returned.
			await AppFixture.Until(() => Find<Label>(profile, l => l.Text == "bio of " + name) != null, "the profile loaded");
			// Returns null if no button reads "follow", for example when the user is already
			// followed.
			return Find<Button>(profile, b => b.Text == "follow");
		}

		/// <summary>
		/// Matches playlists by name only, across all users.
		/// </summary>
		JObject[] Playlists(string name) => app.Server.Documents("playlists").Where(p => (string)p["name"] == name).ToArray();

		/// <summary>
		/// The cast throws if a row's binding context isn't a Playlist; a null context gives null
		/// and matches no name.
		/// </summary>
		static Cell Row(ListView list, string playlist) => list.TemplatedItems.FirstOrDefault(c => ((Playlist)c.BindingContext)?.Name == playlist);

		/// <summary>The playlists page (nothing in the app opens it): made with the main page's bars and pushed, as the app pushes its pages.</summary>
		static async Task<PlaylistPage> OpenPlaylistPage()
		{
			// The page gets the main tabs' own top toolbar if one is found, otherwise a new one
			// built on the tabs, plus the tabs' bottom bar.
			var page = new PlaylistPage(Find<TopToolbar>(Tabs) ?? new TopToolbar(Tabs), Find<BottomBar>(Tabs));
			await AppFixture.Nav.PushAsync(page);
			return page;
		}

		/// <summary>The first element under root that is a T and matches, looking also into the pages that page containers show.</summary>
		static T Find<T>(Element root, Func<T, bool> match = null) where T : Element => Walk(root).OfType<T>().FirstOrDefault(e => match == null || match(e));

		/// <summary>
		/// Depth-first walk of root's descendants. A PageViewContainer's shown page is yielded
		/// right after the container and then walked recursively, so pages inside containers are
		/// searched as well.
		/// </summary>
		static System.Collections.Generic.IEnumerable<Element> Walk(Element root)
		{
			foreach (var e in root.Descendants())
			{
				yield return e;
				if (e is PageViewContainer container && container.Content != null)
				{
					yield return container.Content;
					foreach (var inner in Walk(container.Content))
						yield return inner;
				}
			}
		}
	}
}
